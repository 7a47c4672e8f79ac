using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic
{
    /// <summary>
    /// Service requests of the current window, at most one per device, until Clear or Remove takes it out.
    /// </summary>
    public interface IServiceRequestCache
    {
        void SetServiceRequest(ServiceRequestEAMS sr);
        void SetServiceRequests(IEnumerable<ServiceRequestEAMS> SRs);
        void Clear();
        void Remove(IEnumerable<ServiceRequestEAMS> SRs);
        IEnumerable<ServiceRequestEAMS> GetAllServiceRequests();
    }
}
