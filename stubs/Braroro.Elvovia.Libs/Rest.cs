// Stand-in for the maker's REST and OAuth2 client libraries, on HttpClient.
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    /// <summary>
    /// RestClient sends each request on a new HttpClient from MediaTypes.CreateClient, whose
    /// timeout falls back to 100 seconds when the setting is zero or less. It blocks until the
    /// whole body is read, and an empty body gives a null Content. Requests must come from
    /// CreateRequest, because SendRequest casts them to RestRequest. WithQuery appends escaped
    /// parameters, using &amp; when the endpoint already has a ?: "a?x=1" plus b = "c d" gives
    /// "a?x=1&amp;b=c%20d". With access, OAuth runs the code flow on every call: a GET to
    /// AuthenticateUrl with Basic credentials yields a code, and a form POST to AccessTokenUrl
    /// trades that code for the Bearer token that OAuthRest adds.
    /// </summary>
    public enum RestContentType { Json, Xml }

    public enum RestMethod { Get, Post }

    public interface IRestClientConfiguration
    {
        bool UseGzipAutomaticDecompression { get; }
        string BaseAddress { get; }
        int Timeout { get; }
        bool BypassHttps { get; }
    }

    public interface IRestContent
    {
        string ReadAsString();
    }

    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }
        IRestContent Content { get; }
    }

    public interface IRestRequest
    {
        string EndPoint { get; set; }
        RestMethod Method { get; set; }
        void AddParameter(string name, string value);
        void AddHeaderAccept(RestContentType contentType);
        void AddContent(string content, RestContentType contentType);
    }

    public interface IRestClient
    {
        IRestRequest CreateRequest();
        IRestResponse SendRequest(IRestRequest request);
    }

    internal static class MediaTypes
    {
        public static string Of(RestContentType type) => type == RestContentType.Xml ? "application/xml" : "application/json";

        public static string WithQuery(string endPoint, IEnumerable<KeyValuePair<string, string>> parameters) =>
            !parameters.Any() ? endPoint : endPoint + (endPoint.Contains('?') ? "&" : "?") +
                string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? "")}"));

        public static HttpClient CreateClient(bool bypassHttps, bool gzip, int timeoutSeconds)
        {
            var handler = new HttpClientHandler();
            if (bypassHttps) handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            if (gzip) handler.AutomaticDecompression = DecompressionMethods.GZip;
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 100) };
        }
    }

    public class RestRequest : IRestRequest
    {
        public string EndPoint { get; set; }
        public RestMethod Method { get; set; }
        public List<KeyValuePair<string, string>> Parameters { get; } = new List<KeyValuePair<string, string>>();
        public RestContentType? Accept { get; private set; }
        public string Content { get; private set; }
        public RestContentType ContentType { get; private set; }

        public void AddParameter(string name, string value) => Parameters.Add(new KeyValuePair<string, string>(name, value));
        public void AddHeaderAccept(RestContentType contentType) => Accept = contentType;

        public void AddContent(string content, RestContentType contentType)
        {
            Content = content;
            ContentType = contentType;
        }
    }

    public class RestClient : IRestClient
    {
        private class Response : IRestResponse, IRestContent
        {
            public HttpStatusCode StatusCode { get; set; }
            public IRestContent Content => Text == null ? null : this;
            public string Text { get; set; }
            public string ReadAsString() => Text;
        }

        private readonly IRestClientConfiguration configuration;

        public RestClient(IRestClientConfiguration configuration) => this.configuration = configuration;

        public IRestRequest CreateRequest() => new RestRequest();

        public IRestResponse SendRequest(IRestRequest request)
        {
            var rest = (RestRequest)request;
            using var client = MediaTypes.CreateClient(configuration.BypassHttps, configuration.UseGzipAutomaticDecompression, configuration.Timeout);
            var message = new HttpRequestMessage(rest.Method == RestMethod.Post ? HttpMethod.Post : HttpMethod.Get,
                MediaTypes.WithQuery(configuration.BaseAddress + rest.EndPoint, rest.Parameters));
            if (rest.Accept != null) message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(MediaTypes.Of(rest.Accept.Value)));
            if (rest.Content != null) message.Content = new StringContent(rest.Content, Encoding.UTF8, MediaTypes.Of(rest.ContentType));
            var response = client.Send(message);
            var text = response.Content.ReadAsStringAsync().Result;
            return new Response { StatusCode = response.StatusCode, Text = text.Length == 0 ? null : text };
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config
{
    /// <summary>Settings of one OAuth2 server: the authorization-code flow and its client.</summary>
    public class OAuthConfig
    {
        public string AuthenticateUrl { get; set; }
        public string AccessTokenUrl { get; set; }
        public string RefreshTokenUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string IBMClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUri { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.OAuth2.Rest
{
    public interface IOAuthRest
    {
        HttpMethod Method { get; set; }
        string EndPoint { get; set; }
        void AddHeader(string name, string value);
        void AddParameter(string name, string value);
        void AddDataContent(string mediaType, string content);
        Task<HttpResponseMessage> SendRequest(int timeoutSeconds, bool bypassHttps);
    }

    public class OAuthRest : IOAuthRest
    {
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
        private HttpContent content;

        public OAuthRest(string accessToken)
        {
            if (accessToken != null) AddHeader("Authorization", "Bearer " + accessToken);
        }

        public HttpMethod Method { get; set; } = HttpMethod.Get;
        public string EndPoint { get; set; }

        public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));
        public void AddParameter(string name, string value) => parameters.Add(new KeyValuePair<string, string>(name, value));
        public void AddDataContent(string mediaType, string content) => this.content = new StringContent(content, Encoding.UTF8, mediaType);

        public async Task<HttpResponseMessage> SendRequest(int timeoutSeconds, bool bypassHttps)
        {
            using var client = Abstractions.Rest.MediaTypes.CreateClient(bypassHttps, false, timeoutSeconds);
            var request = new HttpRequestMessage(Method, Abstractions.Rest.MediaTypes.WithQuery(EndPoint, parameters)) { Content = content };
            headers.ForEach(h => request.Headers.TryAddWithoutValidation(h.Key, h.Value));
            var response = await client.SendAsync(request);
            await response.Content.LoadIntoBufferAsync();
            return response;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.OAuth2
{
    public interface IOAuth
    {
        Task<IOAuthRest> GetOAuthRestAsync(bool withAccess);
    }

    public interface IOAuthFactory
    {
        IOAuth GetOAuth(OAuthConfig config);
    }

    public class OAuthFactory : IOAuthFactory
    {
        public IOAuth GetOAuth(OAuthConfig config) => new OAuth(config);
    }

    /// <summary>Hands out REST clients; with access, one that carries a token from the authorization-code flow.</summary>
    public class OAuth : IOAuth
    {
        private readonly OAuthConfig config;

        public OAuth(OAuthConfig config) => this.config = config ?? new OAuthConfig();

        public async Task<IOAuthRest> GetOAuthRestAsync(bool withAccess) => new OAuthRest(withAccess ? await GetAccessTokenAsync() : null);

        private async Task<string> GetAccessTokenAsync()
        {
            using var client = new HttpClient();
            var authorize = new HttpRequestMessage(HttpMethod.Get, $"{config.AuthenticateUrl}?redirect_uri={Uri.EscapeDataString(config.RedirectUri ?? "")}" +
                $"&response_type=code&client_id={Uri.EscapeDataString(config.IBMClientId ?? "")}");
            authorize.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.Username}:{config.Password}")));
            var code = JsonDocument.Parse(await (await client.SendAsync(authorize)).EnsureSuccessStatusCode().Content.ReadAsStringAsync())
                .RootElement.GetProperty("code").GetString();
            var token = new HttpRequestMessage(HttpMethod.Post, config.AccessTokenUrl)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["code"] = code, ["grant_type"] = "authorization_code", ["redirect_uri"] = config.RedirectUri ?? "", ["client_secret"] = config.ClientSecret ?? ""
                })
            };
            token.Headers.Add("X-IBM-Client-Id", config.IBMClientId ?? "");
            return JsonDocument.Parse(await (await client.SendAsync(token)).EnsureSuccessStatusCode().Content.ReadAsStringAsync())
                .RootElement.GetProperty("access_token").GetString();
        }
    }
}
