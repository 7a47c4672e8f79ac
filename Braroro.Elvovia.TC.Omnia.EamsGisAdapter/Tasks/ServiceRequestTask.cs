using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Tasks
{
    /// <summary>
    /// Timer task that forwards cached service requests to the configured queues and then removes
    /// the sent ones from the cache.
    /// </summary>
    public class ServiceRequestTask : HostedServiceBase
    {
        private readonly IServiceRequestConfig config;
        private readonly IMessageBroker messageBroker;
        private readonly IServiceRequestCache serviceRequestCache;

        public ServiceRequestTask(IServiceRequestConfig config, IMessageBroker messageBroker, IServiceRequestCache serviceRequestCache)
        {
            this.config = config;
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.serviceRequestCache = serviceRequestCache ?? throw new ArgumentNullException(nameof(serviceRequestCache));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled no timer is started, so cached requests are never forwarded by this
            // task.
            if (!config.Enabled)
                return Task.CompletedTask;

            StartTimer(config.Timer);
            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            Flush();

            Logger.Info("Work done.");
        }

        /// <summary>
        /// Commit stored service-requests.
        /// </summary>
        public void Flush()
        {
            // Any exception is logged and swallowed, so the cache is then left as it was and the
            // next tick sees the same requests.
            try
            {
                var data = serviceRequestCache.GetAllServiceRequests();
                var sent = new List<ServiceRequestEAMS>();
                foreach (var serviceRequest in data)
                {
                    var sentToAll = true;
                    // Each configured queue gets the request once.
                    foreach (var queueName in config.ServiceRequestQueue)
                    {
                        if (messageBroker.Send(queueName, serviceRequest))
                        {
                            Logger.Info("serviceRequest sent succesfully");
                        }
                        else
                        {
                            Logger.Info("serviceRequest not send. Saving for future store.");
                            sentToAll = false;
                        }
                    }
                    if (sentToAll)
                    {
                        sent.Add(serviceRequest);
                    }
                }

                // Only the requests sent to every queue leave the cache: one whose send failed stays
                // for the next tick, as does one cached while this flush ran.
                Logger.Info($"{sent.Count} Service Requests Flushed.");
                serviceRequestCache.Remove(sent);
            }
            catch (Exception ex)
            {
                Logger.Error($"Flush - error: {ex.Message}", ex);
            }
        }
    }
}
