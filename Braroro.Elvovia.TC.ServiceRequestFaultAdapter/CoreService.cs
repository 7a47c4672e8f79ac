using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataLayer.ServiceRequest;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Rest;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.ServiceRequestFaultAdapter.Config;
using Braroro.Elvovia.TC.ServiceRequestFaultAdapter.DataModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Braroro.Elvovia.TC.ServiceRequestFaultAdapter
{
    /// <summary>Worker Service Implementation</summary>
    public class CoreService : HostedServiceBase
    {
        private static readonly object lockMessage = new object();
        private readonly IAdapterConfig config;
        private readonly IServiceRequestAgent serviceRequestAgent;
        private readonly IXmlSerializer serializer;
        private readonly IMessageBroker messageBroker;
        private readonly IOAuth2Config AuthConfig;
        private readonly IAlarmAgent alarmAgent;
        private readonly IStatusMap statusMap;
        private readonly IOAuth restOAuth2;
        private readonly IMapperResolver mapper;
        /// <summary>
        /// Holds the "esb" prefix that every XML serialization here uses; it stays null until
        /// ExecuteAsync sets it.
        /// </summary>
        private XmlSerializerNamespaces esbNameSpace;
        /// <summary>
        /// Written by each successful GetAccessTokenAsync and read by the 401 retry in
        /// CreateServiceRequestInEAMSAsync; it stays null until the first token fetch succeeds.
        /// </summary>
        private string refreshToken;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter. Nothing else happens here, so no network or database call is made until a
        /// method runs.
        /// </summary>
        public CoreService(
            IAdapterConfig config,
            IOAuth2Config AuthConfig,
            IMessageBroker messageBroker,
            IXmlSerializer serializer,
            IAlarmAgent alarmAgent,
            IStatusMap statusMap,
            IServiceRequestAgent serviceRequestAgent,
            IOAuth oAuth,
            IMapperResolver mapper
        )
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.AuthConfig = AuthConfig ?? throw new ArgumentNullException(nameof(AuthConfig));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.alarmAgent = alarmAgent ?? throw new ArgumentNullException(nameof(alarmAgent));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.serviceRequestAgent = serviceRequestAgent ?? throw new ArgumentNullException(nameof(serviceRequestAgent));
            this.restOAuth2 = oAuth ?? throw new ArgumentNullException(nameof(oAuth));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Validates the configuration and prepares the XML namespace, then returns a completed
        /// task. There is no background loop; the work happens when the public methods are called.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!ValidateConfig())
            {
                Logger.Fatal("Invalid configuration in appsettings.json: quitting.");
                // Ends the whole process with exit code -1, so the namespace below is never set
                // for an invalid configuration.
                Environment.Exit(-1);
            }

            // Serialization in ForgeCreateServiceRequestMessage and both detail-read methods
            // depends on this object, so those methods must run after this point.
            esbNameSpace = new XmlSerializerNamespaces();
            esbNameSpace.Add("esb", "esb.jalvotor.gov.qa");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks that each of the 15 DefaultFieldValues keys listed below exists and has a value.
        /// Only presence is checked: PriorityOfIssueReported and the latitude/longitude values are
        /// parsed later in ForgeServiceRequestCore and must also be numeric there.
        /// </summary>
        private bool ValidateConfig()
        {
            var result = true;

            // The local function sets the captured result instead of returning, so every bad key
            // gets its own warning in one run. For example, two missing keys give two warnings and
            // a false result.
            void Validate(string key)
            {
                if (!config.DefaultFieldValues.ContainsKey(key))
                {
                    Logger.Warn($"Missing _configuration key \"DefaultFieldValues.{key}\"");
                    result = false;
                }
                else if (config.DefaultFieldValues[key].IsNullOrEmpty())
                {
                    Logger.Warn($"Missing value for _configuration key \"DefaultFieldValues.{key}\"");
                    result = false;
                }
            }

            Validate("ExternalDefectCategory");
            Validate("ExternalDefectType");
            Validate("ExternalDepartment");
            Validate("ExternalFrameZone");
            Validate("ExternalLatitudeY");
            Validate("ExternalLongitudeX");
            Validate("ExternalSource");
            Validate("ExternalSRGroup");
            Validate("ExternalSRType");
            Validate("ImpactedUserName");
            Validate("PriorityOfIssueReported");
            Validate("ReportedBy");
            Validate("Source");
            Validate("Status");
            Validate("MXASSETNUM");

            return result;
        }

        /// <summary>
        /// Returns true only when a new service request was created remotely and stored locally.
        /// Every skip case (unknown asset, ineligible alarm, open duplicate, missing MXASSETNUM)
        /// logs and returns false.
        /// </summary>
        public bool ValidateAlarm(String associatedAssetId, Int32 alarmId)
        {
            var result = false;

            Asset associatedAsset = statusMap.Asset.Get(associatedAssetId.ToLower());  // Asset id are stored in Redis in lower case
            if (associatedAsset != null)
            {
                // Returns null when the alarm is not eligible, and then no SR is raised.
                var alarm = GetAlarmFromDB(associatedAsset.Type, alarmId);
                if (alarm == null)
                {
                    Logger.Debug($"Alarm {alarmId} of Asset type {associatedAsset.Type} with Id={associatedAsset.Id} is not eligible for an SR, moving to next alarm");
                    return result;
                }

                // check if an SR already exists to avoid duplicates
                var findOpenSr = serviceRequestAgent.SelectWhere($"StatusID != 'CLOSED' " +  // Status different then "CLOSED"
                    $"AND ObjectID = {associatedAsset.Id} " +                                 // Same AssetID
                    $"AND ObjectTypeID = {(int)associatedAsset.Type} " +                      // Same Asset Type
                    $"AND ExternalDefectCategory = 'CAT1' " +                                 // Same Defect Category
                    $"AND ObjectAlarmInstanceID = {alarmId}").FirstOrDefault();               // Same Alarm Instance Id
                // Only a CLOSED status stops a row from matching. A request closed by
                // DeleteServiceRequest therefore no longer blocks a new one for the same asset and
                // alarm instance.
                if (findOpenSr != null)
                {
                    Logger.Debug($"Asset type {associatedAsset.Type} with Id={associatedAsset.Id} and AlarmId={alarmId} has already an open SR, moving to next alarm");
                    return result;
                }

                // This asset parameter becomes AssetNumber in ForgeServiceRequestCore, so an asset
                // without it is skipped before anything is sent.
                if (string.IsNullOrWhiteSpace(associatedAsset.GetParameter("MXASSETNUM")))
                {
                    Logger.Warn($"Missing MXASSETNUM property for Asset type {associatedAsset.Type} and Id={associatedAsset.Id}, moving to next alarm");
                    return result;
                }

                // .Result blocks the calling thread until creation, the detail read and the
                // database insert have all finished.
                result = ManageServiceRequestAsync(alarm, associatedAsset).Result;
            }
            else
            {
                Logger.Warn("unable to process the alarm with AssociatedAsset=" + associatedAssetId + " because is not available in StatusMap. Check Redis / RMC database");
            }

            return result;
        }

        /// <summary>
        /// Runs the create-and-store flow directly, without the eligibility, duplicate and
        /// MXASSETNUM checks in ValidateAlarm, and only logs the outcome.
        /// </summary>
        public async Task HandleServiceRequestAsync(Alarm alarm, Asset asset)
        {
            if (await ManageServiceRequestAsync(alarm, asset))
            {
                Logger.Info("Service Request successfully managed.");
            }
            else
            {
                Logger.Error("Failed to manage Service Request.");
            }
        }

        /// <summary>
        /// Reads a service request back by incident id. It returns null when no token is obtained,
        /// when the response is not 2xx, or when the body does not deserialize.
        /// </summary>
        private async Task<ReadServiceResponseType> GetServiceRequestDetailsAsync(string incidentId)
        {
            ReadServiceRequestType serviceRequest = new ReadServiceRequestType
            {
                eAI_Header = new EAI_HEADER
                {
                    clientChannel = ClientChannel.DEVELOPMENT,
                    sucessfulReversalFlag = "Y",
                    retryFlagSpecified = true,
                    retryFlag = Flag.N
                },
                eAI_Body = new ServiceRequest
                {
                    ServiceRequestCore = new ServiceRequestServiceRequestCore
                    {
                        IncidentId = incidentId
                    }
                }
            };

            // The read message carries only the incident id in its body.
            string requestContent = serializer.Serialize(serviceRequest, Encoding.UTF8, esbNameSpace);

            try
            {
                // The request is posted to ServiceRequestReadEndpoint. No authentication data is
                // placed in this header.
                var httpRequest = await CreateEAMSRequestAsync(requestContent, config.ServiceRequestReadEndpoint);
                // A null request means the token could not be obtained; CreateEAMSRequestAsync has
                // already logged why.
                if (httpRequest == null)
                {
                    return null;
                }

                var handler = new HttpClientHandler();
                using var httpClient = new HttpClient(handler);

                var response = await httpClient.SendAsync(httpRequest);
                // A non-2xx status throws HttpRequestException here, which the catch below turns
                // into a null result.
                response.EnsureSuccessStatusCode();

                var responseContent = await response.Content.ReadAsStringAsync();

                return serializer.Deserialize<ReadServiceResponseType>(responseContent);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error while processing SR for IncidentID: {incidentId}", ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the create message, reads the request back, and stores it with the asset and alarm
        /// links. The result is true only if the database insert succeeds. A false result can still
        /// mean the request already exists remotely, when only the insert failed.
        /// </summary>
        private async Task<bool> ManageServiceRequestAsync(Alarm alarm, Asset asset)
        {
            bool ret = false;

            Logger.Debug("Preparing Service Request content...");
            string message = ForgeCreateServiceRequestMessage(alarm, asset);
            // The password is masked by replacing each occurrence with "***". Replacing is skipped
            // for an empty password, because string.Replace throws ArgumentException for an empty
            // old value.
            Logger.Debug("Service Request to send:\n" + (string.IsNullOrEmpty(config.Password) ? message : message.Replace(config.Password, "***")));


            // A null incident id means creation failed, and no database row is written.
            string incidentId = await CreateServiceRequestInEAMSAsync(message);

            if (incidentId != null)
            {
                Logger.Debug("EAMS response is IncidentID: " + incidentId);
                Logger.Debug("Requesting details about IncidentId: " + incidentId);
                // The stopwatch times only the detail read that follows.
                var localStopwatch = Stopwatch.StartNew();
                ReadServiceResponseType readServicetResponse = await GetServiceRequestDetailsAsync(incidentId);

                Logger.Debug($"EAMS replies with SR details of IncidentID {incidentId} in {localStopwatch.ElapsedMilliseconds} ms");

                ServiceRequestModel serviceRequestModel;
                if (readServicetResponse != null)
                {
                    serviceRequestModel = mapper.Map<ServiceRequestModel>(readServicetResponse.eAI_BODY.ServiceRequestCore);
                }
                else
                {
                    Logger.Warn("Could not retrieve SR details from EAMS. Using fallback data.");
                    // The fallback rebuilds the core from the alarm and asset, so
                    // ExternalExternalId and times without an alarm start time are generated
                    // again. They can differ from what was sent; only the incident id is set to
                    // the real one.
                    var serviceRequestCore = ForgeServiceRequestCore(alarm, asset);
                    serviceRequestCore.IncidentId = incidentId;
                    serviceRequestModel = mapper.Map<ServiceRequestModel>(serviceRequestCore);
                }
                // These fields are set after either mapping branch, so both paths link the row to
                // the asset and alarm. Each stored request gets a fresh group id.
                serviceRequestModel.ServiceRequestGroupID = Guid.NewGuid();
                serviceRequestModel.ObjectID = asset.Id;
                serviceRequestModel.ObjectTypeID = (int)asset.Type;
                // When the alarm is null this stays null, and the duplicate check in ValidateAlarm
                // can never match the row.
                serviceRequestModel.ObjectAlarmInstanceID = alarm?.Id;

                // DefaultParametersForUI from configuration is passed along with the model to the
                // insert.
                if (!serviceRequestAgent.Insert(serviceRequestModel, config.DefaultParametersForUI))
                {
                    Logger.Warn("Could not store SR into the database.");
                }
                else
                {
                    ret = true;
                }
            }
            else
            {
                Logger.Warn("Could not create a Service Request.");
            }

            return ret;
        }

        /// <summary>
        /// Returns the first alarm across all groups the agent returns, or null when the alarm
        /// should not raise a request.
        /// </summary>
        private Alarm GetAlarmFromDB(AssetType assetType, Int32 alarmInstanceId)
        {
            var alarm = alarmAgent.AlarmGetCreateServiceRequest(assetType, alarmInstanceId).SelectMany(m => m.Alarms).FirstOrDefault();
            if (alarm == null) { return null; }
            // The returned alarm gets the instance id, so ObjectAlarmInstanceID later matches the
            // duplicate query in ValidateAlarm.
            alarm.Id = alarmInstanceId;
            // ToDictionary throws on duplicate parameter keys, and the indexer below throws
            // KeyNotFoundException if either required parameter is missing.
            Dictionary<string, object> dicParam = alarm.Parameters.ToDictionary(p => p.Key, p => (object)p.Value);

            // A request is raised only on the first occurrence and only while the alarm is still
            // active. For example, GenerateServiceRequest true with AlarmCount 1 and EndTime null
            // or in the future passes; AlarmCount 2 or an EndTime already past gives null.
            if (Convert.ToBoolean(dicParam["GenerateServiceRequest"]) && Convert.ToInt32(dicParam["AlarmCount"]) == 1) 
            {
                // Business rule for unique service request per alarm. Last condition: alarm has not been cleared
                if (alarm.EndTime == null || alarm.EndTime > Clock.Now)
                {
                    return alarm;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the read message, the create header carries the configured username and password
        /// in its authentication data.
        /// </summary>
        private string ForgeCreateServiceRequestMessage(Alarm alarm, Asset asset)
        {
            var createServiceRequest = new CreateServiceRequestType
            {
                eAI_Header = new EAI_HEADER
                {
                    clientChannel = ClientChannel.DEVELOPMENT,
                    retryFlagSpecified = true,
                    retryFlag = Flag.N,
                    sucessfulReversalFlag = "Y",
                    athenticationData = new AuthenticationData
                    {
                        password = config.Password,
                        username = config.Username
                    }
                },

                eAI_Body = new ServiceRequest { ServiceRequestCore = ForgeServiceRequestCore(alarm, asset) }
            };

            // The resulting XML contains the password in clear text; ManageServiceRequestAsync
            // masks it before logging.
            return serializer.Serialize(createServiceRequest, Encoding.UTF8, esbNameSpace);
        }

        /// <summary>
        /// Builds the request core from configured defaults, the alarm (which may be null) and the
        /// asset. The DefaultFieldValues indexer throws KeyNotFoundException for an absent key, and
        /// that includes SiteId, which ValidateConfig does not check.
        /// </summary>
        private ServiceRequestServiceRequestCore ForgeServiceRequestCore(Alarm alarm, Asset asset)
        {
            const string ALARM_CODE_DEFAULT_VALUE = "Unknown Alarm Code";
            const string DESCRIPTION_DEFAULT_VALUE = "No alarm description available.";
            var currentDate = DateTime.Now;

            /* Short Description -> Alarm Code
            * Long Description -> Alarm Description
            */
            var shortDescription = alarm?.Code ?? ALARM_CODE_DEFAULT_VALUE;
            var longDescription = alarm?.Description ?? DESCRIPTION_DEFAULT_VALUE;


            // When the alarm has a start time, ReportDate and IncidentDate both get it. Otherwise
            // both fall back to the local time at the call.
            var startTime = alarm?.StartTime ?? currentDate;

            var currentTime = alarm?.StartTime ?? DateTime.Now;

            // Derive Geography Point:
            var longitude = double.Parse(config.DefaultFieldValues["ExternalLongitudeX"]);
            // double.Parse uses the current culture. These defaults are parsed even when the asset
            // geometry replaces them below, so they must always be valid numbers.
            var latitude = double.Parse(config.DefaultFieldValues["ExternalLatitudeY"]);

            // The asset geometry point, when present, takes precedence over the configured
            // coordinates.
            if (asset.Geometry != null)
            {
                var geography = asset.Geometry.GetPoint();
                longitude = geography.Longitude;
                latitude = geography.Latitude;
            }

            // ExternalExternalId is the current Unix time in milliseconds divided by 10, in
            // uppercase hex; for example, 5000 ms gives 500, which becomes "1F4". Two calls within
            // the same 10 ms get the same id. Latitude goes to ExternalLattitudeX and longitude to
            // ExternalLongittudeY.
            return new ServiceRequestServiceRequestCore
            {
                // From configuration:
                PriorityOfIssueReported = int.Parse(config.DefaultFieldValues["PriorityOfIssueReported"]),
                PriorityOfIssueReportedSpecified = true,
                ExternalDefectType = config.DefaultFieldValues["ExternalDefectType"],
                SiteId = config.DefaultFieldValues["SiteId"],
                Source = config.DefaultFieldValues["Source"],
                Status = config.DefaultFieldValues["Status"],
                ExternalDepartment = config.DefaultFieldValues["ExternalDepartment"],
                ExternalSRType = config.DefaultFieldValues["ExternalSRType"],
                ExternalDefectCategory = config.DefaultFieldValues["ExternalDefectCategory"],
                ExternalSource = config.DefaultFieldValues["ExternalSource"],
                ExternalSRGroup = config.DefaultFieldValues["ExternalSRGroup"],
                ReportedBy = config.DefaultFieldValues["ReportedBy"],
                ImpactedUserName = config.DefaultFieldValues["ImpactedUserName"],
                ExternalExternalId = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 10).ToString("X"),
                ExternalFrameZone = config.DefaultFieldValues["ExternalFrameZone"],

                // From database:
                ShortDescripton = shortDescription,
                LongDescription = longDescription,
                ReportDate = startTime,

                // From alarm:
                IncidentDate = currentTime,
                IncidentDateSpecified = true,

                // From Alarm Instance  / Asset Pattern Mapping:
                AssetNumber = asset.GetParameter("MXASSETNUM"),    // Numeric Identifier of the asset taken on EAMS
                ExternalLattitudeX = latitude,
                ExternalLattitudeXSpecified = true,
                ExternalLongittudeY = longitude,
                ExternalLongittudeYSpecified = true
            };
        }

        /// <summary>
        /// Each call runs the full token flow in GetAccessTokenAsync before building the request,
        /// and it returns null on any failure. With no endpoint given, the request goes to the
        /// create endpoint.
        /// </summary>
        private async Task<HttpRequestMessage> CreateEAMSRequestAsync(string message, string endpoint = null)
        {
            try
            {
                var accessToken = await GetAccessTokenAsync();
                if (string.IsNullOrEmpty(accessToken))
                {
                    Logger.Warn("Failed to retrieve access token.");
                    return null;
                }
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint ?? config.ServiceRequestCreateEndpoint);
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // Besides the bearer token, the service gets the configured maxauth value and the
                // client id from the OAuth configuration as headers.
                httpRequest.Headers.Add("maxauth", config.MaxAuth);
                httpRequest.Headers.Add("X-IBM-Client-Id", AuthConfig.IBMClientId);
                httpRequest.Content = new StringContent(message, Encoding.UTF8, "application/xml");
                return httpRequest;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error creating EAMS request: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Creates the request remotely and returns its incident id, or null on any failure.
        /// </summary>
        private async Task<string> CreateServiceRequestInEAMSAsync(string message)
        {
            var request = await CreateEAMSRequestAsync(message);
            if (request == null)
            {
                Logger.Warn("Failed to create EAMS request due to missing request object.");
                return null;
            }

            var clientHandler = new HttpClientHandler();
            using var httpClient = new HttpClient(clientHandler);

            try
            {
                // The request is sent as soon as CreateEAMSRequestAsync has built it with a fresh
                // token.
                var response = await httpClient.SendAsync(request);

                // If token expired, attempt to refresh it
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Logger.Warn("Access token expired or invalid. Attempting to refresh the token.");

                    // The refresh token is the one obtained from the earlier authorization flow.
                    var newAccessToken = await RefreshAccessTokenAsync(refreshToken);

                    if (string.IsNullOrEmpty(newAccessToken))
                    {
                        Logger.Error("Failed to refresh access token.");
                        return null;
                    }

                    // A sent request can't be sent again: the retry is a copy with the new access token
                    var retryRequest = new HttpRequestMessage(request.Method, request.RequestUri) { Content = new StringContent(message, Encoding.UTF8, "application/xml") };
                    // All original headers are copied, including maxauth, the client id and the
                    // old Authorization. The line after replaces Authorization with the new token.
                    foreach (var header in request.Headers)
                    {
                        retryRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    retryRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", newAccessToken);

                    // Retry the request with the new token
                    response = await httpClient.SendAsync(retryRequest);
                }

                // Ensure the response is successful
                response.EnsureSuccessStatusCode();

                var responseContent = await response.Content.ReadAsStringAsync();
                Logger.Debug("CreateServiceRequestInEAMS() Xml Response:\n" + responseContent);

                var xmlResponse = serializer.Deserialize<CreateServiceResponseType>(responseContent);

                // "ESB00000000" is treated as success. "ESB1010004E" is accepted with a warning,
                // and any other code yields null.
                if (xmlResponse.eAI_STATUS.returnStatus.returnCode == "ESB00000000")
                {
                    return xmlResponse.eAI_BODY.ServiceRequestCore.IncidentId;
                }
                else if (xmlResponse.eAI_STATUS.returnStatus.returnCode == "ESB1010004E")   // Non-blocking warnings
                {
                    Logger.Warn("Received ESB1010004E: Possible warning or partial success.");
                    // Under this code ServiceRequestCore may be missing, which gives null, and the
                    // caller treats that as a failed creation.
                    return xmlResponse.eAI_BODY.ServiceRequestCore?.IncidentId;     // Return IncidentID if available
                }
                else
                {
                    Logger.Warn("Error in ESB response, returnCode: " + xmlResponse.eAI_STATUS.returnStatus.returnCode);
                }
            }
            catch (HttpRequestException httpEx)
            {
                Logger.Error("HTTP error occurred while sending request: " + httpEx.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error: {ex}");
            }

            // Every path other than the two accepted return codes ends here with null.
            return null;
        }

        /// <summary>
        /// Gets a token in two steps: a GET to the authorize URL with Basic credentials should
        /// return JSON with a "code", and a form POST exchanges that code for tokens. Any failure
        /// returns null, and a successful call also replaces the stored refresh token.
        /// </summary>
        private async Task<string> GetAccessTokenAsync()
        {
            string authenticateUrl = AuthConfig.AuthenticateUrl;
            string tokenEndpoint = AuthConfig.AccessTokenUrl;
            string username = AuthConfig.Username;
            string password = AuthConfig.Password;
            string clientId = AuthConfig.IBMClientId;
            string clientSecret = AuthConfig.ClientSecret;
            string redirectUri = AuthConfig.RedirectUri;

            var clientHandler = new HttpClientHandler();

            using var httpClient = new HttpClient(clientHandler);

            try
            {
                // Only the redirect URI is escaped; the client id is inserted as it is.
                var url = $"{authenticateUrl}?redirect_uri={Uri.EscapeDataString(redirectUri)}" +
                         $"&response_type=code" +
                         $"&scope=read" +
                         $"&client_id={clientId}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                // Basic credentials are the Base64 of UTF-8 "username:password".
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                var response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();

                string authorizationCode = ExtractAuthorizationCode(responseBody);
                Logger.Debug("Extracted authorization code.");

                if (string.IsNullOrEmpty(authorizationCode))
                {
                    Logger.Warn("Failed to obtain authorization code.");
                    return null;
                }

                var tokenRequestContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("code", authorizationCode),
                        new KeyValuePair<string, string>("grant_type", "authorization_code"),
                        new KeyValuePair<string, string>("redirect_uri", redirectUri),
                        new KeyValuePair<string, string>("client_secret", clientSecret)
                    });

                // These defaults are added after the authorize GET has been sent, so they apply
                // only to the token POST that follows.
                httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clientId);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                Logger.Debug("Sending token request...");
                var tokenResponse = await httpClient.PostAsync(tokenEndpoint, tokenRequestContent);
                // The body is read before EnsureSuccessStatusCode, so the status is logged even
                // for a failed token request.
                var jsonResponse = await tokenResponse.Content.ReadAsStringAsync();

                Logger.Debug($"Token response status: {tokenResponse.StatusCode}");

                tokenResponse.EnsureSuccessStatusCode();

                var accessToken = JsonConvert.DeserializeObject<TokenResponse>(jsonResponse);
                // If the response lacks a refresh token, the field becomes null and a later 401
                // refresh is sent with a null token.
                refreshToken = accessToken?.RefreshToken;
                return accessToken?.AccessToken;
            }
            catch (HttpRequestException httpEx)
            {
                Logger.Warn("HTTP request error: " + httpEx.Message);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error fetching access token: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Returns the string "code" property of the JSON root. Invalid JSON, a missing property or
        /// a non-string value all throw inside the try, which logs and returns null; a JSON null
        /// gives null.
        /// </summary>
        private string ExtractAuthorizationCode(string responseBody)
        {
            try
            {
                var jsonDocument = JsonDocument.Parse(responseBody);
                var root = jsonDocument.RootElement;

                var code = root.GetProperty("code");
                return code.GetString();
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error extracting authorization code: {ex}");
                return null;
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name. Only the new access token is returned,
        /// and the stored refresh token stays as it was.
        /// </summary>
        private async Task<string> RefreshAccessTokenAsync(string refreshToken)
        {
            string refreshUrl = AuthConfig.RefreshTokenUrl;
            string clientId = AuthConfig.IBMClientId;
            string clientSecret = AuthConfig.ClientSecret;

            // Unlike the other methods, this client uses the default handler.
            using var httpClient = new HttpClient();

            var content = new FormUrlEncodedContent(new[]
            {
            new KeyValuePair<string, string>("grant_type", "refresh_token"),
            new KeyValuePair<string, string>("refresh_token", refreshToken),
            new KeyValuePair<string, string>("client_id", clientId),
            new KeyValuePair<string, string>("client_secret", clientSecret)
        });

            try
            {
                var response = await httpClient.PostAsync(refreshUrl, content);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseBody);
                return tokenResponse?.AccessToken;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error refreshing access token: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Reads request details synchronously through the OAuth REST client, with the configured
        /// timeout and HTTPS bypass flag. Unlike the async read, its header carries the configured
        /// credentials, and it takes the client id from the adapter configuration. Each .Result
        /// blocks until its step completes.
        /// </summary>
        private ReadServiceResponseType GetServiceRequestDetails(string incidentId)
        {
            ReadServiceRequestType serviceRequest = new ReadServiceRequestType
            {
                eAI_Header = new EAI_HEADER
                {
                    clientChannel = ClientChannel.DEVELOPMENT,
                    sucessfulReversalFlag = "Y",
                    retryFlagSpecified = true,
                    retryFlag = Flag.N,
                    athenticationData = new AuthenticationData
                    {
                        password = config.Password,
                        username = config.Username
                    }
                },

                eAI_Body = new ServiceRequest
                {
                    ServiceRequestCore = new ServiceRequestServiceRequestCore
                    {
                        IncidentId = incidentId
                    }
                }
            };

            string message = serializer.Serialize(serviceRequest, Encoding.UTF8, esbNameSpace);

            var client = restOAuth2.GetOAuthRestAsync(false).Result;
            client.Method = HttpMethod.Post;
            client.EndPoint = config.ServiceRequestReadEndpoint;
            client.AddHeader("maxauth", config.MaxAuth);  // Add maxauth header
            client.AddHeader("X-IBM-Client-Id", config.IBMClientId);
            client.AddDataContent("application/xml", message);

            try
            {
                var response = client.SendRequest(config.Timeout, config.BypassHttps).Result;
                // The body is deserialized whatever the status code. A body that is not the
                // expected XML throws, is caught and logged, and yields null.
                return serializer.Deserialize<ReadServiceResponseType>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error while processing SR for incidentID: " + incidentId, ex);
            }
            return null;
        }

        /// <summary>
        /// Does not remove the row: it marks the first request matching the incident and asset as
        /// CLOSED with the current local time. After that the duplicate check in ValidateAlarm
        /// ignores it. Returns false when no row matches or the update fails.
        /// </summary>
        public bool DeleteServiceRequest(Int32 AssetId, Int32 IncidentID)
        {
            var findOpenSr = serviceRequestAgent.SelectWhere($"IncidentID ={IncidentID} AND ObjectID = {AssetId}").FirstOrDefault();
            if (findOpenSr != null)
            {
                findOpenSr.Status = "CLOSED";
                findOpenSr.StatusDate = Clock.Now.ToLocalTime();
                if (serviceRequestAgent.Update(findOpenSr))
                {
                    Logger.Info($"✔️ SR deleted successfully asset id {AssetId} - IncidentId {IncidentID}");
                    return true;
                }
                else
                {
                    Logger.Info($"⚠️ can not delete SR with incedent id {findOpenSr.IncidentId} . Something went wrong after  ");
                    return false;
                }
            }
            else
            {
                Logger.Info($"⚠️ could not found  SR into database with asset id {AssetId}  , can not delete SR  . Something went wrong after  ");
                return false;
            }

        }

        /// <summary>
        /// Starts a timer that calls ValidateAlarm at once and then every 600000 ms, with a fixed
        /// asset id and alarm instance id.
        /// </summary>
        private void SendTestAlarm()
        {
            new Timer((status) =>
            {
                // send test alarm
                ValidateAlarm("380453D6-219B-4A06-86E0-5BFA3D62B3E7", 133592);
            }, null, 0, 600000); // 10 minutes
        }
    }
}
