/*
 * System tests of the service request adapter, which reads ServiceRequestEAMS messages from a
 * folder-broker queue, calls the ESB endpoint and keeps rows in the ServiceRequest table. Each
 * test starts its own host. Send drops a message into that host's broker folder, and tests then
 * poll the table with Stored or wait with WaitUntilHandled for the queue folder to empty. One test
 * also runs the EAMS/GIS adapter on the same folder, so that the requests it queues flow into this
 * adapter from end to end.
 */
using Braroro.Elvovia.TC.Libs.DataLayer.MSSQL;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.ServiceRequestAdapter;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using EamsGisAdapter = Braroro.Elvovia.TC.Omnia.EamsGisAdapter;

namespace Braroro.Elvovia.Tests
{
    [Collection("system")]
    public class ServiceRequestAdapterTests
    {
        /// <summary>
        /// This is the queue the EAMS/GIS adapter's service-request task writes to when no other
        /// queue is configured, which the end-to-end test relies on.
        /// </summary>
        private const string Queue = "EAMS.ServiceRequests";

        private static ProgramHost Start(params string[] args)
        {
            var host = ProgramHost.Start(DependencyFactory.Instance, Repo.RequestAdapter, null, args);
            // The database is opened once before returning, so that later queries find it ready.
            host.Get<RmcDatabase>().Open().Dispose();
            return host;
        }

        /// <summary>
        /// A separate FolderMessageBroker on the host's own broker folder writes the message as if
        /// another program had queued it.
        /// </summary>
        private static void Send(ProgramHost host, int deviceId, string status) =>
            new FolderMessageBroker(Path.Combine(host.Folder, "broker")).Send(Queue, new ServiceRequestEAMS
            {
                DeviceId = deviceId, Type = "DetectionUnit", ServiceRequestStatus = status, ServiceRequestIssues = new List<string> { "Checked by test" }
            });

        /// <summary>
        /// The column aliases match the property names of ServiceRequestModel, so that Dapper-style
        /// mapping fills IncidentId and Status.
        /// </summary>
        private static List<ServiceRequestModel> Stored(ProgramHost host, int objectId) => host.Query<ServiceRequestModel>(
            "SELECT ObjectID, ObjectTypeID, IncidentID AS IncidentId, StatusID AS Status, StatusDate FROM ServiceRequest WHERE ObjectID = @objectId", new { objectId });

        /// <summary>
        /// An empty queue folder means that every message written by Send has been taken off the
        /// queue.
        /// </summary>
        private static void WaitUntilHandled(ProgramHost host) =>
            Repo.WaitFor(() => !Directory.EnumerateFiles(Path.Combine(host.Folder, "broker", Queue)).Any());

        [Fact]
        public void HandlesTheServiceRequestsThatTheEamsGisAdapterQueues()
        {
            using var adapter = Start();
            // Both hosts share one folder, and with it one broker and one database. The
            // eight-second delay lets alignment fill the cache before the first send.
            using var gis = ProgramHost.Start(EamsGisAdapter.DependencyFactory.Instance, Repo.EamsGisAdapter, adapter.Folder,
                "--RestServer:Port", Repo.FreePort().ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "00:00:00",
                "--EAMSGISAdapter:ResultRecordCount", "100", "--ServiceRequest_EAMS:Timer:Delay", "00:00:08");

            // 102, 104 and 105 are the devices that alignment caches as NEW. 101 and 201 are
            // cached as CLOSED, and 103 already has an open request.
            Repo.WaitFor(() => new[] { 102, 104, 105 }.All(id => Stored(adapter, id).Any()), 90);

            Assert.All(new[] { 102, 104, 105 }, id => Assert.Equal("NEW", Stored(adapter, id).Single().Status));
        }

        [Fact]
        public void WithoutQueuesTheBrokerIsDisabled()
        {
            // The settings are copied without the IncomingUpdateQueues key and given to the host
            // as its content root.
            var folder = Repo.SettingsWithout(Repo.RequestAdapter, "ServiceRequestAdapter", "IncomingUpdateQueues");
            using var log = new ConsoleLog();

            using var host = Start("--contentRoot", folder);

            Assert.Contains("Message broker is disabled", log.Text);
        }

        [Fact]
        public void NewOpensOneRequestPerDeviceAtTheEsbAndStoresIt()
        {
            using var host = Start();
            Send(host, 102, "NEW");
            Repo.WaitFor(() => Stored(host, 102).Any());
            Send(host, 102, "NEW");
            WaitUntilHandled(host);
            // An empty queue folder does not prove that handling has finished writing, so the
            // short sleep gives the second NEW time to be stored if it were going to be.
            System.Threading.Thread.Sleep(500);

            var stored = Stored(host, 102).Single();
            // A second NEW for the same device adds no second row. Type "DetectionUnit" is stored
            // as ObjectTypeID 1.
            Assert.Equal((102, 1, "NEW"), (stored.ObjectID, stored.ObjectTypeID, stored.Status));
            Assert.True(int.Parse(stored.IncidentId) > 0);
        }

        [Fact]
        public void ClosedClosesTheOpenRequestOfTheDevice()
        {
            using var host = Start();
            Send(host, 103, "CLOSED");
            // Device 103 starts with an open request in the database, which this CLOSED message
            // closes.
            Repo.WaitFor(() => Stored(host, 103).Single().Status == "CLOSED");

            // A StatusDate after the fixed threshold shows that closing stamps a new date rather
            // than keeping the seeded one.
            Assert.True(Stored(host, 103).Single().StatusDate > new System.DateTime(2026, 7, 4));
        }

        [Fact]
        public void ClosedAndOtherStatusesPassOverTheClosedRequestsOfTheDevice()
        {
            using var host = Start();
            // A second, already CLOSED request for device 103 sits beside its open request 5001.
            // Query<int> is used only to run the INSERT.
            host.Query<int>("INSERT INTO ServiceRequest (ServiceRequestGroupID, ObjectID, ObjectTypeID, IncidentID, StatusID, StatusDate) " +
                "VALUES ('5a0f0b1e-0000-4000-8000-000000000003', 103, 1, '4001', 'CLOSED', '2026-06-01 09:00:00')");
            string StatusOf(string incidentId) => Stored(host, 103).Single(r => r.IncidentId == incidentId).Status;

            Send(host, 103, "INPROG");
            Repo.WaitFor(() => StatusOf("5001") == "INPROG");
            Send(host, 103, "CLOSED");
            Repo.WaitFor(() => StatusOf("5001") == "CLOSED");

            // The closed request keeps its inserted StatusDate, so neither message touched it.
            Assert.Equal(new System.DateTime(2026, 6, 1, 9, 0, 0), Stored(host, 103).Single(r => r.IncidentId == "4001").StatusDate);
        }

        [Fact]
        public void AnotherStatusUpdatesTheStoredRequestAsDoTheDeleteAndUpdateMethods()
        {
            using var host = Start();
            Send(host, 103, "INPROG");
            Repo.WaitFor(() => Stored(host, 103).Single().Status == "INPROG");

            var core = host.Get<CoreService>();
            // UpdateServiceRequest stores any status for the device's open request.
            Assert.True(core.UpdateServiceRequest(103, "RESOLVED"));
            Assert.Equal("RESOLVED", Stored(host, 103).Single().Status);
            // DeleteServiceRequest keeps the row and marks it CLOSED.
            Assert.True(core.DeleteServiceRequest(103));
            Assert.Equal("CLOSED", Stored(host, 103).Single().Status);
            // A device with no stored request gives false.
            Assert.False(core.UpdateServiceRequest(999, "RESOLVED"));
        }

        [Fact]
        public void AnEsbAnswerWithoutSuccessStoresNothing()
        {
            // The read endpoint can't read a create request: it answers a read response with an error return code.
            using var host = Start("--ServiceRequestAdapter:EamsEndPoint", "http://localhost:5080/esb/servicerequest/read");
            using var log = new ConsoleLog();
            Send(host, 102, "NEW");

            // Polling on the failure message makes sure handling has ended before the table is
            // checked.
            Repo.WaitFor(() => log.Text.Contains("Could not create a Service Request"));

            Assert.Contains("Error deserializing response from ESB", log.Text);
            Assert.Empty(Stored(host, 102));
        }
    }
}
