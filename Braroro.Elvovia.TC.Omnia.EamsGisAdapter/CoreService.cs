/*
 * A hosted background service that, on each timer tick, reconciles the assets of every configured
 * asset type between the GIS features and the Omnia assets returned by IBusinessLogic, then stores
 * a summary row. ExecuteAsync prepares the namespace and OAuth fields and starts the base timer.
 * OnTimerElapsed picks the endpoint entries that list related assets and starts one AlignAssets
 * run per asset type on the thread pool. Each run matches assets to features, writes changed
 * parameters and geometry back, queues create or close service requests in the cache, and inserts
 * an EamsGisAlignmentStatusModel with counts per match status. Concurrent runs share the locker
 * field.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.Hosting;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Braroro.Elvovia.TC.Libs.DataLayer.MSSQL;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.DataLayer.ServiceRequest;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.SpatialReference;
using System.Xml.Serialization;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using Microsoft.Extensions.Primitives;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;
using Braroro.Elvovia.TC.Libs.DataLayer.EAMS;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using System.Diagnostics;
using NetTopologySuite.Geometries;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter
{
    /// <summary>
    /// HostedServiceBase supplies the StartTimer call, the OnTimerElapsed callback and the Logger
    /// used throughout this class.
    /// </summary>
    public class CoreService : HostedServiceBase
    {
        private readonly IEamsGisAdapterConfiguration config;
        private readonly IServiceRequestAgent serviceRequestAgent;
        private readonly IEAMSAgent EAMSAgent;
        private readonly IOAuthFactory oAuthFactory;
        private readonly IBusinessLogic businessLogic;
        private readonly IServiceRequestCache serviceRequestCache;
        /// <summary>
        /// Shared by every concurrent AlignAssets run. It serialises CreateServiceRequest and
        /// UpdateOmniaAsset calls. The SelectWhere lookup that decides whether to create a request
        /// runs outside it.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Set in ExecuteAsync and null before that; oEAMS likewise.
        /// </summary>
        private IOAuth oGIS;
        private IOAuth oEAMS;
        private XmlSerializerNamespaces esbNameSpace;

        /// <summary>
        /// Each dependency is checked here and throws ArgumentNullException when null, so later
        /// code dereferences them without further checks.
        /// </summary>
        public CoreService(IEamsGisAdapterConfiguration config, IServiceRequestAgent serviceRequestAgent, IEAMSAgent EAMSAgent, IOAuthFactory oAuthFactory, IBusinessLogic businessLogic, IServiceRequestCache serviceRequestCache)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.serviceRequestAgent = serviceRequestAgent ?? throw new ArgumentNullException(nameof(serviceRequestAgent));
            this.EAMSAgent = EAMSAgent ?? throw new ArgumentNullException(nameof(EAMSAgent));
            this.oAuthFactory = oAuthFactory ?? throw new ArgumentNullException(nameof(oAuthFactory));
            this.businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
            this.serviceRequestCache = serviceRequestCache ?? throw new ArgumentNullException(nameof(serviceRequestCache));
        }

        /// <summary>
        /// Returns a completed task at once. All further work happens in timer callbacks, so the
        /// fields below are assigned before StartTimer and are in place for the first tick.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            esbNameSpace = new XmlSerializerNamespaces();
            esbNameSpace.Add("esb", "esb.publicworks.example");
            oGIS = oAuthFactory.GetOAuth(config.OAuth2_GIS);
            oEAMS = oAuthFactory.GetOAuth(config.OAuth2_EAMS);

            base.StartTimer(config.TimerSettings);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs one alignment per endpoint entry whose OmniaRelatedAssets is non-empty. For
        /// example, entries A with two related assets and B with none start a single run for A.
        /// With no endpoints, or none qualifying, it only logs a warning.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            var hasValidConfig = false;
            IEnumerable<KeyValuePair<string, EamsGisEndpoint>> assetList = null;

            if (config.EAMSGISEndPoints.Count > 0)
            {
                // Where is deferred, so the Count call below and the foreach each evaluate the
                // filter again over the current configuration.
                assetList = config.EAMSGISEndPoints.Where(e => e.Value.OmniaRelatedAssets.Count > 0);

                if (assetList != null && assetList.Count() > 0)
                {
                    hasValidConfig = true;
                }
            }

            if (hasValidConfig)
            {
                if (assetList != null)
                {
                    foreach (var assetType in assetList)
                    {
                        // The task is not awaited, so the tick returns at once and the runs for
                        // different asset types overlap. Exceptions are caught inside the task and
                        // logged, so one failing type does not stop the others.
                        Task.Run(() =>
                        {
                            try
                            {
                                AlignAssets(assetType.Key);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Data alignment of {assetType.Key} failed", ex);
                            }
                        });
                    }
                }
            }
            else
            {
                Logger.Warn("check the appsettings.json file, the EAMSGISEndPoints section has missing values and can't start the asset alignment task");
            }
        }

        /// <summary>
        /// Performs one full reconciliation for an asset type. It fetches both sides, builds a row
        /// for each checked asset and each unmatched GIS feature, applies parameter changes, then
        /// inserts the summary and logs the elapsed time.
        /// </summary>
        private void AlignAssets(string assetType)
        {
            // One stopwatch per run, as the runs of several asset types overlap.
            var assetAlignStopWatch = new Stopwatch();

            Logger.Info($"Starting data alignment for Asset Type={assetType} ...");
            assetAlignStopWatch.Restart();

            // Blocks this thread-pool thread until the fetch completes. A failing fetch surfaces
            // here as an exception and is logged by the catch in OnTimerElapsed.
            var gisAssets = businessLogic.GetAssetsFromGIS(assetType).Result;
            var EAMSGISAssetList = new List<UniformAsset>();
            var matchedList = new List<string>();

            // With no GIS features the run ends after a warning and the timing log; no summary row
            // is inserted for this type.
            if (gisAssets == null || gisAssets.Count() == 0)
            {
                Logger.Warn($"Error while getting GIS assets for Type={assetType}, moving to next asset type (if any)");
            }
            else
            {
                // Receives the count of all Omnia assets of the type, before the EAMS filter, and
                // is written to TotalOmniaAssets in the summary.
                int totalOmniaAssets;
                // Only assets whose "EAMS" parameter is present and reads as true are checked; a
                // value that is no boolean, such as "yes", counts as false.
                var omniaAssets = businessLogic.GetAssetsFromOmnia(assetType, out totalOmniaAssets).Where(r => r.GetParameter("EAMS") != null)?.Where(r => bool.TryParse(r.GetParameter("EAMS"), out var eams) && eams).ToList();

                // ToList never returns null, so in practice only the empty case applies. When
                // empty, the summary is still inserted, with zero checked and zero matched assets.
                if (omniaAssets == null || omniaAssets.Count() == 0)
                {
                    Logger.Warn($"OMNIA has no assets of Type={assetType}, moving to next asset type(if any)");
                }
                else
                {
                    Logger.Info($"Found {gisAssets.Count()} GIS assets to be match with {omniaAssets.Count()} OMNIA assets");

                    foreach (var asset in omniaAssets) // loop OMNIA asset
                    {
                        
                        // Set by any parameter or geometry change below. UpdateOmniaAsset is
                        // called only when it is true.
                        var hasChanges = false;

                        // O1.2	All Assets in Omnia -> RejoneGis
                        (GISLinkStatus itemGisStatus, List<string> issues, Feature gisMatch) = businessLogic.SearchForGISMatch(gisAssets, asset);

                        // Coordinates for the report row. The Omnia point wins when it has WKB
                        // data and the status is Linked, Lost or MultiMatch. Otherwise the GIS
                        // feature is used, with y as latitude and x as longitude. With neither,
                        // both stay null and ToString gives an empty string.
                        Double? lat = null;
                        Double? lon = null;
                        if (asset.Geometry != null && asset.Geometry.WKB != null && asset.Geometry.WKB.Length > 0
                            && (itemGisStatus == GISLinkStatus.Linked || itemGisStatus == GISLinkStatus.Lost || itemGisStatus == GISLinkStatus.MultiMatch)) // if Omnia asset has a geometry point and is either Linked or Lost, than we should consider the Omnia geometry as the accurate value, because it was the EAMS asset that cause the rejection
                        {
                            var point = asset.Geometry.GetPoint();

                            // Rounded to 13 decimals, halves to even. For example,
                            // 12.34567890123456 becomes 12.3456789012346.
                            lat = Math.Round(point.Latitude, 13, MidpointRounding.ToEven);
                            lon = Math.Round(point.Longitude, 13, MidpointRounding.ToEven);
                        }
                        else if (gisMatch != null && gisMatch.Geometry != null)
                        {
                            lat = Math.Round(gisMatch.Geometry.y, 13, MidpointRounding.ToEven);
                            lon = Math.Round(gisMatch.Geometry.x, 13, MidpointRounding.ToEven);
                        }

                        // The Linked feature's GlobalId is recorded so that the feature is left
                        // out of the GIS-only rows built after this loop.
                        if (itemGisStatus == GISLinkStatus.Linked)
                        {
                            matchedList.Add(gisMatch.Attributes.GlobalId);
                        }

                        // gisMatch holds "rmc" for NoMatch and the enum name for every other
                        // status. The summary later counts these exact strings. alarm is "false"
                        // only for Linked.
                        EAMSGISAssetList.Add(new UniformAsset()
                        {
                            gisMatch = $"{(itemGisStatus == GISLinkStatus.NoMatch ? "rmc" : (object)itemGisStatus)}",
                            alarm = itemGisStatus == GISLinkStatus.Linked ? "false" : "true",
                            description = asset.Description ?? "",
                            globalId = $"{asset.GetParameter("GlobalId")}",
                            assetTag = $"{asset.GetParameter("AssetTag")}",
                            hierarchyId = $"{asset.GetParameter("HierarchyId")}",
                            mxassetNum = $"{asset.GetParameter("MXASSETNUM")}",
                            rmcGuid = $"{asset.ExternalKey}",
                            latitude = lat.ToString(),
                            longitude = lon.ToString(),
                            lastUpdate = asset.LastUpdate.ToLocalTime(),
                            status = gisMatch?.Attributes?.MxStatus
                        });

                        // A request is considered only when there are issues, the asset is not
                        // Linked, and EnableSendingServiceRequest is on.
                        if (issues.Count > 0 && itemGisStatus != GISLinkStatus.Linked && config.EnableSendingServiceRequest)
                        {
                            // Looks for any request on this asset that is not CLOSED and whose
                            // category is not CAT1 or is null. The filter text embeds the asset's
                            // Id and numeric Type.
                            var activeSR = serviceRequestAgent.SelectWhere($"StatusID != '{ServiceRequestStatus.CLOSED}' AND ObjectID = {asset.Id} AND ObjectTypeID = {(int)asset.Type} AND (ExternalDefectCategory != '{ServiceRequestCategory.CAT1}' OR ExternalDefectCategory IS NULL)").FirstOrDefault();

                            // A new request is cached only when no such request exists. Otherwise
                            // it is only logged at debug level.
                            if (activeSR == null)
                            {
                                lock (locker)
                                {
                                    CreateServiceRequest(issues, asset);
                                }
                            }
                            else
                            {
                                Logger.Debug($"SR already active for Asset Type={asset.Type} with Id={asset.Id}");
                            }
                        }

                        // EAMS_STATUS is compared in upper case with the status name. For example,
                        // a stored "linked" matches Linked and causes no change. A missing or
                        // blank value is added as a new parameter; any other differing value is
                        // replaced.
                        var equipmentStatus = asset.GetParameterValue("EAMS_STATUS")?.ToString().ToUpperInvariant();
                        if (string.IsNullOrWhiteSpace(equipmentStatus))
                        {
                            asset.Parameters.Add(new AssetParameter()
                            {
                                Key = "EAMS_STATUS",
                                Value = itemGisStatus.ToString().ToUpperInvariant()
                            });

                            hasChanges = true;
                        }
                        else if (equipmentStatus != null && !string.IsNullOrEmpty(equipmentStatus) && equipmentStatus != itemGisStatus.ToString().ToUpperInvariant())
                        {
                            asset.AddOrUpdateParameter("EAMS_STATUS", itemGisStatus.ToString().ToUpperInvariant());
                            hasChanges = true;
                        }

                        // Parameter alignment happens only when a feature was returned. Assets
                        // without one keep their parameters, apart from EAMS_STATUS above.
                        if (gisMatch != null)
                        {
                            Logger.Debug($"Found a match for Asset Type={asset.Type} with Id={asset.Id}");

                            // Actions O1
                            if (itemGisStatus == GISLinkStatus.Linked)
                            {
                                //  - (i) if EAMS.GisGUID is filled → (r) update Omnia Parameter “GlobalId” if different from EAMS GlobalId
                                if (gisMatch.Attributes.GlobalId != null && !string.IsNullOrWhiteSpace(gisMatch.Attributes.GlobalId))
                                {
                                    // The comparison trims and ignores case, so " ab1 " and "AB1"
                                    // count as equal. On a real difference the feature's value is
                                    // stored as it is, untrimmed.
                                    if (asset.GetParameter("GlobalId")?.ToString().Trim().ToUpperInvariant() != gisMatch.Attributes.GlobalId?.Trim().ToUpperInvariant())
                                    {
                                        asset.AddOrUpdateParameter("GlobalId", gisMatch.Attributes.GlobalId);
                                        hasChanges = true;
                                    }
                                }

                                // - (ii) if EAMS.EAMSassetnum is filled → (r) update Omnia Parameter “AssetTag” if different from EAMS ASSET_TAG
                                if (gisMatch.Attributes.ASSET_TAG != null && !string.IsNullOrWhiteSpace(gisMatch.Attributes.ASSET_TAG))
                                {
                                    if (asset.GetParameter("AssetTag")?.ToString().Trim().ToUpperInvariant() != gisMatch.Attributes.ASSET_TAG?.Trim().ToUpperInvariant())
                                    {
                                        asset.AddOrUpdateParameter("AssetTag", gisMatch.Attributes.ASSET_TAG);
                                        hasChanges = true;
                                    }
                                }

                                // - (iii) if both EAMS.PosX and EAMS.PosY are filled → (r) update Omnia Geometry if different from EAMS positions
                                if (gisMatch.Geometry != null)
                                {
                                    // The coordinates are checked only through their string form
                                    // before being compared below.
                                    if (!string.IsNullOrWhiteSpace(gisMatch.Geometry.x.ToString()))
                                    {
                                        if (!string.IsNullOrWhiteSpace(gisMatch.Geometry.y.ToString()))
                                        {
                                            // Geometry is replaced only when the asset already has
                                            // a WKB geometry. An asset without one gets no
                                            // geometry from this branch.
                                            if (asset.Geometry != null && asset.Geometry.WKB != null && asset.Geometry.WKB.Length > 0)
                                            {
                                                // Exact equality on the coordinates: x against
                                                // Longitude and y against Latitude. Any difference,
                                                // however small, rewrites the geometry.
                                                if (gisMatch.Geometry.x != asset.Geometry.GetPoint().Longitude || gisMatch.Geometry.y != asset.Geometry.GetPoint().Latitude)
                                                {
                                                    // Built with x first, then y, and serialised to WKB
                                                    // for the new GeoInfo.
                                                    var p = new Point(gisMatch.Geometry.x, gisMatch.Geometry.y);

                                                    var geo = p.AsBinary();
                                                    // Assigns a static property, so the serializer
                                                    // setting is process-wide and is set again on every
                                                    // geometry change from any run.
                                                    IGeographyPointWgs84Extensions.Serializer = new Braroro.Elvovia.TC.Libs.SpatialReference.NetTopologySuite.GeographyPointSerializer();
                                                    asset.Geometry = new GeoInfo(geo);
                                                    hasChanges = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // - (vi) if EAMS.Mxassetnum is filled → (r) update Omnia Parameter “MXASSETNUM” if different from EAMS MXASSETNUM
                                if (gisMatch.Attributes.Mxassetnum != null && !string.IsNullOrWhiteSpace(gisMatch.Attributes.Mxassetnum))
                                {
                                    if (asset.GetParameter("MXASSETNUM")?.ToString().Trim().ToUpperInvariant() != gisMatch.Attributes.Mxassetnum?.Trim().ToUpperInvariant())
                                    {
                                        asset.AddOrUpdateParameter("MXASSETNUM", $"{gisMatch.Attributes.Mxassetnum}");
                                        hasChanges = true;
                                    }
                                }

                                // OMNIA_LINK requirement
                                CloseServiceRequest(asset);
                            }
                            else if (itemGisStatus == GISLinkStatus.Mismatch)
                            {
                                // - (i) if EAMS.GisGUID is filled → (r) update Omnia Parameter “GlobalId” if different from EAMS GlobalId
                                if (gisMatch.Attributes.GlobalId != null && !string.IsNullOrWhiteSpace(gisMatch.Attributes.GlobalId))
                                {
                                    if (asset.GetParameter("GlobalId")?.ToString().Trim().ToUpperInvariant() != gisMatch.Attributes.GlobalId?.Trim().ToUpperInvariant())
                                    {
                                        asset.AddOrUpdateParameter("GlobalId", gisMatch.Attributes.GlobalId);
                                        hasChanges = true;
                                    }
                                }

                                // - (vi) if EAMS.Mxassetnum is filled → (r) update Omnia Parameter “MXASSETNUM” if different from EAMS MXASSETNUM
                                if (gisMatch.Attributes.Mxassetnum != null && !string.IsNullOrWhiteSpace(gisMatch.Attributes.Mxassetnum))
                                {
                                    if (asset.GetParameter("MXASSETNUM")?.ToString().Trim().ToUpperInvariant() != gisMatch.Attributes.Mxassetnum?.Trim().ToUpperInvariant())
                                    {
                                        asset.AddOrUpdateParameter("MXASSETNUM", $"{gisMatch.Attributes.Mxassetnum}");
                                        hasChanges = true;
                                    }
                                }
                            }
                            else if (itemGisStatus == GISLinkStatus.NoMatch)
                            {
                                // - (v)(vi) , nullify EAMS_Status, EAMS.X, EAMS.Y, 
                                asset.AddOrUpdateParameter("MxStatus", string.Empty);
                                asset.AddOrUpdateParameter("Geometry_X", null);
                                asset.AddOrUpdateParameter("Geometry_Y", null);
                                hasChanges = true;
                            }
                        } // gis match not null

                        // Update changes
                        lock (locker)
                        {
                            // The check sits inside the lock, so updates from overlapping
                            // asset-type runs reach UpdateOmniaAsset one at a time.
                            if (hasChanges)
                            {
                                businessLogic.UpdateOmniaAsset(asset);
                            }
                        }

                    } // end new omnia asset check

                    // Actions O2
                    // O2.2 Unlinked GIS Assets
                    var EAMSGISAssetListOnly = gisAssets.Where(x => !matchedList.Contains(x.Attributes.GlobalId)).ToList();
                    // Inside this branch omniaAssets is non-empty, so the GIS-only rows below get
                    // alarm "true".
                    var alarmList = "false";
                    if (omniaAssets.Count > 0)
                    {
                        alarmList = "true";
                    }

                    foreach (var item in EAMSGISAssetListOnly)
                    {
                        // Each row is tagged "gis" and counted as GisOnly in the summary. Missing
                        // text attributes become empty strings.
                        EAMSGISAssetList.Add(new UniformAsset()
                        {
                            gisMatch = "gis",
                            alarm = alarmList,
                            description = item.Attributes.DESCRIPTION ?? "",
                            globalId = item.Attributes.GlobalId ?? "",
                            assetTag = item.Attributes.ASSET_TAG ?? "",
                            hierarchyId = item.Attributes.HIERARCHYID ?? "",
                            mxassetNum = item.Attributes.Mxassetnum ?? "",
                            rmcGuid = item.Attributes.RMC_GUID ?? "",
                            latitude = $"{item.Geometry?.y}",
                            longitude = $"{item.Geometry?.x}",
                            status = item.Attributes.MxStatus ?? "",
                            lastUpdate = (item.Attributes.LAST_UPDATE_DATE != null && item.Attributes.LAST_UPDATE_DATE != "") ? DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(item.Attributes.LAST_UPDATE_DATE)).UtcDateTime.ToLocalTime() : (DateTime?)null
                        });
                    }
                }

                // O2.1 Summary  EAMS GIS assets
               

                var EamsGisAlignmentStatusModel = new EamsGisAlignmentStatusModel();
                // StatusTime and CreatedAt read Clock.Now separately, so they can differ slightly.
                EamsGisAlignmentStatusModel.StatusTime = Clock.Now.ToLocalTime();
                EamsGisAlignmentStatusModel.DeviceType = assetType;
                // The status counts below only match rows whose gisMatch string equals the enum
                // name, or "rmc" for NoMatch. Renaming a GISLinkStatus member changes which rows
                // are counted.
                EamsGisAlignmentStatusModel.TotalEamsGisAsset = gisAssets.Count();
                EamsGisAlignmentStatusModel.TotalOmniaAssets = totalOmniaAssets;
                EamsGisAlignmentStatusModel.AssetToBeChecked = omniaAssets.Count();
                EamsGisAlignmentStatusModel.GisOnly = EAMSGISAssetList.Where(obj => obj.gisMatch == "gis").ToList().Count();
                EamsGisAlignmentStatusModel.Linked = EAMSGISAssetList.Where(obj => obj.gisMatch == "Linked").ToList().Count();
                EamsGisAlignmentStatusModel.Lost = EAMSGISAssetList.Where(obj => obj.gisMatch == "Lost").ToList().Count();
                EamsGisAlignmentStatusModel.Mismatch = EAMSGISAssetList.Where(obj => obj.gisMatch == "Mismatch").ToList().Count();
                EamsGisAlignmentStatusModel.MultiMatch = EAMSGISAssetList.Where(obj => obj.gisMatch == "MultiMatch").ToList().Count();
                EamsGisAlignmentStatusModel.RMCSSOnly = EAMSGISAssetList.Where(obj => obj.gisMatch == "rmc").ToList().Count();
                EamsGisAlignmentStatusModel.CreatedAt = Clock.Now.ToLocalTime();

                // One summary row is inserted per run of an asset type that had GIS features.
                EAMSAgent.Insert(EamsGisAlignmentStatusModel);
            }
            // Only reached when no exception is thrown, so failed runs log no duration.
            assetAlignStopWatch.Stop();
            Logger.Info($"Data alignment of {assetType} took {assetAlignStopWatch.Elapsed.TotalSeconds}s");
        }

        /// <summary>
        /// Queues a NEW request for the asset in serviceRequestCache, carrying the caller's issue
        /// list itself and the asset type's name. The only caller holds locker while calling it.
        /// </summary>
        private void CreateServiceRequest(List<string> issues, Asset asset)
        {
            var serviceRequest = new ServiceRequestEAMS();
            serviceRequest.DeviceId = asset.Id;
            serviceRequest.Type = asset.Type.ToString();
            serviceRequest.ServiceRequestIssues = issues;
            serviceRequest.ServiceRequestStatusTime = Clock.Now;
            serviceRequest.ServiceRequestStatus = ServiceRequestStatus.NEW.ToString();
            serviceRequestCache.SetServiceRequest(serviceRequest);

            Logger.Info($"EAMS Cached SR of type Asset Update with {issues.Count} issues. Asset Type={asset.Type} with Id={asset.Id}");
        }
        /// <summary>
        /// Queues a CLOSED request for the asset, with one issue whose text is the CLOSED status
        /// name. It builds the same fields as CreateServiceRequest and writes to the same cache.
        /// </summary>
        private void CloseServiceRequest(Asset asset)
        {
            var issues = new List<string>();
            issues.Add(ServiceRequestStatus.CLOSED.ToString());

            var serviceRequest = new ServiceRequestEAMS();
            serviceRequest.DeviceId = asset.Id;
            serviceRequest.Type = asset.Type.ToString();
            serviceRequest.ServiceRequestIssues = issues;
            serviceRequest.ServiceRequestStatusTime = Clock.Now;
            serviceRequest.ServiceRequestStatus = ServiceRequestStatus.CLOSED.ToString();
            serviceRequestCache.SetServiceRequest(serviceRequest);

            Logger.Info($"EAMS Cached close SR of type Asset Update Asset Type={asset.Type} with Id={asset.Id}");
        }
    }
}
