// Stand-in for the maker's ESB service-request contract (XML): create and read requests and
// responses, the EAI header and the service request core. Misspelled names are the contract's.
using System;
using System.Xml.Serialization;

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest
{
    public enum ClientChannel { DEVELOPMENT, ELVOVIA }

    public enum Flag { N, Y }

    public class AuthenticationData
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    public class EAI_HEADER
    {
        public ClientChannel clientChannel { get; set; }
        public string sucessfulReversalFlag { get; set; }
        public Flag retryFlag { get; set; }
        [XmlIgnore]
        public bool retryFlagSpecified { get; set; }
        public string requestTime { get; set; }
        public AuthenticationData athenticationData { get; set; }
    }

    public class ServiceRequestServiceRequestCore
    {
        public string IncidentId { get; set; }
        public string ExternalDefectType { get; set; }
        public string SiteId { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string ExternalDepartment { get; set; }
        public string ExternalSRType { get; set; }
        public string ExternalDefectCategory { get; set; }
        public string ExternalSource { get; set; }
        public string ExternalSRGroup { get; set; }
        public string ReportedBy { get; set; }
        public string ImpactedUserName { get; set; }
        public string ExternalExternalId { get; set; }
        public string ExternalFrameZone { get; set; }
        public string ShortDescripton { get; set; }
        public string LongDescription { get; set; }
        public string AssetNumber { get; set; }
        public string Hierarchy_id { get; set; }
        public int PriorityOfIssueReported { get; set; }
        [XmlIgnore]
        public bool PriorityOfIssueReportedSpecified { get; set; }
        public DateTime ReportDate { get; set; }
        public DateTime IncidentDate { get; set; }
        [XmlIgnore]
        public bool IncidentDateSpecified { get; set; }
        public double ExternalLattitudeX { get; set; }
        [XmlIgnore]
        public bool ExternalLattitudeXSpecified { get; set; }
        public double ExternalLongittudeY { get; set; }
        [XmlIgnore]
        public bool ExternalLongittudeYSpecified { get; set; }
    }

    public class ServiceRequest
    {
        public ServiceRequestServiceRequestCore ServiceRequestCore { get; set; }
    }

    /// <summary>A request: header and body.</summary>
    public abstract class ServiceRequestMessage
    {
        public EAI_HEADER eAI_Header { get; set; }
        public ServiceRequest eAI_Body { get; set; }
    }

    public class CreateServiceRequestType : ServiceRequestMessage { }

    public class ReadServiceRequestType : ServiceRequestMessage { }

    public class ReturnStatus
    {
        public string returnCode { get; set; }
        public string returnCodeDescription { get; set; }
    }

    public class EAI_STATUS
    {
        public ReturnStatus returnStatus { get; set; }
    }

    /// <summary>A response: return status and body.</summary>
    public abstract class ServiceResponseMessage
    {
        public EAI_STATUS eAI_STATUS { get; set; }
        public ServiceRequest eAI_BODY { get; set; }
    }

    public class CreateServiceResponseType : ServiceResponseMessage { }

    public class ReadServiceResponseType : ServiceResponseMessage { }
}
