using Braroro.Elvovia.TC.Libs.DataLayer;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.Json;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using System.Linq.Expressions;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic
{
    /// <summary>
    /// Fetches assets from GIS and Omnia and links them. SearchForGISMatch returns the link status
    /// together with the issues found and the chosen feature.
    /// </summary>
    public interface IBusinessLogic
    {
        Task<List<Feature>> GetAssetsFromGIS(string assetType);

        Task<Feature> GetAssetDetailsFromGIS(string assetType, string id);

        /// <summary>
        /// The asset count comes back through the out parameter, beside the returned list.
        /// </summary>
        List<Asset> GetAssetsFromOmnia(string assetType, out int omniaAssetsCount);

        List<EamsGisAssetIncidentIdModel> GetAssetSRIncidentId();

        (GISLinkStatus linkStatus, List<string> issues, Feature gisAsset) SearchForGISMatch(List<DataModels.Feature> gisAssets, Asset omniaAsset);
        void UpdateOmniaAsset(Asset asset);
    }
}
