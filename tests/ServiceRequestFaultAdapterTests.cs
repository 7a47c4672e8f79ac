/*
 * System tests of the fault adapter, which turns camera alarms into service requests.
 * CoreService.ValidateAlarm takes an asset uid and an alarm instance id, checks the asset and the
 * alarm, and on success stores a ServiceRequest row with the alarm instance, the asset number and
 * the defect category. Rows are read through the local Row type, which is mapped by column name.
 * One test puts a FakeEndpoint in front of the ESB create endpoint to refuse the first token.
 */
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.ServiceRequestFaultAdapter;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Braroro.Elvovia.Tests
{
    [Collection("system")]
    public class ServiceRequestFaultAdapterTests
    {
        private const string CameraUid = "380453D6-219B-4A06-86E0-5BFA3D62B3E7";

        /// <summary>
        /// The property names match the ServiceRequest columns, so SELECT * fills them by name.
        /// </summary>
        private class Row
        {
            public int ObjectID { get; set; }
            public int ObjectTypeID { get; set; }
            public int? ObjectAlarmInstanceID { get; set; }
            public string IncidentID { get; set; }
            public string StatusID { get; set; }
            public string AssetNumber { get; set; }
            public string ExternalDefectCategory { get; set; }
        }

        private static ProgramHost Start() => ProgramHost.Start(DependencyFactory.Instance, Repo.FaultAdapter);

        private static Row[] Stored(ProgramHost host, int objectId) =>
            host.Query<Row>("SELECT * FROM ServiceRequest WHERE ObjectID = @objectId ORDER BY rowid", new { objectId }).ToArray();

        [Fact]
        public void ValidateAlarmRaisesAServiceRequestThroughTheOAuth2FlowAndStoresItOnce()
        {
            using var host = Start();
            var core = host.Get<CoreService>();

            Assert.True(core.ValidateAlarm(CameraUid, 133592));
            // A second validation of the same alarm gives false, and Single below proves no second
            // row was stored.
            Assert.False(core.ValidateAlarm(CameraUid, 133592));

            var row = Stored(host, 301).Single();
            // A camera is stored as ObjectTypeID 2, while a detection unit is stored as 1.
            Assert.Equal((2, 133592, "NEW", "MX-301", "CAT1"), (row.ObjectTypeID, row.ObjectAlarmInstanceID, row.StatusID, row.AssetNumber, row.ExternalDefectCategory));
            Assert.True(int.Parse(row.IncidentID) > 0);
        }

        [Fact]
        public void ValidateAlarmGivesFalseAndSendsNothingWithoutMxAssetNumOrAStatusMapAsset()
        {
            using var host = Start();
            var core = host.Get<CoreService>();

            // The first uid names an asset without an MX asset number, and the second names no
            // asset in the status map.
            Assert.False(core.ValidateAlarm("380453d6-219b-4a06-86e0-5bfa3d62b302", 133593));
            Assert.False(core.ValidateAlarm("00000000-0000-0000-0000-000000000000", 133592));
            // The seeded request of device 103 is excluded, so any other row would mean something
            // was sent.
            Assert.Empty(host.Query<Row>("SELECT * FROM ServiceRequest WHERE ObjectID != 103"));
        }

        [Fact]
        public void ValidateAlarmOfAnAlarmNotEligibleRaisesNothing()
        {
            using var host = Start();

            Assert.False(host.Get<CoreService>().ValidateAlarm(CameraUid, 133594));

            Assert.Empty(Stored(host, 301));
        }

        [Fact]
        public void ValidateAlarmSendsTheRequestAgainWithARefreshedTokenAfterA401()
        {
            // The ESB refuses the first token, then hands the request on to the server stand-in.
            var tokens = new List<string>();
            // The handler records each Authorization header. It refuses the first call with 401
            // and forwards every later call, with its three auth headers, to the real local create
            // endpoint, passing back that endpoint's status and body.
            using var esb = new FakeEndpoint((request, body) =>
            {
                tokens.Add(request.Headers["Authorization"]);
                if (tokens.Count == 1) return (401, "");
                var forward = new HttpRequestMessage(HttpMethod.Post, "http://localhost:5080/esb/servicerequest/create") { Content = new StringContent(body, Encoding.UTF8, "application/xml") };
                foreach (var name in new[] { "Authorization", "maxauth", "X-IBM-Client-Id" }) forward.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                var response = new HttpClient().Send(forward);
                return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
            });
            using var host = ProgramHost.Start(DependencyFactory.Instance, Repo.FaultAdapter, null, "--ServiceRequestFaultAdapter:ServiceRequestCreateEndpoint", esb.Url);

            Assert.True(host.Get<CoreService>().ValidateAlarm(CameraUid, 133592));

            // Exactly two calls with different tokens show that the adapter fetched a new token
            // after the 401 and retried once.
            Assert.Equal(2, tokens.Count);
            Assert.NotEqual(tokens[0], tokens[1]);
            Assert.True(int.Parse(Stored(host, 301).Single().IncidentID) > 0);
        }

        [Fact]
        public void HandleServiceRequestCreatesAndStoresARequestAndLogsTheOutcome()
        {
            using var host = Start();
            // The status map is read with the lower-case uid.
            var asset = host.Get<IStatusMap>().Asset.Get(CameraUid.ToLower());
            // Single makes sure the eligible alarms hold exactly one alarm with this instance id.
            var alarm = host.Get<IAlarmAgent>().AlarmGetCreateServiceRequest(AssetType.Camera, 133592).SelectMany(a => a.Alarms).Single();
            // The log is created after the lookups, so it holds only the output of the handling
            // call.
            using var log = new ConsoleLog();

            host.Get<CoreService>().HandleServiceRequestAsync(alarm, asset).Wait();

            Assert.Contains("Service Request successfully managed.", log.Text);
            var row = Stored(host, 301).Single();
            Assert.Equal((133592, "MX-301"), (row.ObjectAlarmInstanceID, row.AssetNumber));
        }

        [Fact]
        public void DeleteServiceRequestClosesTheStoredRequest()
        {
            using var host = Start();
            var core = host.Get<CoreService>();
            core.ValidateAlarm(CameraUid, 133592);
            var incidentId = int.Parse(Stored(host, 301).Single().IncidentID);

            // Closing needs both the object id and the incident id to match the stored request, so
            // device 302 with the same incident gives false.
            Assert.True(core.DeleteServiceRequest(301, incidentId));
            Assert.Equal("CLOSED", Stored(host, 301).Single().StatusID);
            Assert.False(core.DeleteServiceRequest(302, incidentId));
        }
    }
}
