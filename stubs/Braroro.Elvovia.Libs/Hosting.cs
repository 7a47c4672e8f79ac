// Stand-in for the maker's microservice chassis: dependency factory, service entry point, hosted
// service base and timer options, built on Microsoft.Extensions.Hosting / DependencyInjection.
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataLayer.EAMS;
using Braroro.Elvovia.TC.Libs.DataLayer.MSSQL;
using Braroro.Elvovia.TC.Libs.DataLayer.ServiceRequest;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    /// <summary>Names the configuration section a settings class is bound from.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        /// <summary>
        /// Registers the framework singletons in the host's service collection and builds the host
        /// around them. CreateHost passes the builder's services and configuration to the factory's
        /// Initialize, which keeps both, adds the fixed singletons and then calls the program's
        /// OnInitialize. The Register and Use methods read those kept fields, so they only work
        /// from OnInitialize or after Initialize. RegisterConfig binds a new settings object from
        /// the section named by ConfigSectionAttribute, or else from the class name.
        /// HostedServiceBase ticks only after a subclass calls StartTimer, and with null options
        /// that is at once and then every minute.
        /// </summary>
        public ConfigSectionAttribute(string section) => Section = section;
        public string Section { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>Settings of a hosted service timer: first tick after Delay, then every Interval.</summary>
    public class TimerOptions
    {
        public TimeSpan Delay { get; set; }
        public TimeSpan Interval { get; set; } = TimeSpan.FromMinutes(1);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    /// <summary>A background service that can run OnTimerElapsed on a timer.</summary>
    public abstract class HostedServiceBase : BackgroundService
    {
        private Timer timer;

        protected virtual void OnTimerElapsed(object state) { }

        protected void StartTimer(TimerOptions options)
        {
            options ??= new TimerOptions();
            timer = new Timer(OnTimerElapsed, null, options.Delay, options.Interval);
        }

        public override void Dispose()
        {
            timer?.Dispose();
            base.Dispose();
        }
    }
}

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Each program's factory registers its own types in OnInitialize; the framework services
    /// (serializers, mapper, RMC database, status map, message broker, crypter) are registered here.
    /// </summary>
    public abstract class DependencyFactoryBase<TSelf> where TSelf : DependencyFactoryBase<TSelf>, new()
    {
        private static readonly Lazy<TSelf> instance = new Lazy<TSelf>(() => new TSelf());
        public static TSelf Instance => instance.Value;

        private IServiceCollection services;
        private IConfiguration configuration;

        protected abstract void OnInitialize();

        public void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            this.services = services;
            this.configuration = configuration;
            services.AddSingleton<IXmlSerializer, XmlSerializer>();
            services.AddSingleton<IJsonSerializer, JsonSerializer>();
            services.AddSingleton<IMapperResolver, MapperResolver>();
            services.AddSingleton<ICrypter, Crypter>();
            services.AddSingleton(new RmcDatabase(configuration["Rmc:DatabasePath"] ?? "rmc.db"));
            services.AddSingleton<IServiceRequestAgent, ServiceRequestAgent>();
            services.AddSingleton<IAlarmAgent, AlarmAgent>();
            services.AddSingleton<IEAMSAgent, EAMSAgent>();
            services.AddSingleton<IStatusMap, StatusMap>();
            services.AddSingleton<IMessageBroker>(_ => new FolderMessageBroker(configuration["MessageBroker:Folder"] ?? "broker"));
            OnInitialize();
        }

        public void RegisterConfig<TInterface, TConfig>() where TInterface : class where TConfig : class, TInterface, new()
        {
            var section = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>()?.Section ?? typeof(TConfig).Name;
            var config = new TConfig();
            configuration.GetSection(section).Bind(config);
            services.AddSingleton<TInterface>(config);
        }

        public void UseRestOAuth2()
        {
            services.AddSingleton<IOAuthFactory, OAuthFactory>();
            services.AddSingleton<IOAuth>(sp => sp.GetRequiredService<IOAuthFactory>()
                .GetOAuth(sp.GetService<OAuthConfig>() ?? new OAuthConfig()));
            services.AddSingleton<IRestClient, RestClient>();
        }

        public void RegisterTypeAsSingleton<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
            => services.AddSingleton<TInterface, TImpl>();

        public void RegisterType<TInterface, TImpl>(string name) where TInterface : class where TImpl : class, TInterface
        {
            services.AddKeyedTransient<TInterface, TImpl>(name);
            services.AddTransient<TInterface, TImpl>();
        }

        public void RegisterService<T>() where T : class, IHostedService
        {
            services.AddSingleton<T>();
            services.AddHostedService(sp => sp.GetRequiredService<T>());
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

    /// <summary>Builds and runs the generic host: appsettings.json, then environment and command line.</summary>
    public static class ServiceProgram
    {
        public static IHost CreateHost<T>(DependencyFactoryBase<T> factory, string[] args) where T : DependencyFactoryBase<T>, new()
        {
            // The program's own folder is the default content root; --contentRoot overrides it.
            var builder = Host.CreateApplicationBuilder(new[] { "--contentRoot", AppContext.BaseDirectory }.Concat(args).ToArray());
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));
            factory.Initialize(builder.Services, builder.Configuration);
            return builder.Build();
        }

        public static async Task Main<T>(DependencyFactoryBase<T> factory, string[] args) where T : DependencyFactoryBase<T>, new()
        {
            using var host = CreateHost(factory, args);
            await host.StartAsync();
            Logger.Info($"{typeof(T).Namespace} started");
            await host.WaitForShutdownAsync();
        }
    }
}
