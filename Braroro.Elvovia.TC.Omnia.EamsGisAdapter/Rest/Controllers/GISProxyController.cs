/*
 * Builds a combined asset listing for the UI by pairing OMNIA assets of one asset type with GIS
 * features, then filtering, sorting and paging it. Listing fetches the GIS features, the OMNIA
 * assets and the incident links through IBusinessLogic, and turns each OMNIA asset into a
 * UniformAsset. It then adds every GIS feature that no OMNIA asset linked to, and applies a
 * Dynamic LINQ filter, ordering and paging to the merged list. GetColumns derives a column-to-type
 * map from UniformAsset's public fields, which both Columns and Listing return. Detail hands a
 * single lookup to the business logic.
 */
using Newtonsoft.Json;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest.Controllers
{
    /// <summary>
    /// ASSET DETAILS / DATA MAPPING CONTROLLER between OMNIA assets on TC and assets retrieved from GIS
    /// </summary>
    public class GISProxyController : Controller
    {
        /// <summary>
        /// EAMS-GIS bridge warehouse
        /// </summary>
        private readonly IBusinessLogic businessLogic;

        /// <summary>
        /// Filled through the out parameter of GetAssetsFromOmnia on each Listing call.
        /// </summary>
        private int omniaAssetsCount;

        /// <summary>
        /// constructor with BusinessLogic param
        /// </summary>
        /// <param name="businessLogic"></param>
        public GISProxyController(IBusinessLogic businessLogic)
        {
            // A missing dependency fails at construction, so no action has to check businessLogic
            // for null.
            this.businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
        }

        /// <summary>
        /// Columns descriptor
        /// </summary>        
        /// <returns></returns>
        [Route("columns")]
        public async Task<IActionResult> Columns(string assetType)
        {
            // The column map is built by reflection over UniformAsset and does not vary with
            // assetType.
            return Ok(new Dictionary<string, object>
            {
                { "columns", GetColumns() }
            });
        }


        /// <summary>
        /// Read asset listing
        /// + apply filters for Phase1 
        /// empty filters removed from query string
        /// request from util page
        /// </summary>
        /// <param name="pageSize">number of records per page</param>
        /// <param name="pageNumber">current page number</param>
        /// <param name="orderBy">the ordering string in the format of [columnName-ascdesc] e.g. OperatingState-DESC</param>
        /// <param name="where">dynamic filter expression applied to the listing</param>
        /// <returns></returns>
        [Route("list")]
        public async Task<IActionResult> Listing(string assetType, int pageSize = 20, int pageNumber = 1, string orderBy = "", string where = "")
        {
            // Any exception below, including one thrown on purpose, is logged and turned into a
            // 422 response carrying its message, source and stack trace.
            try
            {
                Logger.Debug($"requested by UI assetType={assetType}");

                //fetch assets from OMNIA
                //fetch assets from GIS
                //match assets OMNIA / GIS
                // pack assets into UniformAsset list

                ///GIS
                //fetch assets from GIS
                var gis = await businessLogic.GetAssetsFromGIS(assetType); // List<Feature>

                // A null GIS result stops the request before OMNIA is queried; the catch block
                // reports it as 422.
                if (gis == null)
                {
                    throw new Exception("Unable to retrieve data from GIS endpoint, check network connection");
                }

                /// OMNIA
                // get all assets same type
                var omnia = businessLogic.GetAssetsFromOmnia(assetType, out omniaAssetsCount).ToList(); // IEnumerable<Asset> -> List<Asset>

                /// OMNIA links
                // get all incidents for assets
                var links = businessLogic.GetAssetSRIncidentId(); // IEnumerable<EamsGisAssetIncidentIdModel>


                // pack assets into UniformAsset list
                var result = new List<UniformAsset>();

                // Holds the GIS GlobalIds already claimed by a Linked OMNIA asset, so the second
                // loop adds only the GIS features left over.
                List<string> matchedList = new List<string>();
                foreach (var asset in omnia)
                {
                    // find in GIS
                    var (status, issues, gisAsset) = businessLogic.SearchForGISMatch(gis, asset);

                    double? lat;
                    double? lon;                   

                    // The OMNIA point is used only when its geometry has WKB bytes and the status
                    // is one of these four. Otherwise the matched GIS feature's point is used, and
                    // if neither is available the coordinates stay null.
                    if (((asset.Geometry != null) && (asset.Geometry.WKB?.Any() == true)) &&
                        ((status == GISLinkStatus.Linked) || (status == GISLinkStatus.Lost) || (status == GISLinkStatus.NoMatch) || status == GISLinkStatus.MultiMatch))
                    {
                        // EAMS X Y coordinates
                        var point = asset.Geometry.GetPoint();
                        // Rounds to 13 decimals, e.g. 45.12345678901234 becomes 45.1234567890123.
                        lat = Math.Round(point.Latitude, 13);
                        lon = Math.Round(point.Longitude, 13);
                    }
                    else if ((gisAsset != null) && (gisAsset.Geometry != null))
                    {
                        // use GIS X Y coordinates
                        lat = Math.Round(gisAsset.Geometry.y, 13);
                        lon = Math.Round(gisAsset.Geometry.x, 13);
                    }
                    else
                    {
                        lat = null;
                        lon = null;
                    }

                    // For a Linked status the code expects gisAsset to be the matched feature and
                    // reads its GlobalId.
                    if (status == GISLinkStatus.Linked)
                        matchedList.Add(gisAsset.Attributes.GlobalId);

                    // Matches the link by comparing GUID strings in lower case; when several links
                    // share a GUID, the first one wins.
                    var link = links.FirstOrDefault(f => f.AssetGuid.ToLower() == asset.Uid.ToLower());

                    // NoMatch is shown as "rmc" and every other status by its enum name. alarm and
                    // incidentId are set only when the link has an IncidentId above zero. A null
                    // lat or lon becomes an empty string through Nullable ToString.
                    result.Add(new UniformAsset
                    {
                        gisMatch = $"{(status == GISLinkStatus.NoMatch ? "rmc" : status.ToString())}",
                        alarm = ((link != null) && (link?.IncidentId > 0)) ? "true" : "false",
                        description = asset.Description ?? "",
                        globalId = $"{asset.GetParameter("GlobalId")}",
                        assetTag = $"{asset.GetParameter("AssetTag")}",
                        hierarchyId = $"{asset.GetParameter("HierarchyId")}",
                        mxassetNum = $"{asset.GetParameter("MXASSETNUM")}",
                        rmcGuid = $"{asset.ExternalKey}",
                        latitude = lat.ToString(),
                        longitude = lon.ToString(),
                        lastUpdate = asset.LastUpdate.ToLocalTime(),
                        status = gisAsset?.Attributes?.MxStatus,
                        incidentId = ((link != null) && (link?.IncidentId > 0)) ? link?.IncidentId.ToString() : ""
                    });
                }


                // GIS-only features are tagged "gis". LAST_UPDATE_DATE is read as Unix
                // milliseconds, e.g. "0" gives 1970-01-01 UTC converted to local time. A
                // non-numeric value makes long.Parse throw, and the whole request fails as 422.
                foreach (var asset in gis.Where(x => !matchedList.Contains(x.Attributes.GlobalId)))
                {

                    result.Add(new UniformAsset
                    {
                        gisMatch = "gis",
                        alarm = "false",
                        description = asset.Attributes.DESCRIPTION ?? "",
                        globalId = asset.Attributes.GlobalId ?? "",
                        assetTag = asset.Attributes.ASSET_TAG ?? "",
                        hierarchyId = asset.Attributes.HIERARCHYID ?? "",
                        mxassetNum = asset.Attributes.Mxassetnum ?? "",
                        rmcGuid = asset.Attributes.RMC_GUID ?? "",
                        latitude = $"{asset.Geometry?.y}",
                        longitude = $"{asset.Geometry?.x}",
                        lastUpdate = (asset.Attributes.LAST_UPDATE_DATE != null && asset.Attributes.LAST_UPDATE_DATE != "") ?
                            DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(asset.Attributes.LAST_UPDATE_DATE)).UtcDateTime.ToLocalTime() : (DateTime?)null,
                        status = asset.Attributes.MxStatus ?? "",
                        incidentId = null
                    });
                }


                // sorting
                var queryableAssets = result.AsQueryable();


                // where is a Dynamic LINQ predicate over UniformAsset fields, such as gisMatch ==
                // "gis".
                if (where != "")
                {
                    Logger.Debug($"applying where clause: {where} ...");
                    // This is a plain substring test, so the null-status rows are dropped whenever
                    // the text "status" appears anywhere in the expression, even inside a literal.
                    if (where.Contains("status"))
                    {
                        queryableAssets = queryableAssets.Where(x => x.status != null);
                    }

                    queryableAssets = queryableAssets.Where(where);
                }

                // The filter above is deferred over the same UniformAsset objects. Because these
                // values are cleared before Count enumerates the query, filters on globalId,
                // mxassetNum or status see the emptied values for MultiMatch and Lost rows.
                foreach (var item in result)
                {
                    //clear asset attribute values for assets which:
                    //Matched - MultiMatch (returned more than 1 match from GIS).
                    //Matched - Lost (not returned by GIS).
                    if (item.gisMatch == "MultiMatch" || item.gisMatch == "Lost")
                    {
                        item.globalId = string.Empty;
                        item.mxassetNum = string.Empty;
                        item.status = string.Empty;
                    }
                }

                // pagination                
                var recordCount = 0;

                // recordCount is the filtered total before paging, so the UI can work out the
                // number of pages.
                if (queryableAssets != null)
                {
                    recordCount = queryableAssets.Count();
                }

                // The string is passed unchanged to Dynamic LINQ OrderBy. Sorting after counting
                // leaves recordCount the same.
                if (orderBy != "")
                {
                    queryableAssets = queryableAssets.OrderBy(orderBy);
                }

                // If current page is 1 out of 5, number of skipped = 0        
                queryableAssets = queryableAssets.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                //calculate column details for UI
                Dictionary<string, string> columns = GetColumns();

                // Prepare the result object
                var obj = new Dictionary<string, object>
                {
                    { "recordCount", recordCount },
                    { "columns", columns },
                    { "data", queryableAssets }
                };

                // Serializing enumerates the deferred query, so filtering, ordering and paging
                // actually run here. The response body is the JSON text as a string.
                return Ok(JsonConvert.SerializeObject(obj));
            }
            catch (Exception e)
            {
                Logger.Warn(e);
                // Unlike Detail, the error body is a flat dictionary of three strings rather than
                // the exception object.
                return UnprocessableEntity(new Dictionary<string, string>() { { "Error message", e.Message }, { "Error source", e.Source }, { "Error stacktrace", e.StackTrace } });
            }
        }

        /// <summary>
        /// Only public fields are examined, so properties of UniformAsset never appear as columns.
        /// </summary>
        private Dictionary<string, string> GetColumns()
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();

            foreach (FieldInfo fieldInfo in typeof(UniformAsset).GetFields())
            {
                // Types are matched on their full name, so a DateTime? field, whose full name
                // contains "DateTime", maps to "date". Any type not matching date, double or bool
                // maps to "string".
                columns.Add(fieldInfo.Name,
                    fieldInfo.FieldType.FullName?.Contains("DateTime") == true ? "date" :
                    (fieldInfo.FieldType.FullName?.Contains("Double") == true ? "number" :
                    (fieldInfo.FieldType.FullName?.Contains("Bool") == true ? "boolean" : "string")));
            }

            return columns;
        }

        /// <summary>
        /// Get Asset Details from GIS
        /// </summary>
        /// <param name="assetType"></param>
        /// <param name="id">string in format GlobalId:ASSET_TAG:RMC_GUID</param>
        /// <returns></returns>
        [Route("detail")]
        public async Task<IActionResult> Detail(string assetType, string id)
        {
            try
            {
                Logger.Info($"{assetType}");
                // The id is passed through unparsed; splitting it into its parts is left to the
                // business logic.
                var result = await businessLogic.GetAssetDetailsFromGIS(assetType, id);
                // A missing asset yields 204, and a found one returns only its Attributes object.
                return (result == null) ? NoContent() : Ok(result.Attributes);
            }
            catch (Exception e)
            {
                Logger.Warn(e, nameof(Detail));
                // The exception object itself is serialized as the 422 body.
                return UnprocessableEntity(e);
            }
        }
    }
}
