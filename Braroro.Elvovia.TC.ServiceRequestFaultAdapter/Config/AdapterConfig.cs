/*
 * Settings of the fault adapter come from two sections: one interface and bound class for the
 * adapter itself, and one for OAuth2, whose class gets every member from the library's
 * OAuthConfig.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.ServiceRequestFaultAdapter.Config
{
    public interface IAdapterConfig
    {
        Dictionary<string, string> DefaultFieldValues { get; }
        Dictionary<string, string> DefaultParametersForUI { get; }
        string Username { get; }
        string Password { get; }
        string ServiceRequestCreateEndpoint { get; }
        string ServiceRequestReadEndpoint { get; }
        string MaxAuth { get; }
        string IBMClientId { get; }
        int Timeout { get; }
        bool BypassHttps { get; }
    }

    /// <summary>
    /// Bound from the "ServiceRequestFaultAdapter" section.
    /// </summary>
    [ConfigSectionAttribute("ServiceRequestFaultAdapter")]
    public class AdapterConfig : IAdapterConfig
    {
        /// <summary>
        /// Both maps start empty, so they are non-null unless binding sets null.
        /// </summary>
        public Dictionary<string, string> DefaultFieldValues { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> DefaultParametersForUI { get; set; } = new Dictionary<string, string>();
        public string Username { get; set; }
        public string Password { get; set; }
        public string ServiceRequestCreateEndpoint { get; set; }
        public string ServiceRequestReadEndpoint { get; set; }
        public string MaxAuth { get; set; }
        public string IBMClientId { get; set; }
        /// <summary>
        /// When the section sets neither, Timeout stays 0 and BypassHttps stays false.
        /// </summary>
        public int Timeout { get; set; }
        public bool BypassHttps { get; set; }
    }

    /// <summary>
    /// OAuth2Config has an empty body, so each member here compiles only if OAuthConfig has a
    /// public getter with that name and type. Adding a member that the base class lacks breaks the
    /// build.
    /// </summary>
    public interface IOAuth2Config
    {
        string AuthenticateUrl { get; }
        string AccessTokenUrl { get; }
        string RefreshTokenUrl { get; }
        /// <summary>
        /// Username, Password and IBMClientId also appear in IAdapterConfig, but each interface is
        /// bound from a different section, so the two copies can differ.
        /// </summary>
        string Username { get; }
        string Password { get; }
        string IBMClientId { get; }
        string ClientSecret { get; }
        string RedirectUri { get; }
    }

    /// <summary>
    /// The framework's OAuth settings, bound from the "OAuth2" section.
    /// </summary>
    [ConfigSectionAttribute("OAuth2")]
    public class OAuth2Config : OAuthConfig, IOAuth2Config
    {
    }
}
