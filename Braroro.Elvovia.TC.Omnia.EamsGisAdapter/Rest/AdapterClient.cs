/*
 * Talks to the GIS and EAMS web services over the injected IRestClient. GIS lookups read a list of
 * endpoint URLs from configuration and send a GET with a JSON Accept header to each. The features
 * of every readable feature collection are merged into one list. Service requests are wrapped in a
 * CreateServiceRequestType envelope, serialized to XML and posted to the configured EAMS endpoint,
 * and the XML reply is read back into a CreateServiceResponseType. Failures are logged and turned
 * into null or empty results instead of exceptions, so callers must check for them.
 */
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using System.Xml.Serialization;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest
{
    public class AdapterClient : IAdapterClient
    {
        private readonly IRestClient client;
        private readonly IEamsGisAdapterConfiguration config;

        public AdapterClient(IRestClient client,
                             IEamsGisAdapterConfiguration config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.client = client ?? throw new ArgumentNullException(nameof(client));
        }

        #region Requests

        /// <summary>
        /// Returns the response body only for 200 OK. Any other status, a missing body, or any
        /// exception while building or sending gives null; for example, a 204 reply is logged as
        /// unexpected and returns null.
        /// </summary>
        public string GetRequest(string endpoint,
            IDictionary<string, string> queryParams = null,
            RestContentType contentType = RestContentType.Json)
        {
            string res = null;
            try
            {
                var request = BuildGetRequest(endpoint, queryParams, withHeaderAccept: true, contentType: contentType);
                var response = this.client.SendRequest(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    res = response.Content?.ReadAsString();
                }
                else
                {
                    Logger.Warn($"Unexpected response {response.StatusCode}");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error on requesting data from " + endpoint, e);
            }

            return res;
        }

        /// <summary>
        /// Endpoints are queried one after another. For [A, B], where A fails and B returns three
        /// features, the result holds those three. A null or empty list returns a new empty list,
        /// never null.
        /// </summary>
        List<Feature> GetDataFromGisEndpoints(List<string> endpoints)
        {
            var features = new List<Feature>();
            if (endpoints == null || !endpoints.Any())
            {
                return features;
            }

            foreach (var endpoint in endpoints)
            {
                var result = this.GetRequest(endpoint);
                // Null or blank bodies, which GetRequest returns on any failure, make the loop
                // skip that endpoint.
                if (!String.IsNullOrWhiteSpace(result))
                {
                    GisCollection json = null;
                    try
                    {
                        json = JsonConvert.DeserializeObject<GisCollection>(result);
                    }
                    catch (JsonException e)
                    {
                        Logger.Warn("Unreadable features from " + endpoint, e);
                    }
                    // Content that is no feature collection is skipped like a failed endpoint.
                    if (json?.Features == null)
                    {
                        continue;
                    }
                    // A truncated collection is only logged; the features it did return are still
                    // added below.
                    if (json.ExceededTransferLimit)
                    {
                        Logger.Warn("ExceededTransferLimit for this endpoint: " + endpoint);
                    }

                    features.AddRange(json.Features);
                }
            }

            return features;
        }
        #endregion

        #region Request Builders
        /// <summary>
        /// Every request builder goes through here. Asking for a session id throws
        /// NotSupportedException. Each query pair becomes a request parameter, and a null
        /// dictionary adds none.
        /// </summary>
        public IRestRequest BuildGenericRequest(string endpoint, IDictionary<string, string> queryParams = null,
            bool withSessionId = false,
            bool needRefresh = false)
        {
            var request = this.client.CreateRequest();
            if (withSessionId)
            {
                throw new NotSupportedException();
            }

            request.EndPoint = endpoint;
            if (queryParams != null)
            {
                foreach(var queryParam in queryParams)
                {
                    request.AddParameter(queryParam.Key, queryParam.Value);
                }
            }

            return request;
        }

        public IRestRequest BuildGetRequest(string endpoint, IDictionary<string, string> queryParams = null,
            bool withSessionId = false,
            bool withRefreshedSessionId = false,
            bool withHeaderAccept = false,
            RestContentType contentType = RestContentType.Json)
        {
            var request = this.BuildGenericRequest(endpoint, queryParams, withSessionId, withRefreshedSessionId);
            request.Method = RestMethod.Get;
            if (withHeaderAccept)
            {
                request.AddHeaderAccept(contentType);
            }

            return request;
        }

        public IRestRequest BuildPostRequest(string endpoint, string requestData, IDictionary<string, string> queryParams = null,
            bool withSessionId = false,
            bool withRefreshedSessionId = false,
            bool withHeaderAccept = false,
            RestContentType contentType = RestContentType.Json)
        {
            var request = this.BuildGenericRequest(endpoint, queryParams, withSessionId, withRefreshedSessionId);
            request.Method = RestMethod.Post;
            // The same content type is used for the body and, when requested, for the Accept
            // header.
            request.AddContent(requestData, contentType);
            if (withHeaderAccept)
            {
                request.AddHeaderAccept(contentType);
            }

            return request;
        }

        #endregion

        #region Service Requests
        /// <summary>
        /// Returns the parsed EAMS reply. It returns null when serialization yields no text, the
        /// status is neither 200 nor 202, the body is missing or unparsable, or any exception is
        /// thrown.
        /// </summary>
        public CreateServiceResponseType CreateServiceRequest(ServiceRequestServiceRequestCore serviceRequestData)
        {
            var createServiceData = new CreateServiceRequestType
            {
                eAI_Body = new ServiceRequest()
                {
                    ServiceRequestCore = serviceRequestData
                }
            };

            try
            {

                var xmlAsString = "";
                var xser = new XmlSerializer(typeof(CreateServiceRequestType));
                var xsw = new StringWriter();
                using (var xmlWriter = XmlWriter.Create(xsw))
                {
                    xser.Serialize(xmlWriter, createServiceData);
                    xmlAsString = xsw.ToString();
                }

                // Empty XML is never posted; the caller just gets null.
                if (string.IsNullOrWhiteSpace(xmlAsString))
                {
                    return null;
                }

                // XML is both sent and requested, matching the XmlSerializer used on each side.
                var request = this.BuildPostRequest(this.config.EamsEndPoint, xmlAsString, withHeaderAccept: true, contentType: RestContentType.Xml);

                var response = this.client.SendRequest(request);

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    // A 202 Accepted reply is handled like 200, and its body is parsed the same
                    // way.
                    case HttpStatusCode.Accepted:

                        if (response.Content == null)
                        {
                            Logger.Warn($"empty content");
                            return null;
                        }

                        var res = response.Content.ReadAsString();

                        var serializer = new XmlSerializer(typeof(CreateServiceResponseType));
                        using (TextReader reader = new StringReader(res))
                        {
                            // A body that doesn't match CreateServiceResponseType is logged in
                            // full and gives null rather than an exception.
                            CreateServiceResponseType result = null;
                            try
                            {
                                result = (CreateServiceResponseType)serializer.Deserialize(reader);
                            }
                            catch
                            {
                                Logger.Warn($"unexpected response: {res}");
                            }

                            return result;
                        }

                    case HttpStatusCode.Unauthorized:
                        Logger.Warn($"unauthorized");
                        return null;

                    default:
                        Logger.Warn($"unexpected response {response.StatusCode}");
                        return null;
                }

            }
            catch (Exception e)
            {
                // Serialization and transport errors end here, logged with the EAMS endpoint, and
                // the method then falls through to return null.
                Logger.Error("Error on CreateServiceRequest " + this.config.EamsEndPoint, e);
            }

            return null;
        }

        public List<string> GetServiceRequestList()
        {
            return null;
        }
        #endregion

        #region GIS STUFF
        /// <summary>
        /// Each GIS getter reads its own endpoint list from configuration; a null or empty list
        /// gives an empty result.
        /// </summary>
        public List<Feature> GetCameras()
        {
            return this.GetDataFromGisEndpoints(this.config.CameraEndpoints);
        }

        public List<Feature> GetDynamicMessageSigns()
        {
            return this.GetDataFromGisEndpoints(this.config.DynamicMessageSignEndpoints);
        }

        public List<Feature> GetEnvironmentSensors()
        {
            // With no endpoint list, this always returns an empty list; the same holds for
            // GetTrafficDetectors.
            return this.GetDataFromGisEndpoints(null);
        }

        public List<Feature> GetTrafficDetectors()
        {
            return this.GetDataFromGisEndpoints(null);
        }

        public List<Feature> GetTrafficLightControllers()
        {
            return this.GetDataFromGisEndpoints(this.config.TrafficLightControllerEndpoints);
        }
        #endregion
    }
}
