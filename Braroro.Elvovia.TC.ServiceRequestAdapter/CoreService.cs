/*
 * Bridges incoming service request status messages to an external EAMS system and a local service
 * request store. ExecuteAsync attaches MessageReceived to the message broker and subscribes to the
 * configured queues, and each message is then handled under one static lock. A NEW status for a
 * device with no open request builds an XML create request, posts it through an OAuth-backed REST
 * client, reads back the created request's details (or forges a placeholder) and inserts the
 * mapped row. CLOSED marks the open row closed, and any other status is copied onto it. All EAMS
 * calls block on their tasks, and failures are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Rest;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataLayer.ServiceRequest;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels;
using Braroro.Elvovia.TC.ServiceRequestAdapter.Config;
using Braroro.Elvovia.Libs.Serialization;
using System.Xml.Serialization;

namespace Braroro.Elvovia.TC.ServiceRequestAdapter
{
    /// <summary>
    /// Hosted service whose real work happens in the broker's MessageReceived callback, not in
    /// ExecuteAsync, which returns at once.
    /// </summary>
    public class CoreService : HostedServiceBase
    {

        private readonly IAdapterConfig config;
        private readonly IServiceRequestAgent serviceRequestAgent;
        private readonly IMessageBroker messageBroker;
        private readonly IMapperResolver mapper;
        private readonly IXmlSerializer xmlSerializer;
        /// <summary>
        /// Supplies the authenticated REST request objects; each outbound EAMS call asks it for a
        /// new one rather than reusing a request.
        /// </summary>
        private readonly IOAuth oEAMS;
        private readonly IStatusMap statusMap;
        private XmlSerializerNamespaces esbNameSpace;

        // Lock used to synchronize access to the MessageReceived function
        private static readonly object messageLock = new object();

        /// <summary>
        /// Every dependency is required and the constructor throws ArgumentNullException for the
        /// first null it meets. Null checks run in field order, not parameter order, so with
        /// several nulls the reported name is the first in that order.
        /// </summary>
        public CoreService(
            IAdapterConfig config,
            IServiceRequestAgent serviceRequestAgent,
            IMapperResolver mapper,
            IXmlSerializer xmlSerializer,
            IMessageBroker messageBroker,
            IOAuth oEAMS,
            IStatusMap statusMap)
        {
            this.serviceRequestAgent = serviceRequestAgent ?? throw new ArgumentNullException(nameof(serviceRequestAgent));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.oEAMS = oEAMS ?? throw new ArgumentNullException(nameof(oEAMS));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.xmlSerializer = xmlSerializer ?? throw new ArgumentNullException(nameof(xmlSerializer));
        }

        /// <summary>
        /// Starts the core service.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task which is awaited to stop the service.</returns>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Subscribes only when a queue list is configured; with a null list the service starts
            // but never receives or processes any message.
            Logger.Info("Service Request Update starting");

            // Registering to the message broker to start the service if
            // a message is received
            if (config.IncomingUpdateQueues != null)
            {
                // The handler is attached before Subscribe, so messages delivered as soon as the
                // subscription is active already have a handler to run.
                messageBroker.MessageReceived += MessageReceived;
                messageBroker.Subscribe(config.IncomingUpdateQueues);
            }
            else
                Logger.Info("Message broker is disabled");

            // Returns a completed task immediately, so the host sees startup as done while
            // processing continues on the broker's callbacks.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Is executed at each timer tick. Only logs the cleanup procedure.
        /// </summary>
        /// <param name="state"></param>
        protected override void OnTimerElapsed(object state)
        {
            // Does nothing but log; no cleanup of stored service requests takes place here.
            Logger.Info($"Executing cleanup procedure...");
        }

        /// <summary>
        /// Receives Incoming message from the message queue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageReceived(object sender, MessageEventArgs e)
        {
            // Everything in the handler, including the blocking EAMS calls and the five second
            // pause, runs inside this try and under the lock. Because the lock object is static,
            // it serializes handling across every CoreService instance in the process, not just
            // this one.
            try
            {
                // Serialize the accessto this procedure to avoid multiple processing of
                // the same message
                lock (messageLock)
                {
                    var msg = e.Message;

                    // Messages of any other type are dropped silently, with no log entry.
                    if (!(msg is ServiceRequestEAMS serviceRequest))
                    {
                        return;
                    }

                    // A DeviceId of zero or less skips all processing and goes to the warning
                    // below. After the type test above, serviceRequest can't be null here.
                    if (serviceRequest != null && serviceRequest.DeviceId > 0)
                    {
                        // Only one open request per device is allowed. Any row whose status is not
                        // CLOSED blocks a new ticket, so a repeated NEW message for the same
                        // device creates nothing; CLOSED and other statuses go on to the branch below.
                        ServiceRequestModel srModel = serviceRequestAgent.SelectWhere($"StatusID != 'CLOSED' AND ObjectID = {serviceRequest.DeviceId}").FirstOrDefault();

                        // Check if Service Request is active for current device; it blocks NEW only
                        if (srModel != null && serviceRequest.ServiceRequestStatus == "NEW")
                        {
                            // Service Request already active, exit.
                            Logger.Debug($"SR already active for Asset Type={serviceRequest.Type} with Id={serviceRequest.DeviceId}");
                            return;
                        }
                        else
                        {
                            // Looks up the asset by the message's Type and DeviceId. If no asset
                            // matches, this is null, and the member accesses in each branch below
                            // throw; the outer catch then logs the exception and the message is
                            // not processed.
                            Asset assetCurrentObj = statusMap.Asset.GetAll(serviceRequest.Type, "Type")
                                               .Where(x => x.Id == serviceRequest.DeviceId)
                                               .FirstOrDefault();


                            // Status matching is exact and case-sensitive: "new" or "Closed" fall
                            // through to the generic update branch.
                            if (serviceRequest.ServiceRequestStatus != null && serviceRequest.ServiceRequestStatus == "NEW")
                            {

                                // Build the summary
                                string longDesc = "\r\nFor RMC Asset with the following properties:" +
                                string.Format("\r\nRMC_GUID={0}", assetCurrentObj.ExternalKey) +
                                    string.Format("\r\nType={0}", assetCurrentObj.Type) +
                                    "\r\nDevice Type=" + assetCurrentObj.DeviceType +
                                    "\r\nCode=" + assetCurrentObj.Code +
                                    "\r\nDescription=" + assetCurrentObj.Description +
                                    $"\r\nOpen issues found:";
                                if (serviceRequest.ServiceRequestIssues != null && serviceRequest.ServiceRequestIssues.Count > 0)
                                {
                                    // Issues are joined without a leading line break, so the first
                                    // one follows the heading on the same line; for issues A and B
                                    // the text ends "Open issues found:A\r\nB". With no issues,
                                    // the description ends at the heading.
                                    longDesc += string.Join("\r\n", serviceRequest.ServiceRequestIssues);
                                }

                                // Logs the full description at Info level before anything is sent.
                                Logger.Info("🛠️EAMS adapter open a ticket with this details " + longDesc);

                                // Forge create service request message
                                string createSRobj = ForgeCreateServiceRequestMessage(assetCurrentObj, longDesc);

                                // Create client for ESB initialized with the oauth2 token
                                IOAuthRest request = CreateEAMSRequest(createSRobj);

                                // The stopwatch starts before the pause, so the elapsed time
                                // logged for the create call includes the five seconds below.
                                Stopwatch sw = Stopwatch.StartNew();

                                // Blocks the thread for five seconds before the create call. Since
                                // the message lock is held, every other incoming message waits at
                                // least this long as well.
                                Thread.Sleep(5000);

                                // Create Service Request
                                String incidentId = CreateServiceRequestInEAMS(request);

                                // A null id means the create call failed or returned a non-success
                                // code. In that case nothing is stored locally, and a later NEW
                                // message for the same device will try again.
                                if (incidentId != null)
                                {
                                    // The elapsed time here covers the pause, building the request
                                    // and the create round trip.
                                    Logger.Debug($"EAMS response with IncidentId: {incidentId} in {sw.ElapsedMilliseconds} ms");

                                    // Try to read the service request details from EAMS
                                    Logger.Debug("Request details about IncidentId: " + incidentId);
                                    // Restarted so the next log line times only the details read.
                                    sw.Restart();

                                    // Returns null on any send or parse failure, which selects the
                                    // placeholder path below.
                                    ReadServiceResponseType readResTypeObj = GetServiceRequestDetails(incidentId);

                                    Logger.Debug($"EAMS replied SR details of IncidentId {incidentId} in {sw.ElapsedMilliseconds} ms");

                                    ServiceRequestModel serviceRequestData;

                                    // Check if we have priority, status and due date, if no in the placeholder set a default priority 1
                                    if (readResTypeObj != null)
                                    {
                                        // Set Service Request object taken from EAMS
                                        serviceRequestData = mapper.Map<ServiceRequestModel>( readResTypeObj.eAI_BODY.ServiceRequestCore);
                                    }
                                    else
                                    {
                                        // The placeholder carries the forged defaults (status NEW,
                                        // priority 1) plus the real incident id, so the local row
                                        // can still be matched with EAMS later.
                                        Logger.Warn($"⚠️Could not retrieve SR Details from EAMS. Something went wrong after {sw.ElapsedMilliseconds} ms. Check with ISD/Northwind to solve this issue.");

                                        // Default priority
                                        ServiceRequestServiceRequestCore serviceRequestCore = ForgeServiceRequestCore();
                                        serviceRequestCore.IncidentId = incidentId;

                                        // Set Service Request placeholder object
                                        serviceRequestData = mapper.Map<ServiceRequestModel>(serviceRequestCore);
                                    }

                                    // Assign a new guid for the service request
                                    serviceRequestData.ServiceRequestGroupID = Guid.NewGuid();

                                    // Set the internal object key
                                    serviceRequestData.ObjectID = assetCurrentObj.Id;
                                    // The asset's Type is cast to a nullable int; the asset Id
                                    // becomes the ObjectID that the open-request query above
                                    // filters on.
                                    serviceRequestData.ObjectTypeID = (int?)assetCurrentObj.Type;
                                    // ReportDate is stored in UTC, while the close and update
                                    // paths below stamp StatusDate in local time.
                                    serviceRequestData.ReportDate = Clock.Now.ToUniversalTime();

                                    // store service request obj to db
                                    if (!serviceRequestAgent.Insert(serviceRequestData, config.DefaultParametersForUI))
                                    {
                                        Logger.Warn($"⚠️Could not store SR into database. Something went wrong after {sw.ElapsedMilliseconds} ms");
                                    }

                                    // Written whenever an incident id was obtained, whether or not
                                    // the insert succeeded.
                                    Logger.Info($"✔️ Add SR in omnia db done");

                                }
                                else
                                {
                                    // The elapsed time here still includes the five second pause.
                                    Logger.Warn($"⚠️Could not create a Service Request. Something went wrong after {sw.ElapsedMilliseconds} ms. Check with ISD/Northwind to solve this issue.");
                                }
                            }
                            else if (serviceRequest.ServiceRequestStatus != null && serviceRequest.ServiceRequestStatus == "CLOSED")
                            {
                                // Delete sr activ
                                DeleteServiceRequest(assetCurrentObj.Id);
                                // Logged even when DeleteServiceRequest returned false because no
                                // open row was found or the update failed.
                                Logger.Info($"✔️ Delete SR in omnia db  done");

                            }
                            else
                            {
                                // update sr activ
                                UpdateServiceRequest(assetCurrentObj.Id, serviceRequest.ServiceRequestStatus);

                                Logger.Info($"✔️ Update SR in omnia db  done");

                            }

                        }
                    }
                    else
                    {
                        // Reached only when DeviceId is zero or negative.
                        Logger.Warn("⚠️Error processing Service Request - not read from SR topic");
                        return;
                    }
                }
            }
            catch (Exception ce)
            {
                // Catches everything so that no exception escapes into the broker's event
                // invocation; the message is simply not processed.
                Logger.Warn("⚠️Error processing Service Request update message", ce);
            }

        }

        /// <summary>
        /// Lookup for OMNIA asset related to the incoming data. We tried the mapping in order to find the
        /// first matching type related to the alignment data.
        /// </summary>
        /// <param name="data"></param>
        private void LookupForOmniaAsset(ServiceRequestModel data)
        {
            // A blank or whitespace asset number leaves ObjectID and ObjectTypeID untouched.
            if (string.IsNullOrWhiteSpace(data.AssetNumber))
                return;

            // Asset types are tried in configuration order, and the first asset whose parameters
            // hold an "MXASSETNUM" entry equal to the asset number wins. Later types are not
            // searched after a match.
            foreach (string assetType in config.SupportedOmniaAssetTypes)
            {
                var assetCurrentObj = statusMap.Asset.GetAll(assetType, "Type")
                                           .Where(x => x.Parameters.Any(p => p.Key.Equals("MXASSETNUM")
                                            && p.Value.Equals(data.AssetNumber)))
                                           .FirstOrDefault();

                if (assetCurrentObj != null)
                {
                    // The asset's Type is cast to int, so a match always sets a non-null
                    // ObjectTypeID.
                    UpdateServiceRequestWithOmniaAssetData(data, assetCurrentObj.Id, (int)assetCurrentObj.Type);
                    return;
                }
            }
        }

        /// <summary>
        /// Only assigns the two key fields; nothing is saved to the database here.
        /// </summary>
        private void UpdateServiceRequestWithOmniaAssetData(ServiceRequestModel data, int? objectId, int? objectTypeId)
        {
            data.ObjectID = objectId;
            data.ObjectTypeID = objectTypeId;
        }

        /// <summary>
        /// Follows the same create, read-details and insert sequence as the NEW branch of
        /// MessageReceived, but without the five second pause and without the open-request check.
        /// It returns early when the insert fails. A null issues list throws at the Count in the
        /// first log call.
        /// </summary>
        private void CreateServiceRequest(List<string> issues, Asset asset)
        {
            Logger.Info($"Sending to EAMS a SR of type Asset Update with {issues.Count} issues. " +
                $"Asset Type={asset.Type} with Id={asset.Id}");

            // Build the summary
            string longDesc = "\r\nFor RMC Asset with the following properties:" +
                string.Format("\r\nRMC_GUID={0}", asset.ExternalKey) +
                    string.Format("\r\nType={0}", asset.Type) +
                    "\r\nDevice Type=" + asset.DeviceType +
                    "\r\nCode=" + asset.Code +
                    "\r\nDescription=" + asset.Description +
                    $"\r\nOpen issues found:";
            // As in MessageReceived, the first issue is appended on the same line as the heading.
            longDesc += string.Join("\r\n", issues);

            // Forge create service request message
            string createSRobj = ForgeCreateServiceRequestMessage(asset, longDesc);

            // Create client for ESB initialized with the oauth2 token
            IOAuthRest request = CreateEAMSRequest(createSRobj);

            // Times only the create round trip, since there is no pause before it here.
            Stopwatch sw = Stopwatch.StartNew();

            // Create Service Request
            String incidentId = CreateServiceRequestInEAMS(request);

            if (incidentId != null)
            {
                Logger.Debug($"EAMS response with IncidentId: {incidentId} in {sw.ElapsedMilliseconds} ms");

                // Try to read the service request details from EAMS
                Logger.Debug("Request details about IncidentId: " + incidentId);
                sw.Restart();

                ReadServiceResponseType readResTypeObj = GetServiceRequestDetails(incidentId);

                Logger.Debug($"EAMS replied SR details of IncidentId {incidentId} in {sw.ElapsedMilliseconds} ms");

                ServiceRequestModel serviceRequestData;

                // Check if we have priority, status and due date, if no in the placeholder set a default priority 1
                if (readResTypeObj != null)
                {
                    // Set Service Request object taken from EAMS
                    serviceRequestData = mapper.Map<ServiceRequestModel>( readResTypeObj.eAI_BODY.ServiceRequestCore);
                }
                else
                {
                    Logger.Warn($"Could not retrieve SR Details from EAMS. Something went wrong after {sw.ElapsedMilliseconds} ms. Check with ISD/Northwind to solve this issue.");

                    // Default priority
                    ServiceRequestServiceRequestCore serviceRequestCore = ForgeServiceRequestCore();
                    serviceRequestCore.IncidentId = incidentId;

                    // Set Service Request placeholder object
                    serviceRequestData = mapper.Map<ServiceRequestModel>(serviceRequestCore);
                }

                // Assign a new guid for the service request
                serviceRequestData.ServiceRequestGroupID = Guid.NewGuid();

                // Set the internal object key
                serviceRequestData.ObjectID = asset.Id;
                // Cast to a non-nullable int here, unlike the nullable cast in MessageReceived.
                serviceRequestData.ObjectTypeID = (int)asset.Type;
                serviceRequestData.ReportDate = Clock.Now.ToUniversalTime();

                // store service request obj to db
                if (!serviceRequestAgent.Insert(serviceRequestData, config.DefaultParametersForUI))
                {
                    Logger.Warn($"Could not store SR into database. Something went wrong after {sw.ElapsedMilliseconds} ms");
                    // The return only ends the method; nothing else follows the insert in this
                    // path anyway.
                    return;
                }
            }
            else
            {
                Logger.Warn($"Could not create a Service Request. Something went wrong after {sw.ElapsedMilliseconds} ms. Check with ISD/Northwind to solve this issue.");
            }
        }

        /// <summary>
        /// Asks EAMS for the details of one incident by posting an XML read request that carries
        /// only the incident id. It returns the deserialized response, or null when sending or
        /// parsing fails.
        /// </summary>
        private ReadServiceResponseType GetServiceRequestDetails(string incidentId)
        {
            // Getting the REST client, setting headers and serializing all run outside the try
            // below, so failures in these steps reach the caller instead of returning null.
            IOAuthRest request = oEAMS.GetOAuthRestAsync(false).Result;
            request.Method = HttpMethod.Post;
            request.EndPoint = config.ServiceRequestSRDetailsEndpoint;
            // Sends the same two authentication headers as CreateEAMSRequest; only the endpoint
            // and the body differ.
            request.AddHeader("maxauth", config.MaxAuth);
            request.AddHeader("X-IBM-Client-Id", config.IBMClientId);

            ReadServiceRequestType readReqTypeObj = new ReadServiceRequestType()
            {
                eAI_Header = new EAI_HEADER
                {
                    clientChannel = ClientChannel.ELVOVIA
                },
                eAI_Body = new ServiceRequest()
                {
                    ServiceRequestCore = new ServiceRequestServiceRequestCore()
                    {
                        IncidentId = incidentId
                    }
                }
            };
            request.AddDataContent("application/xml", xmlSerializer.Serialize(readReqTypeObj, Encoding.UTF8, esbNameSpace));

            try
            {
                // Blocks on the task with .Result. The HTTP status code is not checked, so an
                // error body either deserializes into an object with empty fields or throws and
                // returns null.
                HttpResponseMessage response = request.SendRequest(config.Timeout, config.BypassHttps).Result;
                return xmlSerializer.Deserialize<ReadServiceResponseType>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error while processing SR for incidentID: " + incidentId, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a ready-to-send POST to the EAMS create endpoint with an already serialized XML
        /// body. Sending it is left to CreateServiceRequestInEAMS, so the request can be built
        /// before the timing starts.
        /// </summary>
        private IOAuthRest CreateEAMSRequest(string message)
        {
            IOAuthRest request = oEAMS.GetOAuthRestAsync(false).Result;
            request.Method = HttpMethod.Post;
            request.EndPoint = config.EamsEndPoint;
            request.AddHeader("maxauth", config.MaxAuth);
            request.AddHeader("X-IBM-Client-Id", config.IBMClientId);
            request.AddDataContent("application/xml", message);
            return request;
        }

        /// <summary>
        /// Header used only for create requests; the read request in GetServiceRequestDetails sets
        /// just the client channel.
        /// </summary>
        private EAI_HEADER ForgeServiceRequestHeader()
        {
            return new EAI_HEADER
            {
                sucessfulReversalFlag = "N",
                retryFlagSpecified = true,
                retryFlag = Flag.N,
                requestTime = Clock.Now.ToUniversalTime().ToString(),
                clientChannel = ClientChannel.ELVOVIA,
                athenticationData = new AuthenticationData()
            };

        }

        /// <summary>
        /// Assembles the create request from the forged header and default core fields, adds the
        /// asset's location, hierarchy id and descriptions, and returns it serialized as UTF-8 XML.
        /// </summary>
        private string ForgeCreateServiceRequestMessage(Asset omniaAsset, string message)
        {
            CreateServiceRequestType createSRobj = new CreateServiceRequestType()
            {
                eAI_Header = ForgeServiceRequestHeader(),
                eAI_Body = new ServiceRequest()
                {
                    ServiceRequestCore = ForgeServiceRequestCore()
                }
            };

            // SR Location
            IGeographyPoint ogc_geometry = null;
            // A point is read only when the geometry has non-empty WKB data. Otherwise the
            // coordinates fall back to configured defaults.
            if (omniaAsset.Geometry != null && omniaAsset.Geometry.WKB != null && omniaAsset.Geometry.WKB.Length > 0)
            {
                ogc_geometry = omniaAsset.Geometry.GetPoint();
            }

            // To support input parameters
            createSRobj.eAI_Body.ServiceRequestCore.ExternalLattitudeXSpecified = (ogc_geometry != null);
            // The default string is parsed with double.Parse and the current culture; "0.0" is
            // used when the configured entry is null.
            createSRobj.eAI_Body.ServiceRequestCore.ExternalLattitudeX = ogc_geometry != null ? ogc_geometry.Latitude : double.Parse(config.DefaultFieldValues["ExternalLongitudeX"] ?? "0.0");

            createSRobj.eAI_Body.ServiceRequestCore.ExternalLongittudeYSpecified = (ogc_geometry != null);
            createSRobj.eAI_Body.ServiceRequestCore.ExternalLongittudeY = ogc_geometry != null ? ogc_geometry.Longitude : double.Parse(config.DefaultFieldValues["ExternalLatitudeY"] ?? "0.0");

            // Ties the EAMS request to the asset through its ExternalKey.
            createSRobj.eAI_Body.ServiceRequestCore.Hierarchy_id = omniaAsset.ExternalKey.ToString();
            createSRobj.eAI_Body.ServiceRequestCore.ShortDescripton = "Missing Data alignment between GIS and RMC";
              
            createSRobj.eAI_Body.ServiceRequestCore.LongDescription = message;

            return xmlSerializer.Serialize(createSRobj, Encoding.UTF8, esbNameSpace);
        }

        /// <summary>
        /// Supplies the fixed default field values shared by the create request and the placeholder
        /// used when the details read fails. Each call stamps the current UTC time and a new
        /// external id.
        /// </summary>
        private ServiceRequestServiceRequestCore ForgeServiceRequestCore()
        {
            return new ServiceRequestServiceRequestCore()
            {
                ExternalSRGroup = "RD_RNMC",
                ExternalSRType = "Asset Update",
                ReportedBy = "Omnia GIS adapter",
                ExternalDefectType = "GIS",
                ExternalDepartment = "ROADS",
                ExternalSource = "RMC",
                Source = "RMC",
                SiteId = "101",
                Status = "NEW",
                PriorityOfIssueReportedSpecified = true,
                PriorityOfIssueReported = 1,
                ReportDate = Clock.Now.ToUniversalTime(),

                // external id uniq SR external eams request id 
                ExternalExternalId = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 10).ToString("X")
            };
        }

        /// <summary>
        /// Sends the create request and returns the new incident id. The id is set only when the
        /// ESB return code equals "ESB00000000" exactly; every other outcome is logged and returns
        /// null.
        /// </summary>
        private string CreateServiceRequestInEAMS(IOAuthRest request)
        {
            string incidentId = null;
            try
            {
                // Blocking with .Result wraps send failures in AggregateException, which lands in
                // the general catch below.
                HttpResponseMessage response = request.SendRequest(config.Timeout, config.BypassHttps).Result;
                // Deserialize SR to read header properties
                CreateServiceResponseType res = xmlSerializer.Deserialize<CreateServiceResponseType>(response.Content.ReadAsStringAsync().Result);
                // A response missing its status or body section causes a NullReferenceException,
                // which the general catch below handles.
                if (res.eAI_STATUS.returnStatus.returnCode == "ESB00000000")
                {
                    incidentId = res.eAI_BODY.ServiceRequestCore.IncidentId;
                }
                else
                {
                    Logger.Warn($"Error in ESB response, the returnCode {res.eAI_STATUS.returnStatus.returnCode} is not legit");
                }
            }
            catch (InvalidOperationException ioex)
            {
                // InvalidOperationException is caught first and logged as a deserialization error.
                // It must come before the general catch, or it would never be reached.
                Logger.Warn($"Error deserializing response from ESB: {ioex}");
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error sending/receiving request to/from ESB: {ex}");
            }
            return incidentId;
        }

        // Method for delete  SR ( update status to close )
        public bool DeleteServiceRequest(int AssetId)
        {

            // taken the active SR object from db 
            ServiceRequestModel srObj = serviceRequestAgent.SelectWhere($"StatusID != 'CLOSED' AND ObjectID = {AssetId}").FirstOrDefault();
            if (srObj != null)
            {
                // Update the obj 
                srObj.Status = "CLOSED";
                // StatusDate is stored in local time, unlike ReportDate, which is stored in UTC.
                srObj.StatusDate = Clock.Now.ToLocalTime();

                // Update db
                if (serviceRequestAgent.Update(srObj))
                {
                    Logger.Info($"✔️ SR deleted successfully asset id {AssetId} - IncidentId {srObj.IncidentId}");
                    return true;
                }
                else
                {
                    Logger.Info($"⚠️ can not delete SR with incedent id " + srObj.IncidentId + " . Something went wrong after  ");
                    return false;
                }
            }
            else
            {
                Logger.Info($"⚠️ could not found  SR into database with asset id {AssetId}  , can not delete SR  . Something went wrong after  ");
                return false;
            }
        }


        // Method for update   SR 
        public bool UpdateServiceRequest(int AssetId, string Status)
        {

            // taken the active SR object from db 
            ServiceRequestModel srObj = serviceRequestAgent.SelectWhere($"StatusID != 'CLOSED' AND ObjectID = {AssetId}").FirstOrDefault();
            if (srObj != null)
            {
                // Update the obj 
                srObj.Status = Status;
                srObj.StatusDate = Clock.Now.ToLocalTime();

                // Update db
                if (serviceRequestAgent.Update(srObj))
                {
                    Logger.Info($"✔️ SR deleted successfully asset id {AssetId} - IncidentId {srObj.IncidentId}");
                    return true;
                }
                else
                {
                    Logger.Info($"⚠️ can not delete SR with incedent id " + srObj.IncidentId + " . Something went wrong after  ");
                    return false;
                }
            }
            else
            {
                Logger.Info($"⚠️ could not found  SR into database with asset id {AssetId}  , can not delete SR  . Something went wrong after  ");
                return false;
            }
        }

    }

}
