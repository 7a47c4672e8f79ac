using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.ServiceRequestFaultAdapter.DataModels
{
    /// <summary>
    /// JSON answer of the OAuth2 token endpoint.
    /// </summary>
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
