/*
 * Settings of the service-request adapter: consumers read the interface, which has getters only,
 * while the class, bound from configuration, supplies the setters and the initial values.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.ServiceRequestAdapter.Config
{
    public interface IAdapterConfig
    {
        /// <summary>
        /// Queues the service subscribes to; null disables the message broker.
        /// </summary>
        string[] IncomingUpdateQueues { get; }
        IEnumerable<string> SupportedOmniaAssetTypes { get; }
        Dictionary<string, string> DefaultFieldValues { get; }
        Dictionary<string, string> DefaultParametersForUI { get; }
        string EamsEndPoint { get; }
        string ServiceRequestSRDetailsEndpoint { get; }
        string MaxAuth { get; }
        string IBMClientId { get; }
        int Timeout { get; }
        bool BypassHttps { get; }
    }

    /// <summary>
    /// Bound from the "ServiceRequestAdapter" section.
    /// </summary>
    [ConfigSectionAttribute("ServiceRequestAdapter")]
    public class AdapterConfig : IAdapterConfig
    {
        /// <summary>
        /// This property has no initializer, so it stays null when the section leaves it out.
        /// </summary>
        public string[] IncomingUpdateQueues { get; set; }
        /// <summary>
        /// The list starts empty, so it is non-null unless binding sets null. Callers of the
        /// interface see it only as IEnumerable, through the explicit member below.
        /// </summary>
        public List<string> SupportedOmniaAssetTypes { get; set; } = new List<string>();
        IEnumerable<string> IAdapterConfig.SupportedOmniaAssetTypes => SupportedOmniaAssetTypes;
        public Dictionary<string, string> DefaultFieldValues { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> DefaultParametersForUI { get; set; } = new Dictionary<string, string>();
        public string EamsEndPoint { get; set; }
        public string ServiceRequestSRDetailsEndpoint { get; set; }
        public string MaxAuth { get; set; }
        public string IBMClientId { get; set; }
        /// <summary>
        /// When the section sets neither, Timeout stays 0 and BypassHttps stays false.
        /// </summary>
        public int Timeout { get; set; }
        public bool BypassHttps { get; set; }
    }
}
