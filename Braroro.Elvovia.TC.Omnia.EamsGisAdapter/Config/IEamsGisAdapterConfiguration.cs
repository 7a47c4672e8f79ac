/*
 * Read-only view of the adapter settings, implemented by EamsGisAdapterConfiguration.
 * EnableSendingServiceRequest is the only member with a setter, so code holding this interface can
 * turn sending on or off at runtime but cannot change any other value.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config
{
    public interface IEamsGisAdapterConfiguration
    {
        TimerOptions TimerSettings { get; }
        /// <summary>
        /// Changing this through the interface changes the shared configuration object for every
        /// holder of that same instance.
        /// </summary>
        bool EnableSendingServiceRequest { get; set; }
        List<string> MessageBrokerTopicsForAssetManager { get; }
        string EamsEndPoint { get; }
        List<string> TrafficLightControllerEndpoints { get; }
        List<string> CameraEndpoints { get; }
        List<string> DynamicMessageSignEndpoints { get; }
        List<string> TrafficDetectorEndpoints { get; }
        List<string> EnvironmentSensorEndpoints { get; }
        Dictionary<string, EamsGisEndpoint> EAMSGISEndPoints { get; }
        string IBMClientId { get; }
        string MaxAuth { get; }
        int Timeout { get; }
        bool BypassHttps { get; }
        int ResultRecordCount { get; }

        OAuthConfig OAuth2_GIS { get; }
        OAuthConfig OAuth2_EAMS { get; }

        string ServiceRequestSRDetailsEndpoint { get; }

        Dictionary<string, string> DefaultFieldValues { get; }

        Dictionary<string, string> DefaultParametersForUI { get; }
        bool EnableDataLog { get; }
    }
}
