/*
 * Plain settings classes that a configuration binder fills through public setters, each class tied
 * to a named section by ConfigSectionAttribute and exposed through a matching interface.
 * EamsGisEndpoint has no section of its own and arrives only as a value in the EAMSGISEndPoints
 * dictionary. RestClientConfiguration also has no section attribute. Properties with no
 * initializer, such as the endpoint lists and dictionaries, stay null when nothing assigns them.
 * The initialised ones keep their defaults: the two OAuthConfig objects, the empty related-asset
 * list and Filter, and the RestClientConfiguration strings and timeout.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config
{
    /// <summary>
    /// Consumers that read this through IEamsGisAdapterConfiguration cannot reach the Endpoint
    /// dictionary, because the interface does not declare it.
    /// </summary>
    [ConfigSectionAttribute("EAMSGISAdapter")]
    public class EamsGisAdapterConfiguration : IEamsGisAdapterConfiguration
    {
        public TimerOptions TimerSettings { get; set; }
        public string EamsEndPoint { get; set; }
        public List<string> MessageBrokerTopicsForAssetManager { get; set; }
        /// <summary>
        /// Keys use the default Dictionary comparer, so a lookup must match the key's exact case.
        /// </summary>
        public Dictionary<string, EamsGisEndpoint> EAMSGISEndPoints { get; set; }
        public List<string> TrafficLightControllerEndpoints { get; set; }
        public bool EnableSendingServiceRequest { get; set; }
        public List<string> CameraEndpoints { get; set; }
        public List<string> DynamicMessageSignEndpoints { get; set; }
        public List<string> TrafficDetectorEndpoints { get; set; }
        public List<string> EnvironmentSensorEndpoints { get; set; }
        public Dictionary<string, string> Endpoint { get; set; }

        /// <summary>
        /// OAuth2_GIS and OAuth2_EAMS start as new instances, so their nested values can be read
        /// without a null check unless something assigns null.
        /// </summary>
        public OAuthConfig OAuth2_GIS { get; set; } = new OAuthConfig();
        public OAuthConfig OAuth2_EAMS { get; set; } = new OAuthConfig();
        public string IBMClientId { get; set; }
        public string MaxAuth { get; set; }
        public int Timeout { get; set; }
        public bool BypassHttps { get; set; }
        public int ResultRecordCount { get; set; }

        public string ServiceRequestSRDetailsEndpoint { get; set; }
        public Dictionary<string, string> DefaultFieldValues { get; set; }

        public Dictionary<string, string> DefaultParametersForUI { get; set; }
        public bool EnableDataLog { get; set; }
    }

    [ConfigSectionAttribute("ServiceRequest_EAMS")]
    public class ServiceRequestConfig : IServiceRequestConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string[] ServiceRequestQueue { get; set; }
    }

    

    /// <summary>
    /// The defaults on OmniaRelatedAssets and Filter mean an entry that leaves them out yields an
    /// empty list and an empty string rather than null.
    /// </summary>
    public class EamsGisEndpoint : IEamsGisEndpoint
    {
        public string URL { get; set; }
        public List<string> OmniaRelatedAssets { get; set; } = new List<string>();
        public string Filter { get; set; } = "";

        public bool RMCssMultipleEntryAllowed { get; set; }
    }
    /// <summary>
    /// Bound from the RestServer section and read through IKestrelConfig, which exposes the same
    /// five values without setters.
    /// </summary>
    [ConfigSectionAttribute("RestServer")]
    public class KestrelConfig : IKestrelConfig
    {
        public bool UseHttps { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// required when UseHttps is set to true
        /// </summary>
        public string HttpsCertificatePath { get; set; }

        public string HttpsCertificatePassword { get; set; }

        public string LogResponseFile { get; set; }
    }

    public class RestClientConfiguration : IRestClientConfiguration
    {
        public bool UseGzipAutomaticDecompression { get; set; }

        public string BaseAddress { get; set; } = "";

        /// <summary>
        /// The default of 100 applies when nothing assigns Timeout. The unit is fixed by whatever
        /// code reads it.
        /// </summary>
        public int Timeout { get; set; } = 100;
        /// <summary>
        /// This has an expression body and no setter, so it is always false and no configuration
        /// can change it. The BypassHttps on EamsGisAdapterConfiguration, by contrast, can be set.
        /// </summary>
        public bool BypassHttps => false;
        public bool UseHttps { get; set; }
        public string SecurityCertificationPath { get; set; } = "";

        public string SecurityCertificationPassword { get; set; } = "";
    }
    
    /// <summary>
    /// Empty subclasses that only bind OAuthConfig to a section.
    /// </summary>
    [ConfigSectionAttribute("OAuth2_GIS")]
    public class GisOAuthConfig : OAuthConfig
    {
    }
    [ConfigSectionAttribute("OAuth2_EAMS")]
    public class EamsOAuthConfig : OAuthConfig
    {
    }
}
