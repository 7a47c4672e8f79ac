// Stand-in for the maker's abstractions and security libraries: clock, uid generator, console
// logger, string extensions, the object mapper, and a crypter that hands values back unchanged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }

    public static class UidGenerator
    {
        public static string New => Guid.NewGuid().ToString();
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    /// <summary>Writes each entry as one line to the console.</summary>
    public static class Logger
    {
        private static readonly object sync = new object();

        private static void Write(string level, string message, Exception ex = null)
        {
            lock (sync)
            {
                Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(ex == null ? "" : " " + ex)}");
            }
        }

        public static void Debug(string message) => Write("DEBUG", message);
        public static void Info(string message) => Write("INFO", message);
        public static void Warn(string message) => Write("WARN", message);
        public static void Warn(string message, Exception ex) => Write("WARN", message, ex);
        public static void Warn(Exception ex) => Write("WARN", ex.Message, ex);
        public static void Warn(Exception ex, string message) => Write("WARN", message, ex);
        public static void Error(string message) => Write("ERROR", message);
        public static void Error(string message, Exception ex) => Write("ERROR", message, ex);
        public static void Fatal(string message) => Write("FATAL", message);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Mapping
{
    /// <summary>One mapping from a source type to a target type.</summary>
    public interface IMapperConfig
    {
        Type SourceType { get; }
        Type TargetType { get; }
        object Map(object source);
    }

    public interface IMapperResolver
    {
        T Map<T>(object source);
    }

    /// <summary>Maps through the first registered IMapperConfig that fits the source and target types.</summary>
    public class MapperResolver : IMapperResolver
    {
        private readonly IEnumerable<IMapperConfig> configs;

        public MapperResolver(IEnumerable<IMapperConfig> configs) => this.configs = configs;

        public T Map<T>(object source)
        {
            var config = configs.FirstOrDefault(c => c.TargetType == typeof(T) && c.SourceType.IsInstanceOfType(source))
                ?? throw new InvalidOperationException($"No mapping from {source?.GetType().Name} to {typeof(T).Name}");
            return (T)config.Map(source);
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public interface ICrypter
    {
        string Decrypt(string value);
    }

    /// <summary>
    /// Stand-in for the maker's security library: no cipher is available here, so values are kept
    /// in clear in the settings and Decrypt hands them back unchanged.
    /// </summary>
    public class Crypter : ICrypter
    {
        public string Decrypt(string value) => value;
    }
}
