using Microsoft.Extensions.Logging;
using Braroro.Elvovia.TC.Libs.DataLayer;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic
{
    /// <summary>
    /// Holds the service requests of the current window, at most one per DeviceId. The first
    /// request for a device is kept and later ones are dropped until Clear or Remove takes it out.
    /// </summary>
    public class ServiceRequestCache : IServiceRequestCache
    {
        private readonly IServiceRequestConfig config;
        private readonly IMessageBroker messageBroker;

        private readonly ConcurrentQueue<ServiceRequestEAMS> ServiceRequestsInCurrentWindow = new ConcurrentQueue<ServiceRequestEAMS>();
        private ConcurrentDictionary<ServiceRequestEAMS, byte> ServiceRequestLookup = new ConcurrentDictionary<ServiceRequestEAMS, byte>();

        public ServiceRequestCache(IServiceRequestConfig config,
                                   IMessageBroker messageBroker)
        {
            this.config = config;
            // Only messageBroker is null-checked; a null config is accepted.
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
        }

        public void SetServiceRequest(ServiceRequestEAMS sr)
        {
            // The check and the enqueue are one step, so two threads can't both add a device.
            lock (ServiceRequestsInCurrentWindow)
            {
                // Check if there's already an EAMSServiceRequest with the same DeviceId in the current use case
                if (ServiceRequestsInCurrentWindow.Any(r => r.DeviceId == sr.DeviceId))
                {
                    // If it exists, ignore it and exit the function
                    return;
                }

                ServiceRequestsInCurrentWindow.Enqueue(sr);
            }
        }

        public void SetServiceRequests(IEnumerable<ServiceRequestEAMS> SRs)
        {
            // Duplicates inside the same batch are filtered too, so the first entry per DeviceId
            // wins. A null sequence throws when enumerated.
            foreach (var sr in SRs)
            {
                SetServiceRequest(sr);
            }
        }

        public void Clear()
        {
            // Starts a new window, so a device that was filtered before can be queued again.
            ServiceRequestsInCurrentWindow.Clear();
        }

        public void Remove(IEnumerable<ServiceRequestEAMS> SRs)
        {
            // Only the given requests leave the window; requests cached since they were read stay.
            lock (ServiceRequestsInCurrentWindow)
            {
                var kept = ServiceRequestsInCurrentWindow.Except(SRs).ToList();
                ServiceRequestsInCurrentWindow.Clear();
                kept.ForEach(ServiceRequestsInCurrentWindow.Enqueue);
            }
        }

        public IEnumerable<ServiceRequestEAMS> GetAllServiceRequests()
        {
            // Returns a copy, so callers can iterate it while requests are enqueued or cleared.
            return ServiceRequestsInCurrentWindow.ToList();
        }
    }
}
