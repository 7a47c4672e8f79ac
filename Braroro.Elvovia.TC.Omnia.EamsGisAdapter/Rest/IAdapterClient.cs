/*
 * Contract of the adapter's REST client: a plain GET that returns a string, three request builders
 * whose boolean options all default to false, one call that sends a service request core and
 * returns a CreateServiceResponseType, one call that lists strings, and five calls that each
 * return a list of features for one device kind.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest
{
    /// <summary>
    /// REST client for the GIS feature endpoints and the XML service-request endpoint.
    /// </summary>
    public interface IAdapterClient
    {
        /// <summary>
        /// An omitted queryParams arrives as null, not as an empty dictionary, and contentType
        /// defaults to Json.
        /// </summary>
        string GetRequest(string endpoint, IDictionary<string, string> queryParams = null, RestContentType contentType = RestContentType.Json);
        IRestRequest BuildGenericRequest(string endpoint, IDictionary<string, string> queryParams = null, bool withSessionId = false, bool needRefresh = false);
        IRestRequest BuildGetRequest(string endpoint, IDictionary<string, string> queryParams = null, bool withSessionId = false, bool withRefreshedSessionId = false, bool withHeaderAccept = false, RestContentType contentType = RestContentType.Json);
        IRestRequest BuildPostRequest(string endpoint, string requestData, IDictionary<string, string> queryParams = null, bool withSessionId = false, bool withRefreshedSessionId = false, bool withHeaderAccept = false, RestContentType contentType = RestContentType.Json);
        CreateServiceResponseType CreateServiceRequest(ServiceRequestServiceRequestCore serviceRequestData);
        List<string> GetServiceRequestList();
        List<Feature> GetCameras();
        List<Feature> GetDynamicMessageSigns();
        List<Feature> GetEnvironmentSensors();
        List<Feature> GetTrafficDetectors();
        List<Feature> GetTrafficLightControllers();
    }
}
