/*
 * Runs an embedded Kestrel web server as a hosted service for the adapter's REST endpoints.
 * ExecuteAsync builds the host from IKestrelConfig and listens on every network interface at the
 * configured port. It uses HTTPS with a decrypted certificate password when configured, and plain
 * HTTP otherwise. The adapter's own config and business logic objects are put into the web host's
 * separate service container, and WebServerStartup then routes requests through MVC. The
 * cancellation token given to ExecuteAsync is what ends the server.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter
{
    public class GISProxy : HostedServiceBase
    {
        private readonly IKestrelConfig config;
        private readonly ICrypter security;
        private readonly IBusinessLogic businessLogic;

        public GISProxy(IKestrelConfig config, ICrypter security, IBusinessLogic businessLogic)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.security = security ?? throw new ArgumentNullException(nameof(security));
            this.businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // RunAsync keeps the host listening until the service stops, then stops and disposes it.
            await new WebHostBuilder()
                .UseKestrel()
                .ConfigureKestrel(
                    (context, options) =>
                    {
                        if (config.UseHttps)
                        {
                            options.Listen(
                                IPAddress.Any,
                                config.Port,
                                listenOptions =>
                                {
                                    // The certificate password is kept encrypted in config and is
                                    // only decrypted by ICrypter here, when the listener is set
                                    // up.
                                    listenOptions.UseHttps(config.HttpsCertificatePath, security.Decrypt(config.HttpsCertificatePassword));
                                });
                        }
                        else
                        {
                            options.Listen(IPAddress.Any, config.Port);
                        }
                    })
                .ConfigureServices(c =>
                {
                    c.AddMvc(x =>
                    {
                        // UseMvc in WebServerStartup needs endpoint routing turned off, so this
                        // must stay false.
                        x.EnableEndpointRouting = false;
                    });

                    // The web host builds its own service provider, so these instances are
                    // registered here. Types the host resolves then get the adapter's existing
                    // singletons rather than new ones.
                    c.AddSingleton<IKestrelConfig>(config);
                    c.AddSingleton<IBusinessLogic>(businessLogic);
                })
                .UseStartup<WebServerStartup>()
                .Build()
                .RunAsync(cancellationToken);
        }
    }
}
