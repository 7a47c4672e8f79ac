// Stand-in for the maker's data models library: assets, alarms, service requests, broker requests,
// geography and the EAMS-GIS alignment models.
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference
{
    public interface IGeographyPoint
    {
        double Latitude { get; }
        double Longitude { get; }
    }

    public interface IGeographyPointSerializer
    {
        IGeographyPoint Deserialize(byte[] wkb);
    }

    public static class IGeographyPointWgs84Extensions
    {
        /// <summary>Reads the points of GeoInfo WKB.</summary>
        public static IGeographyPointSerializer Serializer { get; set; } = new Braroro.Elvovia.TC.Libs.SpatialReference.NetTopologySuite.GeographyPointSerializer();
    }
}

namespace Braroro.Elvovia.TC.Libs.SpatialReference.NetTopologySuite
{
    using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;

    /// <summary>WKB point reader on NetTopologySuite: x is the longitude, y the latitude.</summary>
    public class GeographyPointSerializer : IGeographyPointSerializer
    {
        private class GeographyPoint : IGeographyPoint
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        public IGeographyPoint Deserialize(byte[] wkb)
        {
            var point = (global::NetTopologySuite.Geometries.Point)new global::NetTopologySuite.IO.WKBReader().Read(wkb);
            return new GeographyPoint { Latitude = point.Y, Longitude = point.X };
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Geography
{
    public class GeoInfo
    {
        public GeoInfo() { }
        public GeoInfo(byte[] wkb) => WKB = wkb;
        public byte[] WKB { get; set; }
        public IGeographyPoint GetPoint() => IGeographyPointWgs84Extensions.Serializer.Deserialize(WKB);
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        Unknown = 0,
        DetectionUnit = 1,
        Camera = 2,
        VariableMessageSign = 3,
        TrafficLightController = 4,
        EnvironmentSensor = 5
    }

    public class AssetParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class Asset
    {
        public int Id { get; set; }
        public AssetType Type { get; set; }
        public string Uid { get; set; }
        public string SystemUid { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string DeviceType { get; set; }
        public string ExternalKey { get; set; }
        public DateTime LastUpdate { get; set; }
        public GeoInfo Geometry { get; set; }
        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();

        public string GetParameter(string key) => Parameters.FirstOrDefault(p => p.Key == key)?.Value;

        public object GetParameterValue(string key) => GetParameter(key);

        public void AddOrUpdateParameter(string key, string value)
        {
            var parameter = Parameters.FirstOrDefault(p => p.Key == key);
            if (parameter == null)
                Parameters.Add(new AssetParameter { Key = key, Value = value });
            else
                parameter.Value = value;
        }
    }

    public class AlarmParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class Alarm
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public List<AlarmParameter> Parameters { get; set; } = new List<AlarmParameter>();
    }

    /// <summary>The alarms of one asset, as the alarm agent returns them.</summary>
    public class AssetAlarms
    {
        public IEnumerable<Alarm> Alarms { get; set; }
    }

    public class ServiceRequestEAMS
    {
        public int DeviceId { get; set; }
        public string Type { get; set; }
        public List<string> ServiceRequestIssues { get; set; }
        public DateTime ServiceRequestStatusTime { get; set; }
        public string ServiceRequestStatus { get; set; }
    }

    public enum ServiceRequestStatus
    {
        NEW,
        CLOSED
    }

    public enum ServiceRequestCategory
    {
        CAT1
    }

    public enum RequestType
    {
        UpdateOrCreate
    }

    public class Request
    {
        public string Uid { get; set; }
        public RequestType Type { get; set; }
        public object Content { get; set; }
    }

    public class AssetCollection
    {
        public AssetCollection() { }
        public AssetCollection(List<Asset> assets) => Assets = assets;
        public List<Asset> Assets { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS
{
    public class EamsGisAssetIncidentIdModel
    {
        public string AssetGuid { get; set; }
        public int IncidentId { get; set; }
    }

    public class EamsGisAlignmentStatusModel
    {
        public DateTime StatusTime { get; set; }
        public DateTime CreatedAt { get; set; }
        public string DeviceType { get; set; }
        public int TotalEamsGisAsset { get; set; }
        public int TotalOmniaAssets { get; set; }
        public int AssetToBeChecked { get; set; }
        public int GisOnly { get; set; }
        public int Linked { get; set; }
        public int Lost { get; set; }
        public int Mismatch { get; set; }
        public int MultiMatch { get; set; }
        public int RMCSSOnly { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels
{
    public class ServiceRequestModel
    {
        public Guid ServiceRequestGroupID { get; set; }
        public int? ObjectID { get; set; }
        public int? ObjectTypeID { get; set; }
        public int? ObjectAlarmInstanceID { get; set; }
        public string IncidentId { get; set; }
        public string Status { get; set; }
        public string AssetNumber { get; set; }
        public string ExternalDefectCategory { get; set; }
        public DateTime? StatusDate { get; set; }
        public DateTime? ReportDate { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping
{
    /// <summary>Copies the ESB's service request core into the stored service request model.</summary>
    public class ServiceRequestMapper : IMapperConfig
    {
        public Type SourceType => typeof(ServiceRequestServiceRequestCore);
        public Type TargetType => typeof(ServiceRequestModel);

        public object Map(object source)
        {
            var core = (ServiceRequestServiceRequestCore)source;
            return new ServiceRequestModel
            {
                IncidentId = core.IncidentId,
                Status = core.Status,
                AssetNumber = core.AssetNumber,
                ExternalDefectCategory = core.ExternalDefectCategory,
                ReportDate = core.ReportDate,
                StatusDate = core.ReportDate
            };
        }
    }
}
