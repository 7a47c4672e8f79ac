// Stand-in for the maker's data layer (the RMC database on SQL Server, and the Redis status map):
// one SQLite file through Microsoft.Data.Sqlite and Dapper. stubs/data/rmc.sql creates the tables
// and a few sample rows when the file has none.
using Braroro.Elvovia.TC.Libs.DataLayer.MSSQL;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Braroro.Elvovia.TC.Libs.DataLayer.MSSQL
{
    /// <summary>Opens connections to the RMC database file, creating its schema on first use.</summary>
    public class RmcDatabase
    {
        private readonly string connectionString;
        private bool initialized;

        static RmcDatabase()
        {
            SqlMapper.AddTypeHandler(new GuidHandler());
        }

        public RmcDatabase(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            connectionString = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
        }

        public SqliteConnection Open()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            if (!initialized)
            {
                using var transaction = connection.BeginTransaction();
                if (connection.ExecuteScalar<long>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = 'Asset'", transaction: transaction) == 0)
                {
                    using var stream = typeof(RmcDatabase).Assembly.GetManifestResourceStream("rmc.sql");
                    connection.Execute(new StreamReader(stream).ReadToEnd(), transaction: transaction);
                }
                transaction.Commit();
                initialized = true;
            }
            return connection;
        }

        /// <summary>
        /// Guids are written as text and parsed back from text, because SQLite, unlike SQL Server,
        /// has no uniqueidentifier type.
        /// </summary>
        private class GuidHandler : SqlMapper.TypeHandler<Guid>
        {
            public override Guid Parse(object value) => Guid.Parse((string)value);
            public override void SetValue(System.Data.IDbDataParameter parameter, Guid value) => parameter.Value = value.ToString();
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.ServiceRequest
{
    public interface IServiceRequestAgent
    {
        IEnumerable<ServiceRequestModel> SelectWhere(string where);
        bool Insert(ServiceRequestModel model, Dictionary<string, string> defaultParametersForUI);
        bool Update(ServiceRequestModel model);
    }

    public class ServiceRequestAgent : IServiceRequestAgent
    {
        private const string Columns = "ServiceRequestGroupID, ObjectID, ObjectTypeID, ObjectAlarmInstanceID, IncidentID AS IncidentId, " +
            "StatusID AS Status, AssetNumber, ExternalDefectCategory, StatusDate, ReportDate";
        private readonly RmcDatabase database;

        public ServiceRequestAgent(RmcDatabase database) => this.database = database;

        public IEnumerable<ServiceRequestModel> SelectWhere(string where)
        {
            using var connection = database.Open();
            // rowid is SQLite's implicit row number, which SQL Server lacks; descending order puts
            // later inserts first.
            return connection.Query<ServiceRequestModel>($"SELECT {Columns} FROM ServiceRequest WHERE {where} ORDER BY rowid DESC").ToList();
        }

        public bool Insert(ServiceRequestModel model, Dictionary<string, string> defaultParametersForUI)
        {
            using var connection = database.Open();
            return connection.Execute(
                "INSERT INTO ServiceRequest (ServiceRequestGroupID, ObjectID, ObjectTypeID, ObjectAlarmInstanceID, IncidentID, StatusID, " +
                "AssetNumber, ExternalDefectCategory, StatusDate, ReportDate, ParametersForUI) VALUES (@ServiceRequestGroupID, @ObjectID, " +
                "@ObjectTypeID, @ObjectAlarmInstanceID, @IncidentId, @Status, @AssetNumber, @ExternalDefectCategory, @StatusDate, @ReportDate, @ParametersForUI)",
                new
                {
                    model.ServiceRequestGroupID, model.ObjectID, model.ObjectTypeID, model.ObjectAlarmInstanceID, model.IncidentId, model.Status,
                    model.AssetNumber, model.ExternalDefectCategory, model.StatusDate, model.ReportDate,
                    ParametersForUI = JsonSerializer.Serialize(defaultParametersForUI ?? new Dictionary<string, string>())
                }) == 1;
        }

        public bool Update(ServiceRequestModel model)
        {
            using var connection = database.Open();
            return connection.Execute(
                "UPDATE ServiceRequest SET ObjectID = @ObjectID, ObjectTypeID = @ObjectTypeID, ObjectAlarmInstanceID = @ObjectAlarmInstanceID, " +
                "IncidentID = @IncidentId, StatusID = @Status, AssetNumber = @AssetNumber, ExternalDefectCategory = @ExternalDefectCategory, " +
                "StatusDate = @StatusDate, ReportDate = @ReportDate WHERE ServiceRequestGroupID = @ServiceRequestGroupID COLLATE NOCASE", model) > 0;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.Alarms
{
    public interface IAlarmAgent
    {
        IEnumerable<AssetAlarms> AlarmGetCreateServiceRequest(AssetType assetType, int alarmInstanceId);
    }

    /// <summary>Reads the alarm instance of an asset type, with its GenerateServiceRequest and AlarmCount parameters.</summary>
    public class AlarmAgent : IAlarmAgent
    {
        private readonly RmcDatabase database;

        public AlarmAgent(RmcDatabase database) => this.database = database;

        public IEnumerable<AssetAlarms> AlarmGetCreateServiceRequest(AssetType assetType, int alarmInstanceId)
        {
            using var connection = database.Open();
            var rows = connection.Query(
                "SELECT AlarmInstanceID, Code, Description, StartTime, EndTime, GenerateServiceRequest, AlarmCount FROM Alarm " +
                "WHERE AlarmInstanceID = @alarmInstanceId AND ObjectTypeID = @assetType", new { alarmInstanceId, assetType = (int)assetType });
            var alarms = rows.Select(r => new Alarm
            {
                Id = (int)r.AlarmInstanceID,
                Code = r.Code,
                Description = r.Description,
                StartTime = r.StartTime == null ? null : DateTime.Parse((string)r.StartTime),
                EndTime = r.EndTime == null ? null : DateTime.Parse((string)r.EndTime),
                Parameters = new List<AlarmParameter>
                {
                    new AlarmParameter { Key = "GenerateServiceRequest", Value = ((long)r.GenerateServiceRequest != 0).ToString() },
                    new AlarmParameter { Key = "AlarmCount", Value = r.AlarmCount.ToString() }
                }
            }).ToList();
            return new[] { new AssetAlarms { Alarms = alarms } };
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.EAMS
{
    public interface IEAMSAgent
    {
        void Insert(EamsGisAlignmentStatusModel model);
        IEnumerable<EamsGisAssetIncidentIdModel> SelectAssetIncidentID();
    }

    public class EAMSAgent : IEAMSAgent
    {
        private readonly RmcDatabase database;

        public EAMSAgent(RmcDatabase database) => this.database = database;

        public void Insert(EamsGisAlignmentStatusModel model)
        {
            using var connection = database.Open();
            connection.Execute(
                "INSERT INTO EamsGisAlignmentStatus (StatusTime, CreatedAt, DeviceType, TotalEamsGisAsset, TotalOmniaAssets, AssetToBeChecked, " +
                "GisOnly, Linked, Lost, Mismatch, MultiMatch, RMCSSOnly) VALUES (@StatusTime, @CreatedAt, @DeviceType, @TotalEamsGisAsset, " +
                "@TotalOmniaAssets, @AssetToBeChecked, @GisOnly, @Linked, @Lost, @Mismatch, @MultiMatch, @RMCSSOnly)", model);
        }

        /// <summary>The incident id of each asset's open service request.</summary>
        public IEnumerable<EamsGisAssetIncidentIdModel> SelectAssetIncidentID()
        {
            using var connection = database.Open();
            return connection.Query<EamsGisAssetIncidentIdModel>(
                "SELECT a.Uid AS AssetGuid, CAST(sr.IncidentID AS INTEGER) AS IncidentId FROM ServiceRequest sr " +
                "JOIN Asset a ON a.Id = sr.ObjectID WHERE sr.StatusID != 'CLOSED'").ToList();
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IAssetStatusMap
    {
        Asset Get(string uid);
        IEnumerable<Asset> GetAll(string value, string field);
    }

    public interface IStatusMap
    {
        IAssetStatusMap Asset { get; }
    }

    /// <summary>The status map of assets, read from the Asset table of the RMC database.</summary>
    public class StatusMap : IStatusMap, IAssetStatusMap
    {
        private static readonly string[] Fields = { "Id", "Uid", "Type", "SystemUid", "Code", "Description", "DeviceType", "ExternalKey" };
        private readonly RmcDatabase database;

        public StatusMap(RmcDatabase database) => this.database = database;

        public IAssetStatusMap Asset => this;

        public Asset Get(string uid) => Read("Uid", uid).FirstOrDefault();

        public IEnumerable<Asset> GetAll(string value, string field) => Read(field, value);

        private List<Asset> Read(string field, string value)
        {
            if (!Fields.Contains(field))
                throw new ArgumentException($"Unknown asset field {field}", nameof(field));
            using var connection = database.Open();
            return connection.Query($"SELECT * FROM Asset WHERE {field} = @value COLLATE NOCASE", new { value })
                .Select(r => new Asset
                {
                    Id = (int)r.Id,
                    Uid = r.Uid,
                    Type = Enum.Parse<AssetType>((string)r.Type),
                    SystemUid = r.SystemUid,
                    Code = r.Code,
                    Description = r.Description,
                    DeviceType = r.DeviceType,
                    ExternalKey = r.ExternalKey,
                    LastUpdate = DateTime.Parse((string)r.LastUpdate),
                    Geometry = r.Geometry == null ? null : new GeoInfo((byte[])r.Geometry),
                    Parameters = JsonSerializer.Deserialize<Dictionary<string, string>>((string)r.Parameters)
                        .Select(p => new AssetParameter { Key = p.Key, Value = p.Value }).ToList()
                }).ToList();
        }
    }
}
