/*
 * Reads asset features page by page from a GIS query service through an OAuth REST client, reads
 * registry assets from the status map, and works out a GISLinkStatus for each registry asset
 * against the fetched features. SearchForGISMatch is the entry point for matching: it finds a
 * candidate feature by a chain of keys (GlobalId, AssetTag, HierarchyId, MXASSETNUM, then RMC_GUID
 * against ExternalKey) and then runs checks that can turn a link into MultiMatch, Mismatch, Lost
 * or NoMatch. One issues list is passed through every helper and collects readable findings. Most
 * text keys are compared after trimming and upper-casing with the invariant culture.
 * GetAssetDetailsFromGIS loads and reformats a single feature, and UpdateOmniaAsset publishes an
 * asset to each configured broker topic. Apart from the injected services, the class keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Config;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels.ComparerModel;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using System.Net;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.DataLayer.EAMS;
using ObjectsComparer;
using static Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Constants.Constants;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic
{
    public class BusinessLogic : IBusinessLogic
    {
        private readonly IStatusMap statusMap;
        private readonly IJsonSerializer jsonSerializer;
        private readonly IMessageBroker messageBroker;
        private readonly IEamsGisAdapterConfiguration config;
        /// <summary>
        /// Equality comparer for whole features, taken from the factory in the constructor.
        /// CheckGisValidity uses it to tell whether a feature found by tag or hierarchy id is a
        /// different one from the candidate.
        /// </summary>
        private readonly ObjectsComparer.IComparer<Feature> _comparer;
        /// <summary>
        /// Comparer factory from the constructor. After the constructor builds _comparer from it,
        /// no other code here reads it.
        /// </summary>
        private EAMSComparersFactory _factory;
        private readonly IEAMSAgent EAMSAgent;
        /// <summary>
        /// OAuth handle for the GIS service, built from the OAuth2_GIS settings. Each request asks
        /// it for a new REST client.
        /// </summary>
        private readonly IOAuth oGIS;


        #region Constructor

        /// <summary>
        /// Null arguments throw ArgumentNullException. config is assigned first because the GIS
        /// OAuth handle is built from config.OAuth2_GIS.
        /// </summary>
        public BusinessLogic(IOAuthFactory oAuthFactory, IJsonSerializer jsonSerializer, IStatusMap statusMap, IMessageBroker messageBroker, IEamsGisAdapterConfiguration config, EAMSComparersFactory _factory, IEAMSAgent EAMSAgent)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            oGIS = oAuthFactory.GetOAuth(config.OAuth2_GIS);
            this._factory = _factory;
            _comparer = _factory.GetObjectsComparer<Feature>() ?? throw new ArgumentNullException(nameof(messageBroker));
            this.EAMSAgent = EAMSAgent ?? throw new ArgumentNullException(nameof(EAMSAgent));
        }

        #endregion Constructor


        #region Asset Tasks Methods

        /// <summary>
        /// Returns every feature of one configured endpoint, or null on any failure. In the null
        /// case the features from pages already fetched are dropped, so the caller gets all of them
        /// or none.
        /// </summary>
        public async Task<List<Feature>> GetAssetsFromGIS(string assettypeEndpoint)
        {
            // The key must be a configured endpoint name. An unknown key is logged and yields
            // null, not an empty list.
            if (!config.EAMSGISEndPoints.ContainsKey(assettypeEndpoint))
            {
                Logger.Warn("Error: the requested asset type " + assettypeEndpoint + " does not exists. Check spelling in appsettings.json");
                return null;
            }

            List<Feature> features = new List<Feature>();
            bool fetchPage = true;
            // The offset advances by ResultRecordCount per page. For example, with a count of
            // 1000, the requests use offsets 0, 1000, 2000 and so on, until the service stops
            // reporting ExceededTransferLimit.
            int resultOffset = 0;
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (fetchPage)
            {
                Logger.Info($"Requesting from {assettypeEndpoint} assets {resultOffset} - {resultOffset + config.ResultRecordCount} ...");
                // A new client is obtained for each page, and the method, endpoint and all
                // parameters are set again on it.
                var oGISrest = await oGIS.GetOAuthRestAsync(withAccess: false);
                oGISrest.Method = HttpMethod.Get;
                oGISrest.EndPoint = config.EAMSGISEndPoints[assettypeEndpoint].URL;
                oGISrest.AddParameter("where", config.EAMSGISEndPoints[assettypeEndpoint].Filter);
                oGISrest.AddParameter("outFields", "*");
                oGISrest.AddParameter("returnGeometry", "true");
                oGISrest.AddParameter("f", "json");
                // resultOffset and resultRecordCount together select the page. "where" comes from
                // the endpoint's configured Filter, so only features passing that filter are
                // counted and paged.
                oGISrest.AddParameter("resultOffset", resultOffset.ToString());
                oGISrest.AddParameter("resultRecordCount", config.ResultRecordCount.ToString());
                // .Result waits synchronously for the response, within the configured Timeout. A
                // non-success status ends the whole fetch with null.
                var restResult = oGISrest.SendRequest(config.Timeout, config.BypassHttps).Result;
                if (!restResult.IsSuccessStatusCode)
                {
                    Logger.Warn($"Error getting assets from GIS. Error is: {restResult.ReasonPhrase}");
                    return null;
                }

                var restResultString = restResult.Content.ReadAsStringAsync().Result;
                GisCollection gisCollection;
                try
                {
                    // The field-name prefixes are stripped before deserializing, so that prefixed
                    // and plain attribute names both map onto the same GisCollection model.
                    gisCollection = jsonSerializer.Deserialize<GisCollection>(CleanJsonPrefixes(restResultString));
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Error deserializing message from GIS.", ex);
                    return null;
                }
                // An error answer, such as {"error":{...}} or null, holds no features list.
                if (gisCollection?.Features == null)
                {
                    Logger.Warn("Error getting assets from GIS. The answer holds no features.");
                    return null;
                }
                // Each page's features are appended in the order received. Duplicates across pages
                // are not removed here.
                features.AddRange(gisCollection.Features);
                if (fetchPage)
                {
                    resultOffset += config.ResultRecordCount;
                }
                // Every iteration pauses five seconds, including the last one. A fetch of n pages
                // therefore takes at least 5·n seconds.
                Thread.Sleep(5000);
                // The loop continues only while the service reports that more records exist than
                // it returned. A missing flag deserializes to false and ends paging.
                fetchPage = gisCollection.ExceededTransferLimit;
            }

            // stops counting of time
            timer.Stop();

            Logger.Info($"Retrived {features.Count()} assets from GIS in {timer.Elapsed.TotalMilliseconds} ms");
            return features;
        }

        /// <summary>
        /// Removes the literal prefixes "DO_ROADS.Structures." and "DO_ROADS.CCTV_Camera." wherever
        /// they occur in the text. For example, "DO_ROADS.CCTV_Camera.GlobalID" becomes "GlobalID".
        /// Other prefixes are left as they are.
        /// </summary>
        public string CleanJsonPrefixes(string json)
        {
            string pattern = @"DO_ROADS\.(Structures|CCTV_Camera)\.";
            return Regex.Replace(json, pattern, "");
        }

        /// <summary>
        /// Collects the registry assets for every related asset type listed under the endpoint key.
        /// It returns only those whose EAMS parameter parses to true. omniaAssetsCount gets the
        /// total before that EAMS filter, summed over all related types.
        /// </summary>
        public List<Asset> GetAssetsFromOmnia(string assetType, out int omniaAssetsCount)
        {
            List<Asset> relatedAssets = new List<Asset>();

            List<Asset> omniaAssets = new List<Asset>();
            omniaAssetsCount = 0;

            // A key missing from EAMSGISEndPoints is not checked here. Callers must pass a
            // configured endpoint name.
            foreach (var item in config.EAMSGISEndPoints[assetType].OmniaRelatedAssets)
            {
                if (assetType == "trafficCameras" && item == "DetectionUnit")
                {
                    // For cameras, only DetectionUnits whose upper-cased SystemUid equals the
                    // Tattile or ARH subsystem constant are kept. A null SystemUid compares as not
                    // equal, so such a unit is never a camera.
                    omniaAssets = statusMap.Asset.GetAll(item, "Type").Where(x => x.SystemUid?.ToUpperInvariant() == SubSystems.Tattile ||
                     x.SystemUid?.ToUpperInvariant() == SubSystems.ARH).ToList();
                    // The count is taken before the EAMS filter, so it includes units not flagged
                    // for EAMS.
                    omniaAssetsCount += omniaAssets.Count();
                    // A parameter value that is no boolean, such as "yes", counts as false.
                    omniaAssets = omniaAssets.Where(r => r.GetParameter("EAMS") != null)?.Where(r => bool.TryParse(r.GetParameter("EAMS"), out var eams) && eams)?.ToList();
                    Logger.Info($"Retrived data {omniaAssets.Count()} with asset type trafficCameras and with omniaAssetType DetectionUnit ");
                }
                else if (assetType == "trafficDetectors" && item == "DetectionUnit")
                {
                    // Detectors are the complement of the camera split. A DetectionUnit with a
                    // null SystemUid passes both inequality tests, so it lands here.
                    omniaAssets = statusMap.Asset.GetAll(item, "Type").Where(x => x.SystemUid?.ToUpperInvariant() != SubSystems.Tattile &&
                    x.SystemUid?.ToUpperInvariant() != SubSystems.ARH).ToList();
                    omniaAssetsCount += omniaAssets.Count();
                    omniaAssets = omniaAssets.Where(r => r.GetParameter("EAMS") != null)?.Where(r => bool.TryParse(r.GetParameter("EAMS"), out var eams) && eams)?.ToList();
                    Logger.Info($"Retrived data {omniaAssets.Count()} with asset type trafficDetectors and with omniaAssetType DetectionUnit");
                }
                else
                {
                    // Other types are not split by subsystem. The first query feeds only the
                    // count, and the second query, filtered by EAMS, gives the assets returned.
                    omniaAssets = statusMap.Asset.GetAll(item, "Type").ToList();
                    omniaAssetsCount += omniaAssets.Count();
                    omniaAssets = statusMap.Asset.GetAll(item, "Type").Where(r => r.GetParameter("EAMS") != null)?.Where(r => bool.TryParse(r.GetParameter("EAMS"), out var eams) && eams)?.ToList();
                }
                // The assets of each related type are appended, so a registry asset matching two
                // related types would appear twice.
                if (omniaAssets != null)
                {
                    relatedAssets.AddRange(omniaAssets);
                }
            };
            Logger.Info($"Retrived results count with asset type {assetType} : {relatedAssets.Count()} ");
            return relatedAssets;
        }

        /// <summary>
        /// Reads the asset-to-incident-id rows through the EAMS agent. On any exception it logs a
        /// warning and returns an empty list, so a failed read and an empty table look the same to
        /// callers.
        /// </summary>
        public List<EamsGisAssetIncidentIdModel> GetAssetSRIncidentId()
        {
            List<EamsGisAssetIncidentIdModel> assetsSRIncidentId = new List<EamsGisAssetIncidentIdModel>();

            try
            {
                assetsSRIncidentId = EAMSAgent.SelectAssetIncidentID().ToList();
            }
            catch (Exception ex)
            {
                Logger.Warn("Error while reading assets incidentID from DB.", ex);
            }
            return assetsSRIncidentId;
        }

        /// <summary>
        /// Fetches at most one feature by GlobalID and normalizes its coordinates and date fields
        /// for display. It returns null on an HTTP or parse failure, or when no returned feature's
        /// GlobalId equals id exactly.
        /// </summary>
        public async Task<Feature> GetAssetDetailsFromGIS(string assettypeEndpoint, string id)
        {
            Logger.Info($"Requesting asset details from {assettypeEndpoint} for {id} ...");
            var oGISrest = await oGIS.GetOAuthRestAsync(withAccess: false);
            oGISrest.Method = HttpMethod.Get;
            oGISrest.EndPoint = config.EAMSGISEndPoints[assettypeEndpoint].URL;
            string globalId;
            // The "where" clause must name the field as the service knows it. For the camera and
            // sign endpoint keys that is the prefixed GlobalID field; for every other key it is
            // plain GlobalID.
            switch (assettypeEndpoint)
            {
                case "trafficCameras":
                    globalId = "DO_ROADS.CCTV_Camera.GlobalID";
                    break;
                case "electronicSigns":
                    globalId = "DO_ROADS.ElectronicSign.GlobalID";
                    break;
                default:
                    globalId = "GlobalID";
                    break;
            }
            // Single quotes in id are doubled for the SQL-style literal. For example, id a'b gives
            // GlobalID='a''b'. A null id gives GlobalID=''.
            oGISrest.AddParameter("where", $"{globalId}='{id?.Replace("'", "''")}'");
            oGISrest.AddParameter("outFields", "*");
            oGISrest.AddParameter("returnGeometry", "true");
            oGISrest.AddParameter("f", "json");
            // Ordering by the id field with an offset of 0 and a count of 1 asks for a single row.
            oGISrest.AddParameter("orderByFields", globalId);
            oGISrest.AddParameter("resultOffset", "0");
            oGISrest.AddParameter("resultRecordCount", "1");
            var restResult = oGISrest.SendRequest(config.Timeout, config.BypassHttps).Result;
            if (!restResult.IsSuccessStatusCode)
            {
                Logger.Warn($"Error getting assets from GIS. Error is: {restResult.ReasonPhrase}");
                return null;
            }

            var restResultString = restResult.Content.ReadAsStringAsync().Result;
            GisCollection gisCollection;
            try
            {
                gisCollection = jsonSerializer.Deserialize<GisCollection>(CleanJsonPrefixes(restResultString));
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error deserializing message from GIS.", ex);
                return null;
            }

            // After the prefixes are stripped, the feature's GlobalId is compared with id exactly,
            // without trimming or case folding. A result whose id differs only in case is
            // therefore treated as not found.
            var item = gisCollection?.Features?.Where(x => x.Attributes.GlobalId == id)?.FirstOrDefault();
            if (item != null && item.Attributes != null)
            {
                // Coordinates are cut, not rounded, to 13 decimals. For example, 55.12345678901239
                // becomes 55.1234567890123. The string uses the current culture's decimal
                // separator. A feature without geometry has no coordinates.
                if (item.Geometry != null)
                {
                    item.Attributes.Geometry_X = Math.Round(item.Geometry.x, 13, MidpointRounding.ToZero).ToString();
                    item.Attributes.Geometry_Y = Math.Round(item.Geometry.y, 13, MidpointRounding.ToZero).ToString();
                }

                // Each date attribute holds epoch milliseconds as text and is replaced by a
                // local-time string. A value that is empty or does not parse becomes "".
                item.Attributes.INSTALLATIONDATE = GetFormatedDateFromUnixEpochTime(item.Attributes.INSTALLATIONDATE);
                item.Attributes.WARRANTY_END = GetFormatedDateFromUnixEpochTime(item.Attributes.WARRANTY_END);
                item.Attributes.LAST_UPDATE_DATE = GetFormatedDateFromUnixEpochTime(item.Attributes.LAST_UPDATE_DATE);
                item.Attributes.SURVEY_DATE = GetFormatedDateFromUnixEpochTime(item.Attributes.SURVEY_DATE);
                item.Attributes.ASSET_CONDITION_DT = GetFormatedDateFromUnixEpochTime(item.Attributes.ASSET_CONDITION_DT);
                item.Attributes.CREATED_DATE = GetFormatedDateFromUnixEpochTime(item.Attributes.CREATED_DATE);
            }
            return item;
        }

        /// <summary>
        /// Returns the final status, the issues found along the way, and the matched feature, which
        /// can be null. The steps run in a fixed order; each later check runs only while the status
        /// is still Linked, so the first check that fails sets the result.
        /// </summary>
        public (GISLinkStatus, List<string>, Feature) SearchForGISMatch(List<Feature> gisAssets, Asset omniaAsset)
        {
            List<string> issues = new List<string>();
            // The key-chain search fills issues as it goes. For example, a GlobalId with no hit
            // records "No assets found…" and still links by AssetTag if the tag matches.
            var res = SearchForGlobalId(gisAssets, omniaAsset, issues);
            GISLinkStatus matchStatus = res.Item1;
            Feature matchingDevice = res.Item2;
            // When no feature was found, a registry asset that carries a non-blank GlobalId is
            // marked Lost, because it claims a feature that is no longer present. Without a
            // GlobalId, the status stays NoMatch.
            if (matchStatus == GISLinkStatus.NoMatch || matchStatus == GISLinkStatus.Unknown)
            {
                matchStatus = CheckNoAssetInGISAndFoundedGlobalId(matchingDevice, omniaAsset, issues, matchStatus);
            }
            if (matchStatus == GISLinkStatus.Linked)
            {
                // Any registry identifier that hits more than one feature turns the link into
                // MultiMatch before the tag and hierarchy check runs.
                matchStatus = CheckMultiMatchCase(gisAssets, omniaAsset, issues);
                if (matchStatus == GISLinkStatus.Linked)
                {
                    // Lost here means that neither AssetTag nor HierarchyId agrees with the
                    // candidate. The code then searches by tag and then by hierarchy id, and
                    // replaces the candidate with whatever those searches return, which can be
                    // null.
                    matchStatus = CheckForAssetTagAndHierarchyIdMismatch(matchingDevice, omniaAsset, issues);
                    if (matchStatus == GISLinkStatus.Lost)
                    {
                        var assetTagMtchingResult = SearchAssetTag(gisAssets, omniaAsset);
                        matchingDevice = assetTagMtchingResult.Item2;
                        if (assetTagMtchingResult.Item1 == GISLinkStatus.Linked)
                        {
                            matchStatus = CheckForAssetTagAndHierarchyIdMismatch(matchingDevice, omniaAsset, issues);
                        }
                        else
                        {
                            // Reached only when the tag search did not link. If the hierarchy
                            // search also fails, the status stays Lost and the returned feature is
                            // null.
                            var hierarchyIdMatchResult = SearchHierarchyId(gisAssets, omniaAsset);
                            matchingDevice = hierarchyIdMatchResult.Item2;
                            if (hierarchyIdMatchResult.Item1 == GISLinkStatus.Linked)
                            {
                                matchStatus = CheckForAssetTagAndHierarchyIdMismatch(matchingDevice, omniaAsset, issues);
                            }
                        }
                    }

                    if (matchStatus == GISLinkStatus.Linked)
                    {
                        // Runs only on a Linked candidate, so matchingDevice is non-null here. A
                        // duplicate key among the features, or a tag or hierarchy id pointing at
                        // another feature, turns the link into MultiMatch.
                        matchStatus = CheckGisValidity(gisAssets, matchingDevice, omniaAsset);
                        if (matchStatus == GISLinkStatus.Linked)
                        {
                            // A candidate with neither GlobalId nor Mxassetnum becomes NoMatch.
                            // The field comparison still runs with that status; it then records
                            // only the "no …" issues and not the "Linked Asset with different …"
                            // ones.
                            matchStatus = CheckGlobalIdAndMxAssetNumValidty(matchingDevice);
                            CheckAssetFieldsMathicng(matchingDevice, omniaAsset, issues, matchStatus);
                        }
                    }
                }
            }
            // A NoMatch result becomes Lost only if the remaining candidate still carries a
            // GlobalId or Mxassetnum.
            if (matchStatus == GISLinkStatus.NoMatch)
            {
                matchStatus = CheckLostCaseBasedOnGlobalIdAndMaximo(matchingDevice);
            }
            return (matchStatus, issues, matchingDevice);
        }

        #endregion Asset Tasks Methods

        #region Private Helper Functions

        /// <summary>
        /// Converts epoch milliseconds to "yyyy-MM-dd HH:mm:ss" in server local time. For example,
        /// "86400000" is 1970-01-02 00:00:00 UTC before the local offset is applied. Null or ""
        /// gives "".
        /// </summary>
        private string GetFormatedDateFromUnixEpochTime(string unixDate)
        {
            string result = "";
            if (unixDate != null && unixDate != "")
            {
                // Non-numeric text, Int64 overflow and values outside the DateTimeOffset range all
                // throw inside this block. The empty catch turns them into "".
                try
                {
                    DateTime? datetimeDate = DateTimeOffset.FromUnixTimeMilliseconds(Int64.Parse(unixDate)).UtcDateTime.ToLocalTime();
                    if (datetimeDate.HasValue)
                    {
                        result = datetimeDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Returns Lost when the candidate is non-null and has a non-blank GlobalId or Mxassetnum.
        /// It returns NoMatch otherwise, including for a null candidate.
        /// </summary>
        private GISLinkStatus CheckLostCaseBasedOnGlobalIdAndMaximo(Feature matchingDevice)
        {
            if ((matchingDevice != null && matchingDevice.Attributes?.GlobalId?.ToString().ToUpperInvariant() != null && !string.IsNullOrWhiteSpace(matchingDevice.Attributes?.GlobalId?.ToString().ToUpperInvariant())) ||
                (matchingDevice != null && matchingDevice.Attributes?.Mxassetnum?.ToString().ToUpperInvariant() != null && !string.IsNullOrWhiteSpace(matchingDevice.Attributes?.Mxassetnum?.ToString().ToUpperInvariant())))
            {
                return GISLinkStatus.Lost;
            }
            return GISLinkStatus.NoMatch;
        }

        /// <summary>
        /// Returns NoMatch only when both GlobalId and Mxassetnum are null or blank; one of them is
        /// enough for Linked. The candidate itself must be non-null.
        /// </summary>
        private GISLinkStatus CheckGlobalIdAndMxAssetNumValidty(Feature matchingDevice)
        {
            if (matchingDevice.Attributes?.GlobalId?.ToString().ToUpperInvariant() == null || string.IsNullOrWhiteSpace((matchingDevice.Attributes?.GlobalId?.ToString().ToUpperInvariant())))
            {
                if (matchingDevice.Attributes?.Mxassetnum?.ToString().ToUpperInvariant() == null || string.IsNullOrWhiteSpace((matchingDevice.Attributes?.Mxassetnum?.ToString().ToUpperInvariant())))

                {
                    return GISLinkStatus.NoMatch;
                }
            }
            return GISLinkStatus.Linked;
        }

        /// <summary>
        /// Checks that the candidate is unambiguous within the whole feature list. It needs a
        /// non-null matchingDevice, because its Attributes are read without a null check on the
        /// device.
        /// </summary>
        private GISLinkStatus CheckGisValidity(List<Feature> gisAssets, Feature matchingDevice, Asset omniaAsset)
        {
            // Feature values are trimmed and upper-cased, but the candidate's own value is only
            // upper-cased. The candidate counts itself, so a count above one means another feature
            // shares the key. Blank keys on the other features never count.
            if (gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.GlobalId?.Trim().ToUpperInvariant()) && a.Attributes?.GlobalId?.Trim().ToUpperInvariant() == matchingDevice.Attributes?.GlobalId?.ToString().ToUpperInvariant()).Count() > 1)
            {
                return GISLinkStatus.MultiMatch;
            }
            if (gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.Mxassetnum?.Trim().ToUpperInvariant()) && a.Attributes?.Mxassetnum?.Trim().ToUpperInvariant() == matchingDevice.Attributes?.Mxassetnum?.ToString().ToUpperInvariant()).Count() > 1)
            {
                return GISLinkStatus.MultiMatch;
            }
            if (gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant()) && a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant() == matchingDevice.Attributes?.ASSET_TAG?.ToString().ToUpperInvariant()).Count() > 1)
            {
                return GISLinkStatus.MultiMatch;
            }
            if (gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant()) && a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant() == matchingDevice.Attributes?.HIERARCHYID?.ToString().ToUpperInvariant()).Count() > 1)
            {
                return GISLinkStatus.MultiMatch;
            }

            // These collect the features whose tag or hierarchy id equals the registry asset's
            // value. A registry value that is null or blank matches no feature, because feature
            // values must be non-blank.
            var assetsWithAssetTag = gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant()) && a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("AssetTag")?.ToString().Trim().ToUpperInvariant());
            var assetsWithHierarchyId = gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant()) && a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("HierarchyId")?.ToString().Trim().ToUpperInvariant());
            if (assetsWithAssetTag != null)
            {
                if (assetsWithAssetTag.Count() > 1)
                {
                    return GISLinkStatus.MultiMatch;
                }
                else
                {
                    // If exactly one feature carries the registry tag and the comparer reports it
                    // as different from the candidate, the tag points elsewhere and the result is
                    // MultiMatch. The differences list is not used.
                    if (matchingDevice != null && assetsWithAssetTag.FirstOrDefault() != null && !_comparer.Compare(matchingDevice, assetsWithAssetTag.FirstOrDefault(), out var differences))
                    {
                        return GISLinkStatus.MultiMatch;
                    }
                }
            }
            if (assetsWithHierarchyId != null)
            {
                if (assetsWithHierarchyId.Count() > 1)
                {
                    return GISLinkStatus.MultiMatch;
                }
                else
                {
                    if (matchingDevice != null && assetsWithHierarchyId.FirstOrDefault() != null && !_comparer.Compare(matchingDevice, assetsWithHierarchyId.FirstOrDefault(), out var differences))
                    {
                        return GISLinkStatus.MultiMatch;
                    }
                }
            }
            return GISLinkStatus.Linked;
        }

        /// <summary>
        /// Counts the features matching each registry identifier (GlobalId, AssetTag, HierarchyId)
        /// independently of the candidate found earlier. More than one hit on any of them gives
        /// MultiMatch; the issues list is not written.
        /// </summary>
        private GISLinkStatus CheckMultiMatchCase(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            var assetsWithGlobalId = gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.GlobalId?.Trim().ToUpperInvariant()) && a.Attributes?.GlobalId?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("GlobalId")?.ToString().Trim().ToUpperInvariant());
            var assetsWithAssetTag = gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant()) && a.Attributes?.ASSET_TAG?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("AssetTag")?.ToString().Trim().ToUpperInvariant());
            var assetsWithHierarchyId = gisAssets.Where(a => !string.IsNullOrWhiteSpace(a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant()) && a.Attributes?.HIERARCHYID?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("HierarchyId")?.ToString().Trim().ToUpperInvariant());
            // A registry parameter that is null is skipped. A blank one reaches the count but
            // matches nothing, because feature values must be non-blank.
            if (omniaAsset.GetParameter("GlobalId") != null && assetsWithGlobalId != null)
            {
                if (assetsWithGlobalId.Count() > 1)
                {
                    return GISLinkStatus.MultiMatch;
                }
            }
            if (omniaAsset.GetParameter("AssetTag") != null && assetsWithAssetTag != null)
            {
                if (assetsWithAssetTag.Count() > 1)
                {
                    return GISLinkStatus.MultiMatch;
                }
            }

            if (omniaAsset.GetParameter("HierarchyId") != null && assetsWithHierarchyId != null)
            {
                if (assetsWithHierarchyId.Count() > 1)
                {
                    return GISLinkStatus.MultiMatch;
                }
            }
            return GISLinkStatus.Linked;
        }

        /// <summary>
        /// Publishes the asset as an UpdateOrCreate request to each configured topic. Each message
        /// carries a collection holding only this asset, and UidGenerator.New is read once for each
        /// message. With no topics configured, nothing is sent.
        /// </summary>
        public void UpdateOmniaAsset(Asset asset)
        {
            Logger.Info("Request:Processed Update request.  Asset:" + asset.Code + "***" + asset.Id.ToString());

            foreach (var topic in config.MessageBrokerTopicsForAssetManager) 
            { 
                messageBroker.Send(topic, new Request
                {
                    Uid = Braroro.Elvovia.TC.Libs.Abstractions.UidGenerator.New,
                    Type = RequestType.UpdateOrCreate,
                    Content = new AssetCollection(new List<Asset> { asset })
                });
            }
        }

        /// <summary>
        /// The candidate feature is not read. Only the registry GlobalId decides the result.
        /// </summary>
        private GISLinkStatus CheckNoAssetInGISAndFoundedGlobalId(Feature matchingDevice, Asset omniaAsset, List<string> issues, GISLinkStatus matchStatus)
        {
            // Lost when the registry GlobalId is non-blank after trimming. Otherwise the status
            // passed in (NoMatch or Unknown) is returned unchanged.
            if (omniaAsset.GetParameter("GlobalId") != null)
            {
                if ((!string.IsNullOrWhiteSpace(omniaAsset.GetParameter("GlobalId")?.ToString().Trim().ToUpperInvariant())))
                {
                    return GISLinkStatus.Lost;
                }
            }
            return matchStatus;
        }

        /// <summary>
        /// Start of the key chain. Each step falls through to the next key when its registry
        /// parameter is null or blank or finds no feature, stops with Linked on exactly one hit,
        /// and stops with MultiMatch and a null feature on several hits.
        /// </summary>
        private (GISLinkStatus, Feature) SearchForGlobalId(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("GlobalId") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("GlobalId").ToString()))
            {
                return SearchForAssetTag(gisAssets, omniaAsset, issues);
            }

            // Every feature must have non-null Attributes, since Attributes is read without a null
            // check. Both sides are trimmed and upper-cased, so " abc" and "ABC" match.
            var foundAssets = gisAssets.Where(a => a.Attributes.GlobalId?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("GlobalId").ToString().Trim().ToUpperInvariant());
            switch (foundAssets?.Count() ?? 0)
            {
                case 0:
                    // Only the GlobalId step records a "no assets found" issue before falling
                    // through. The tag, hierarchy and MXASSETNUM steps fall through silently.
                    issues.Add($"No assets found in GIS having GlobalId={omniaAsset.GetParameter("GlobalId")}");
                    return SearchForAssetTag(gisAssets, omniaAsset, issues);
                case 1:
                    return (GISLinkStatus.Linked, foundAssets.First());
                default:
                    issues.Add($"Multiple assets ({foundAssets.Count()}) found having GlobalId={omniaAsset.GetParameter("GlobalId")}");
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Second step of the chain. Its MultiMatch issue lists the GlobalIds of all features
        /// sharing the tag.
        /// </summary>
        private (GISLinkStatus, Feature) SearchForAssetTag(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("AssetTag") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("AssetTag").ToString()))
            {
                return SearchForHierarchyId(gisAssets, omniaAsset, issues);
            }

            var foundAssets = gisAssets.Where(a => a.Attributes.ASSET_TAG?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("AssetTag").ToString().Trim().ToUpperInvariant());
            switch (foundAssets?.Count() ?? 0)
            {
                case 0:
                    return SearchForHierarchyId(gisAssets, omniaAsset, issues);
                case 1:
                    return (GISLinkStatus.Linked, foundAssets.First());
                default:
                    issues.Add($"Multiple assets ({foundAssets.Count()}) found having AssetTag={omniaAsset.GetParameter("AssetTag")} - GIS GlobalIds={{{string.Join(",", foundAssets.Select(x => x.Attributes.GlobalId))}}}");
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Third step of the chain, keyed on the registry HierarchyId against the feature
        /// HIERARCHYID.
        /// </summary>
        private (GISLinkStatus, Feature) SearchForHierarchyId(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("HierarchyId") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId").ToString()))
            {
                return SearchForMxAssetNum(gisAssets, omniaAsset, issues);
            }

            var foundAssets = gisAssets.Where(a => a.Attributes.HIERARCHYID?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("HierarchyId").ToString().Trim().ToUpperInvariant());
            switch (foundAssets?.Count() ?? 0)
            {
                case 0:
                    return SearchForMxAssetNum(gisAssets, omniaAsset, issues);
                case 1:
                    return (GISLinkStatus.Linked, foundAssets.First());
                default:
                    issues.Add($"Multiple assets ({foundAssets.Count()}) found having HIERARCHYID={omniaAsset.GetParameter("HierarchyId")} - GIS GlobalIds={{{string.Join(",", foundAssets.Select(x => x.Attributes.GlobalId))}}}");
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Fourth step, keyed on the registry MXASSETNUM parameter against the feature Mxassetnum.
        /// </summary>
        private (GISLinkStatus, Feature) SearchForMxAssetNum(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("MXASSETNUM") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("MXASSETNUM").ToString()))
            {
                return SearchForRMCGuid(gisAssets, omniaAsset, issues);
            }

            var foundAssets = gisAssets.Where(a => a.Attributes.Mxassetnum?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("MXASSETNUM").ToString().Trim().ToUpperInvariant());
            switch (foundAssets?.Count() ?? 0)
            {
                case 0:
                    return SearchForRMCGuid(gisAssets, omniaAsset, issues);
                case 1:
                    return (GISLinkStatus.Linked, foundAssets.First());
                default:
                    issues.Add($"Multiple assets ({foundAssets.Count()}) found having MXASSETNUM={omniaAsset.GetParameter("MXASSETNUM")} - GIS GlobalIds ={{{string.Join(",", foundAssets.Select(x => x.Attributes.GlobalId))}}}");
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Last step of the chain, and the only one with no skip condition. It compares the feature
        /// RMC_GUID with the asset's ExternalKey, and zero hits end the chain with NoMatch.
        /// </summary>
        private (GISLinkStatus, Feature) SearchForRMCGuid(List<Feature> gisAssets, Asset omniaAsset, List<string> issues)
        {
            // A feature with a null RMC_GUID yields null on the left side, so it can never equal
            // the non-null ExternalKey text.
            var foundAssets = gisAssets.Where(a => a.Attributes.RMC_GUID?.Trim().ToUpperInvariant() == omniaAsset.ExternalKey.ToString().Trim().ToUpperInvariant());
            switch (foundAssets?.Count() ?? 0)
            {
                case 0:
                    issues.Add($"No assets found in GIS having RMC_GUID={omniaAsset.ExternalKey}");
                    return (GISLinkStatus.NoMatch, null);
                case 1:
                    return (GISLinkStatus.Linked, foundAssets.First());
                default:
                    issues.Add($"Multiple assets ({foundAssets.Count()}) found having RMC_GUID={omniaAsset.ExternalKey} - GIS GlobalIds ={{{string.Join(",", foundAssets.Select(x => x.Attributes.GlobalId))}}}");
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Decides whether the candidate's AssetTag and HierarchyId agree with the registry asset.
        /// A side that is missing on either end does not count against the link, but both keys
        /// disagreeing gives Lost.
        /// </summary>
        private GISLinkStatus CheckForAssetTagAndHierarchyIdMismatch(Feature matchingGisAsset, Asset omniaAsset, List<string> issues)
        {
            // Both tag and hierarchy id match, so the link is Linked.
            if (CheckMatchingAssetTag(omniaAsset, matchingGisAsset, issues) && CheckMatchingHirarichyId(omniaAsset, matchingGisAsset, issues))
            {
                return GISLinkStatus.Linked;
            }
            // The tag matches and the hierarchy id is blank on at least one side, so the link is
            // still Linked. The next two checks apply the same rule with the keys swapped.
            if (CheckMatchingAssetTag(omniaAsset, matchingGisAsset, issues) && CheckGISAssetNoHierarchyId(matchingGisAsset, omniaAsset, issues))
            {
                return GISLinkStatus.Linked;
            }
            if (CheckMatchingHirarichyId(omniaAsset, matchingGisAsset, issues) && CheckGISAssetNoAssetTag(matchingGisAsset, omniaAsset, issues))
            {
                return GISLinkStatus.Linked;
            }
            if (CheckMatchingHirarichyId(omniaAsset, matchingGisAsset, issues) && CheckOMNIAAssetNoAssetTag(omniaAsset, issues))
            {
                return GISLinkStatus.Linked;
            }
            // Reached only when both hierarchy ids are present. For example, tag "A1" matches "
            // a1", but HIERARCHYID "H1" differs from "H2", which gives Mismatch.
            if (CheckMatchingAssetTag(omniaAsset, matchingGisAsset, issues) && !CheckMatchingHirarichyId(omniaAsset, matchingGisAsset, issues))
            {
                issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having wrong HEIRARCHYID");
                return GISLinkStatus.Mismatch;
            }
            if (CheckMatchingHirarichyId(omniaAsset, matchingGisAsset, issues) && !CheckMatchingAssetTag(omniaAsset, matchingGisAsset, issues))
            {
                issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having wrong Asset Tag");
                return GISLinkStatus.Mismatch;
            }
            // Neither key matches; this includes the case where both keys are missing everywhere.
            // For example, an asset linked by GlobalId alone with no tag and no hierarchy id on
            // either side ends here as Lost.
            issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having wrong HEIRARCHYID And wrong AssetTag");
            return GISLinkStatus.Lost;
        }

        /// <summary>
        /// Adds one issue for each blank Mxassetnum, ASSET_TAG or RMC_GUID on the feature. The
        /// RMC_GUID issue suggests the asset's ExternalKey as the value to set.
        /// </summary>
        private void CheckForMissingParametersInGIS(Feature matchingGisAsset, Asset omniaAsset, List<string> issues)
        {
            if (string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.Mxassetnum))
            {
                issues.Add($"GIS Mxassetnum attribute is not defined for Asset having GLOBAL_ID={matchingGisAsset.Attributes?.GlobalId}");
            }
            if (string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.ASSET_TAG))
            {
                issues.Add($"GIS AssetTag attribute is not defined for Asset having GLOBAL_ID={matchingGisAsset.Attributes?.GlobalId}");
            }
            if (string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.RMC_GUID))
            {
                issues.Add($"GIS RMC_GUID attribute is not defined for Asset having GLOBAL_ID={matchingGisAsset.Attributes?.GlobalId}, update with this value={omniaAsset.ExternalKey}");
            }
            if (string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.HIERARCHYID))
            {
                // A blank HIERARCHYID is reported only when the registry has a value that could be
                // suggested for it.
                if (!string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId")?.ToString()))
                {
                    issues.Add($"GIS HIERARCHYID attribute is not defined for Asset having GLOBAL_ID={matchingGisAsset.Attributes?.GlobalId}, update with this value={omniaAsset.GetParameter("HierarchyId")}");
                }
            }
        }

        /// <summary>
        /// True only when both tags are non-blank and equal after trimming and upper-casing. For
        /// example, " ab-1" equals "AB-1". The issues parameter is not written.
        /// </summary>
        private bool CheckMatchingAssetTag(Asset omniaAsset, Feature matchingGisAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.ASSET_TAG != null)
            {
                if (!string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.ASSET_TAG) && omniaAsset.GetParameter("AssetTag") != null && !string.IsNullOrWhiteSpace(omniaAsset.GetParameter("AssetTag").ToString()))
                {
                    if (matchingGisAsset.Attributes?.ASSET_TAG.Trim().ToUpperInvariant() == omniaAsset.GetParameter("AssetTag").ToString().Trim().ToUpperInvariant())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as the tag check, applied to HIERARCHYID against the registry HierarchyId.
        /// </summary>
        private bool CheckMatchingHirarichyId(Asset omniaAsset, Feature matchingGisAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.HIERARCHYID != null)
            {
                if (!string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.HIERARCHYID) && omniaAsset.GetParameter("HierarchyId") != null && !string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId").ToString()))
                {
                    if (matchingGisAsset.Attributes?.HIERARCHYID.Trim().ToUpperInvariant() == omniaAsset.GetParameter("HierarchyId").ToString().Trim().ToUpperInvariant())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the feature's ASSET_TAG or the registry AssetTag is null or blank, that is,
        /// when tags cannot be compared at all.
        /// </summary>
        private bool CheckGISAssetNoAssetTag(Feature matchingGisAsset, Asset omniaAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.ASSET_TAG?.ToUpperInvariant() == null || string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.ASSET_TAG?.ToUpperInvariant()) ||
                omniaAsset.GetParameter("AssetTag")?.ToString().Trim().ToUpperInvariant() == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("AssetTag")?.ToString().Trim().ToUpperInvariant()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the feature's HIERARCHYID or the registry HierarchyId is null or blank.
        /// </summary>
        private bool CheckGISAssetNoHierarchyId(Feature matchingGisAsset, Asset omniaAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.HIERARCHYID?.ToUpperInvariant() == null || string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.HIERARCHYID?.ToUpperInvariant()) ||
                omniaAsset.GetParameter("HierarchyId")?.ToString().Trim().ToUpperInvariant() == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId")?.ToString().Trim().ToUpperInvariant()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the registry HierarchyId is null or blank.
        /// </summary>
        private bool CheckOmniaAssetWithNoHirarichyId(Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("HierarchyId")?.ToString().ToUpperInvariant() == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId")?.ToString().ToUpperInvariant()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the registry AssetTag is null or blank. Whitespace-only text counts as blank.
        /// </summary>
        private bool CheckOMNIAAssetNoAssetTag(Asset omniaAsset, List<string> issues)
        {
            if (omniaAsset.GetParameter("AssetTag")?.ToString().ToUpperInvariant() == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("AssetTag")?.ToString().ToUpperInvariant()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares GlobalId, MXASSETNUM and RMC_GUID between the linked feature and the registry
        /// asset. A difference is recorded only when status is Linked, while a blank feature field
        /// is recorded by the helpers whatever the status.
        /// </summary>
        private void CheckAssetFieldsMathicng(Feature matchingGisAsset, Asset omniaAsset, List<string> issues, GISLinkStatus status)
        {
            if (!CheckMatchingGlobalId(omniaAsset, matchingGisAsset, issues))
            {
                if (status == GISLinkStatus.Linked)
                {
                    issues.Add("Linked Asset with different Global Id");
                }
            }

            if (!CheckMatchingMaxAssetNum(omniaAsset, matchingGisAsset, issues))
            {
                if (status == GISLinkStatus.Linked)
                {
                    issues.Add("Linked Asset with different Max Asset Num");
                }
            }

            if (!CheckMatchingRMCGuid(omniaAsset, matchingGisAsset, issues))
            {
                if (status == GISLinkStatus.Linked)
                {
                    issues.Add("Linked Asset with different RMC_GUID");
                }
            }
        }

        /// <summary>
        /// A non-blank feature GlobalId is compared with the registry value after trimming and
        /// upper-casing. A null registry GlobalId is unequal. A blank feature GlobalId adds an
        /// issue and returns false.
        /// </summary>
        private bool CheckMatchingGlobalId(Asset omniaAsset, Feature matchingGisAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.GlobalId?.Trim().ToUpperInvariant() != null && !string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.GlobalId?.Trim().ToUpperInvariant()))
            {
                if (matchingGisAsset.Attributes?.GlobalId.Trim().ToUpperInvariant() == omniaAsset.GetParameter("GlobalId")?.ToString().Trim().ToUpperInvariant())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // This branch needs a non-null Attributes object, since Attributes is read without
                // a null check.
                issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having no GlobalId ");
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the GlobalId check, for Mxassetnum against the registry MXASSETNUM
        /// parameter.
        /// </summary>
        private bool CheckMatchingMaxAssetNum(Asset omniaAsset, Feature matchingGisAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.Mxassetnum?.ToUpperInvariant() != null && !string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.Mxassetnum?.ToUpperInvariant()))
            {
                if (matchingGisAsset.Attributes?.Mxassetnum?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("MXASSETNUM")?.ToString().Trim().ToUpperInvariant())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having no MXASSETNUM ");
                return false;
            }
        }

        /// <summary>
        /// Same pattern, for RMC_GUID against ExternalKey.
        /// </summary>
        private bool CheckMatchingRMCGuid(Asset omniaAsset, Feature matchingGisAsset, List<string> issues)
        {
            if (matchingGisAsset.Attributes?.RMC_GUID?.Trim().ToUpperInvariant() != null && !string.IsNullOrWhiteSpace(matchingGisAsset.Attributes?.RMC_GUID?.Trim().ToUpperInvariant()))
            {
                // Here only case is folded, with no trimming. "abc" matches "ABC", but " ABC" does
                // not match "ABC".
                if (matchingGisAsset.Attributes?.RMC_GUID?.ToUpperInvariant() == omniaAsset.ExternalKey?.ToString().ToUpperInvariant())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                issues.Add($"Asset having GLOBAL_ID={matchingGisAsset.Attributes.GlobalId} recognized as having no RMC_GUID ");
                return false;
            }
        }

        /// <summary>
        /// Single-key lookup by GlobalId that returns only a status. It does not fall through to
        /// other keys and records no issues.
        /// </summary>
        private GISLinkStatus SearchGlobalId(List<Feature> gisAssets, Asset omniaAsset, Feature matchingGisAsset)
        {
            if (omniaAsset.GetParameter("GlobalId") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("GlobalId").ToString()))
            {
                return GISLinkStatus.NoMatch;
            }

            var matchingAssets = gisAssets.Where(a => a.Attributes.GlobalId?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("GlobalId").ToString().Trim().ToUpperInvariant());
            switch (matchingAssets?.Count() ?? 0)
            {
                case 0:
                    return GISLinkStatus.NoMatch;
                case 1:
                    return GISLinkStatus.Linked;
                default:
                    return GISLinkStatus.MultiMatch;
            }
        }

        /// <summary>
        /// Single-key lookup by AssetTag. SearchForGISMatch uses it to look for a new candidate
        /// after the tag and hierarchy check gave Lost. No other key is tried.
        /// </summary>
        private (GISLinkStatus, Feature) SearchAssetTag(List<Feature> gisAssets, Asset omniaAsset)
        {
            if (omniaAsset.GetParameter("AssetTag") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("AssetTag").ToString()))
            {
                return (GISLinkStatus.NoMatch, null);
            }

            var matchingAssets = gisAssets.Where(a => a.Attributes.ASSET_TAG?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("AssetTag").ToString().Trim().ToUpperInvariant());
            switch (matchingAssets?.Count() ?? 0)
            {
                case 0:
                    return (GISLinkStatus.NoMatch, null);
                case 1:
                    return (GISLinkStatus.Linked, matchingAssets.FirstOrDefault());
                default:
                    return (GISLinkStatus.MultiMatch, null);
            }
        }

        /// <summary>
        /// Single-key lookup by HierarchyId, used after the tag lookup fails. The feature is
        /// returned only on exactly one hit.
        /// </summary>
        private (GISLinkStatus, Feature) SearchHierarchyId(List<Feature> gisAssets, Asset omniaAsset)
        {
            if (omniaAsset.GetParameter("HierarchyId") == null || string.IsNullOrWhiteSpace(omniaAsset.GetParameter("HierarchyId").ToString()))
            {
                return (GISLinkStatus.NoMatch, null);
            }

            var matchingAssets = gisAssets.Where(a => a.Attributes.HIERARCHYID?.Trim().ToUpperInvariant() == omniaAsset.GetParameter("HierarchyId").ToString().Trim().ToUpperInvariant());
            switch (matchingAssets?.Count() ?? 0)
            {
                case 0:
                    return (GISLinkStatus.NoMatch, null);
                case 1:
                    return (GISLinkStatus.Linked, matchingAssets.FirstOrDefault());
                default:
                    return (GISLinkStatus.MultiMatch, null);
            }
        }
        #endregion
    }
}
