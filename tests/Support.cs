/*
 * Test support for a multi-program system, run in one process. Repo finds the solution folder,
 * copies settings, picks ports and polls for conditions. ServerFixture starts one web server for
 * the "system" collection before its tests and stops it after them. ProgramHost starts a program
 * on its own temporary database and broker folder, then reads that database and the queue files
 * back. FakeEndpoint answers HTTP calls from a handler, and ConsoleLog captures console output
 * until it is disposed.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.Tests
{
    public static class Repo
    {
        public static readonly string Root = FindRoot();
        public const string FaultAdapter = "Braroro.Elvovia.TC.ServiceRequestFaultAdapter";
        public const string RequestAdapter = "Braroro.Elvovia.TC.ServiceRequestAdapter";
        public const string EamsGisAdapter = "Braroro.Elvovia.TC.Omnia.EamsGisAdapter";

        private static string FindRoot()
        {
            // Walks up from the test binaries, one parent at a time, to the first folder that
            // holds Braroro.Elvovia.sln.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Braroro.Elvovia.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>A folder holding a part's shipped appsettings.json without one key of a section.</summary>
        public static string SettingsWithout(string part, string section, string key)
        {
            var folder = Directory.CreateTempSubdirectory("rmc-test-").FullName;
            var settings = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(Root, part, "appsettings.json")));
            // The section is a colon path walked one node per name, so "A:B" reaches
            // settings["A"]["B"]; the key is removed from that object only.
            section.Split(':').Aggregate(settings, (node, name) => node[name]).AsObject().Remove(key);
            // The original file is never changed; the altered copy goes into a new temporary
            // folder.
            File.WriteAllText(Path.Combine(folder, "appsettings.json"), settings.ToJsonString());
            return folder;
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system choose a free loopback port, which is read back and
            // released so a caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Polls until the condition holds, failing after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before each timeout check, so a condition that already
            // holds returns at once; otherwise it is retried every 250 ms until the assertion
            // fails.
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Thread.Sleep(250);
            }
        }

        /// <summary>Waits until a port accepts connections, as 003's web routes start in the background.</summary>
        public static void WaitForListener(int port) =>
            WaitFor(() => { try { using var tcp = new TcpClient("localhost", port); return true; } catch (SocketException) { return false; } });
    }

    /// <summary>The server stand-in on its shipped port, shared by every test.</summary>
    public class ServerFixture : IDisposable
    {
        private readonly WebApplication app;

        public ServerFixture()
        {
            // The content root and data folder are passed as command-line style arguments to the
            // server's Build method.
            app = EsbGisServer.Server.Build(new[] { "--contentRoot", Path.Combine(Repo.Root, "stubs/EsbGisServer"),
                "--EsbGisServer:DataFolder", Path.Combine(Repo.Root, "stubs/data") });
            // Blocks until the server has started, so tests in the collection never run before it
            // is listening.
            app.StartAsync().Wait();
        }

        public void Dispose() => app.StopAsync().Wait();
    }

    /// <summary>
    /// Each test class in this collection shares one ServerFixture, which xUnit creates before the
    /// first test and disposes after the last.
    /// </summary>
    [CollectionDefinition("system")]
    public class SystemCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>One program started through its own DependencyFactory, on a database and broker folder of its own.</summary>
    public sealed class ProgramHost : IDisposable
    {
        public IHost Host { get; }
        public string Folder { get; }

        public ProgramHost(IHost host, string folder)
        {
            Host = host;
            Folder = folder;
        }

        public static ProgramHost Start<T>(DependencyFactoryBase<T> factory, string part, string folder = null, params string[] args)
            where T : DependencyFactoryBase<T>, new()
        {
            // Passing an existing folder lets a second host use the same database and broker files
            // as an earlier one.
            folder ??= Directory.CreateTempSubdirectory("rmc-test-").FullName;
            // The extra arguments are appended after the content root, database path and broker
            // folder arguments.
            var host = ServiceProgram.CreateHost(factory, new[] { "--contentRoot", Path.Combine(Repo.Root, part),
                "--Rmc:DatabasePath", Path.Combine(folder, "rmc.db"), "--MessageBroker:Folder", Path.Combine(folder, "broker") }.Concat(args).ToArray());
            host.Start();
            return new ProgramHost(host, folder);
        }

        public T Get<T>() => Host.Services.GetRequiredService<T>();

        public List<T> Query<T>(string sql, object parameters = null)
        {
            // Each call opens its own connection to the host's database file, and ToList reads all
            // rows before the connection is disposed.
            using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, "rmc.db")}");
            return connection.Query<T>(sql, parameters).ToList();
        }

        /// <summary>The bodies of the messages waiting in a queue of the broker folder.</summary>
        public List<JsonElement> Queue(string queue)
        {
            var directory = Path.Combine(Folder, "broker", queue);
            // A queue that was never written gives an empty list; files are sorted by path, and
            // each must hold JSON with a Body property or GetProperty throws.
            return !Directory.Exists(directory) ? new List<JsonElement>() : Directory.GetFiles(directory, "*.json").OrderBy(f => f)
                .Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement.GetProperty("Body")).ToList();
        }

        public void Dispose()
        {
            // The host is stopped before it is disposed.
            Host.StopAsync().Wait();
            Host.Dispose();
        }
    }
}

namespace Braroro.Elvovia.Tests
{
    /// <summary>An HTTP endpoint on a free port that answers each request, given with its body, with the handler's status and body.</summary>
    public sealed class FakeEndpoint : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The field initializer runs before the constructor, so the prefix already holds the
        /// chosen port.
        /// </summary>
        public string Url { get; } = $"http://localhost:{Repo.FreePort()}/";

        public FakeEndpoint(Func<HttpListenerRequest, string, (int Status, string Body)> answer)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Requests are served one at a time on a background thread, which does not keep the
            // process alive.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, GetContext throws and the thread ends.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // The handler receives the whole request body as a string, and its body is
                    // written back as UTF-8.
                    var (status, body) = answer(context.Request, new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>Captures what the programs log to the console while it lives.</summary>
    public sealed class ConsoleLog : IDisposable
    {
        /// <summary>
        /// The console writer is captured before the constructor replaces it, so Dispose can put it
        /// back.
        /// </summary>
        private readonly TextWriter original = Console.Out;
        private readonly StringWriter writer = new StringWriter();
        private readonly TextWriter synchronized;

        public ConsoleLog()
        {
            // Writes from several threads go through one synchronized wrapper around the
            // StringWriter.
            synchronized = TextWriter.Synchronized(writer);
            Console.SetOut(synchronized);
        }

        public string Text
        {
            // Reads take a lock on the same wrapper that the writes go through.
            get { lock (synchronized) return writer.ToString(); }
        }

        public void Dispose() => Console.SetOut(original);
    }
}
