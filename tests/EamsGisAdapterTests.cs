/*
 * System tests of the EAMS/GIS adapter program, run in-process through ProgramHost with settings
 * passed as command-line style arguments. A shared fixture starts one host with its alignment
 * timer delayed by an hour and service-request sending turned off, plus a FakeEndpoint that
 * answers GIS queries by URL path. The list, detail and adapter-client tests all read that host's
 * stable state. Alignment and service-request tests start their own hosts with short or zero
 * delays so the timers fire soon. They then poll the database, the service-request cache or broker
 * queues through Repo.WaitFor until the expected result appears. The cache of the shared host is
 * cleared before and after the one test that fills it, so other tests never see its entries.
 */
using Braroro.Elvovia.TC.Libs.DataLayer.MSSQL;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.EAMS;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.Tests
{
    /// <summary>003 started once, with its timers held back, for the web routes and the client.</summary>
    public class EamsGisAdapterFixture : IDisposable
    {
        /// <summary>
        /// One host is shared by every test in EamsGisAdapterTests and is stopped only in Dispose,
        /// so tests using it must leave its state as they found it.
        /// </summary>
        public ProgramHost Host { get; }
        /// <summary>
        /// BaseAddress is set in the constructor to the host's REST port, so tests call relative
        /// paths such as "list?..." and "detail?...".
        /// </summary>
        public HttpClient Client { get; } = new HttpClient();

        /// <summary>GIS answers beside the stand-in's layers: a feature without geometry, an error and a page that is no JSON.</summary>
        private readonly FakeEndpoint gis = new FakeEndpoint((request, body) => (200, request.Url.AbsolutePath switch
        {
            "/nogeometry" => "{\"features\":[{\"attributes\":{\"GLOBALID\":\"{G-109}\",\"DESCRIPTION\":\"Detector without position\"}}]}",
            "/error" => "{\"error\":{\"code\":498,\"message\":\"Invalid token.\"}}",
            _ => "<html>Service unavailable</html>"
        }));

        /// <summary>
        /// The gis field initializer has already run when this body starts, so gis.Url can be used
        /// in the arguments. The port is taken first so that the server and the client use the same
        /// one.
        /// </summary>
        public EamsGisAdapterFixture()
        {
            var port = Repo.FreePort();
            // The offline, noGeometry and gisError endpoints add asset types that list and detail
            // accept by name; offline points at a local port the tests expect to be unreachable,
            // and the others go to the fake GIS by path. Camera endpoints 1 and 2 get the HTML
            // page and the error body, yet
            // AdapterClientGathersGisEndpointListsAndCreatesAServiceRequest still expects exactly
            // {C-201} and {C-202} from GetCameras.
            Host = ProgramHost.Start(DependencyFactory.Instance, Repo.EamsGisAdapter, null,
                "--RestServer:Port", port.ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "01:00:00", "--ServiceRequest_EAMS:Enabled", "false",
                "--EAMSGISAdapter:ResultRecordCount", "100", "--EAMSGISAdapter:EAMSGISEndPoints:offline:URL", "http://localhost:9/query",
                "--EAMSGISAdapter:EAMSGISEndPoints:noGeometry:URL", gis.Url + "nogeometry", "--EAMSGISAdapter:EAMSGISEndPoints:gisError:URL", gis.Url + "error",
                "--EAMSGISAdapter:CameraEndpoints:1", gis.Url + "page", "--EAMSGISAdapter:CameraEndpoints:2", gis.Url + "error");
            Client.BaseAddress = new Uri($"http://localhost:{port}/");
            // The constructor returns only after this wait on the same port, so the first request
            // of a test does not race the server's start.
            Repo.WaitForListener(port);
        }

        /// <summary>
        /// The host is stopped before the fake GIS endpoint it was configured to call.
        /// </summary>
        public void Dispose()
        {
            Host.Dispose();
            gis.Dispose();
        }
    }

    /// <summary>
    /// xUnit runs all classes in the "system" collection one after another, so hosts that share
    /// broker folders, database files and ports never run at the same time.
    /// </summary>
    [Collection("system")]
    public class EamsGisAdapterTests : IClassFixture<EamsGisAdapterFixture>
    {
        private readonly EamsGisAdapterFixture fixture;

        /// <summary>
        /// xUnit creates the fixture once for this class and passes the same instance to every
        /// test.
        /// </summary>
        public EamsGisAdapterTests(EamsGisAdapterFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// A zero alignment delay makes alignment run right after start, and turning
        /// service-request sending off keeps what alignment cached so that Cached can read it.
        /// Extra args are appended after these defaults. A folder, when given, lets a test seed the
        /// database before the host starts.
        /// </summary>
        private static ProgramHost StartAligning(string folder = null, params string[] args) => ProgramHost.Start(DependencyFactory.Instance, Repo.EamsGisAdapter, folder,
            new[] { "--RestServer:Port", Repo.FreePort().ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "00:00:00", "--ServiceRequest_EAMS:Enabled", "false" }.Concat(args).ToArray());

        /// <summary>
        /// The count of 2 is one summary row per aligned layer, trafficDetectors and
        /// trafficCameras, so the poll ends only once both layers are stored.
        /// </summary>
        private static void WaitForSummaries(ProgramHost host)
        {
            // The database is opened and closed once before polling, so the count query does not
            // run before the database has been opened.
            host.Get<RmcDatabase>().Open().Dispose();
            Repo.WaitFor(() => host.Query<int>("SELECT count(*) FROM EamsGisAlignmentStatus").Single() == 2);
        }

        /// <summary>
        /// ToDictionary throws on a repeated DeviceId, so every caller also checks that the cache
        /// holds at most one request per device.
        /// </summary>
        private static Dictionary<int, string> Cached(ProgramHost host) =>
            host.Get<IServiceRequestCache>().GetAllServiceRequests().ToDictionary(r => r.DeviceId, r => r.ServiceRequestStatus);

        /// <summary>
        /// The status is asserted before parsing, so a 422 answer fails here with a clear message
        /// rather than inside JsonDocument.Parse.
        /// </summary>
        private JsonElement List(string query)
        {
            var response = fixture.Client.GetAsync("list?" + query).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        }

        [Fact]
        public void AlignmentSendsChangedAssetsCachesServiceRequestsAndStoresOneSummaryPerLayer()
        {
            using var host = StartAligning();
            WaitForSummaries(host);

            var summaries = host.Query<EamsGisAlignmentStatusModel>("SELECT * FROM EamsGisAlignmentStatus").ToDictionary(s => s.DeviceType);
            var detectors = summaries["trafficDetectors"];
            // The five detector categories add up to AssetToBeChecked: 1 Linked + 1 Mismatch + 1
            // Lost + 1 MultiMatch + 1 RMCSSOnly = 5. GisOnly counts the 5 GIS features with no
            // Omnia asset.
            Assert.Equal((6, 6, 5), (detectors.TotalEamsGisAsset, detectors.TotalOmniaAssets, detectors.AssetToBeChecked));
            Assert.Equal((1, 1, 1, 1, 1, 5), (detectors.Linked, detectors.Mismatch, detectors.Lost, detectors.MultiMatch, detectors.RMCSSOnly, detectors.GisOnly));
            // Of the 2 camera features, one is linked to camera 201 and the other is GIS only.
            Assert.Equal((2, 1, 1), (summaries["trafficCameras"].TotalEamsGisAsset, summaries["trafficCameras"].Linked, summaries["trafficCameras"].GisOnly));

            // 103 is Lost but has an open service request, so no new one is cached for it.
            Assert.Equal(new Dictionary<int, string> { [101] = "CLOSED", [102] = "NEW", [104] = "NEW", [105] = "NEW", [201] = "CLOSED" }, Cached(host));

            // 201 is linked and already up to date, so it is not sent back.
            var sent = host.Queue("AssetManager.Requests").Select(r => r.GetProperty("Content").GetProperty("Assets")[0]).ToList();
            // Each detector that was put into a category is sent, including 103. Only the
            // up-to-date camera 201 is left out.
            Assert.Equal(new[] { 101, 102, 103, 104, 105 }, sent.Select(a => a.GetProperty("Id").GetInt32()).OrderBy(i => i));
            var linked = sent.Single(a => a.GetProperty("Id").GetInt32() == 101);
            Assert.Contains(linked.GetProperty("Parameters").EnumerateArray(), p => p.GetProperty("Key").GetString() == "EAMS_STATUS" && p.GetProperty("Value").GetString() == "LINKED");
            // The geometry comes back as base64 WKB. The GIS feature's x (51.5301) becomes the
            // longitude and its y (25.2901) becomes the latitude.
            var point = new TC.Libs.DataModels.Geography.GeoInfo(linked.GetProperty("Geometry").GetProperty("WKB").GetBytesFromBase64()).GetPoint();
            Assert.Equal((25.2901, 51.5301), (point.Latitude, point.Longitude));
        }

        [Fact]
        public void AlignmentCachesANewRequestForAnAssetOnceItsOpenRequestIsClosed()
        {
            // The new temporary folder gets its own database. Closing the open request of 103
            // before the host starts lets alignment cache a NEW request for it, unlike the first
            // test, where 103 is missing from the cache.
            var folder = Directory.CreateTempSubdirectory("rmc-test-").FullName;
            using (var connection = new RmcDatabase(Path.Combine(folder, "rmc.db")).Open())
                Dapper.SqlMapper.Execute(connection, "UPDATE ServiceRequest SET StatusID = 'CLOSED' WHERE ObjectID = 103");

            using var host = StartAligning(folder);
            WaitForSummaries(host);

            Assert.Equal("NEW", Cached(host)[103]);
        }

        [Fact]
        public void ServiceRequestTaskSendsEachCachedRequestToEachQueueOnceThenClearsTheCache()
        {
            // Alignment is held back an hour, so the cache holds only the two entries set below.
            // The two-second delay leaves time to set them before the first tick. Both entries,
            // NEW and CLOSED alike, must reach both configured queues.
            using var host = ProgramHost.Start(DependencyFactory.Instance, Repo.EamsGisAdapter, null,
                "--RestServer:Port", Repo.FreePort().ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "01:00:00",
                "--ServiceRequest_EAMS:Timer:Delay", "00:00:02", "--ServiceRequest_EAMS:ServiceRequestQueue:0", "Q.One", "--ServiceRequest_EAMS:ServiceRequestQueue:1", "Q.Two");
            var cache = host.Get<IServiceRequestCache>();
            cache.SetServiceRequests(new[] { new ServiceRequestEAMS { DeviceId = 101, ServiceRequestStatus = "NEW" }, new ServiceRequestEAMS { DeviceId = 102, ServiceRequestStatus = "CLOSED" } });

            // The cache is emptied only after sending, so an empty cache means the tick has
            // finished.
            Repo.WaitFor(() => !cache.GetAllServiceRequests().Any(), 20);

            foreach (var queue in new[] { "Q.One", "Q.Two" })
                Assert.Equal(new[] { 101, 102 }, host.Queue(queue).Select(r => r.GetProperty("DeviceId").GetInt32()).OrderBy(i => i));
        }

        /// <summary>
        /// One summary row is expected because the cameras layer fails while the detectors layer is
        /// still stored. The detector's GlobalId parameter must keep its own {G-101} rather than
        /// take the feature's empty GLOBALID, and TD-109 still counts as GIS only without geometry.
        /// </summary>
        [Fact]
        public void AlignmentKeepsTheGlobalIdOfAnAssetLinkedToAFeatureWithoutOneAndGoesOnWithoutGeometryOrAfterAFailure()
        {
            // Detector 101 links by its tag to a feature with an empty GlobalId; a GIS-only detector has no geometry; the camera feature has no attributes.
            using var gis = new FakeEndpoint((request, body) => (200, request.Url.AbsolutePath == "/detectors"
                ? "{\"features\":[{\"attributes\":{\"GLOBALID\":\"\",\"ASSET_TAG\":\"TD-101\",\"HIERARCHYID\":\"H-101\",\"MXASSETNUM\":\"M-101\"},\"geometry\":{\"x\":51.5301,\"y\":25.2901}}," +
                  "{\"attributes\":{\"GLOBALID\":\"{G-109}\",\"ASSET_TAG\":\"TD-109\"}}]}"
                : "{\"features\":[{\"geometry\":{\"x\":51.57,\"y\":25.33}}]}"));
            // The log is created before the host starts, so the failure message of the first
            // alignment run is captured.
            using var log = new ConsoleLog();
            using var host = StartAligning(null, "--EAMSGISAdapter:EAMSGISEndPoints:trafficDetectors:URL", gis.Url + "detectors",
                "--EAMSGISAdapter:EAMSGISEndPoints:trafficCameras:URL", gis.Url + "cameras");
            host.Get<RmcDatabase>().Open().Dispose();

            // Both conditions are needed: the failure message shows the cameras run has ended, and
            // the count shows the detectors summary was stored.
            Repo.WaitFor(() => log.Text.Contains("Data alignment of trafficCameras failed") && host.Query<int>("SELECT count(*) FROM EamsGisAlignmentStatus").Single() == 1);

            Assert.Equal(("trafficDetectors", 1, 1), host.Query<(string, int, int)>("SELECT DeviceType, Linked, GisOnly FROM EamsGisAlignmentStatus").Single());
            var linked = host.Queue("AssetManager.Requests").Select(r => r.GetProperty("Content").GetProperty("Assets")[0]).Single(a => a.GetProperty("Id").GetInt32() == 101);
            Assert.Contains(linked.GetProperty("Parameters").EnumerateArray(), p => p.GetProperty("Key").GetString() == "GlobalId" && p.GetProperty("Value").GetString() == "{G-101}");
        }

        [Fact]
        public void ServiceRequestTaskKeepsARequestItCouldNotSendForTheNextTick()
        {
            // A file where the queue's folder goes makes the broker's send fail.
            var folder = Directory.CreateTempSubdirectory("rmc-test-").FullName;
            // The broker folder is created with a plain file named Q.One where that queue's folder
            // would go.
            var blocked = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "broker")).FullName, "Q.One");
            File.WriteAllText(blocked, "");
            using var host = ProgramHost.Start(DependencyFactory.Instance, Repo.EamsGisAdapter, folder,
                "--RestServer:Port", Repo.FreePort().ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "01:00:00", "--ServiceRequest_EAMS:Timer:Delay", "00:00:00",
                "--ServiceRequest_EAMS:Timer:Interval", "00:00:01", "--ServiceRequest_EAMS:ServiceRequestQueue:0", "Q.One");
            var cache = host.Get<IServiceRequestCache>();
            cache.SetServiceRequest(new ServiceRequestEAMS { DeviceId = 101, ServiceRequestStatus = "NEW" });

            // With no delay and a one-second interval, about three ticks fall within 2.5 seconds.
            // The request must still be cached after each failed send.
            System.Threading.Thread.Sleep(2500);
            Assert.Single(cache.GetAllServiceRequests());
            // Once the file is removed, the next tick can create the queue folder and send.
            File.Delete(blocked);

            Repo.WaitFor(() => !cache.GetAllServiceRequests().Any(), 20);
            // Single shows that the failed attempts left no message behind.
            Assert.Equal(101, host.Queue("Q.One").Single().GetProperty("DeviceId").GetInt32());
        }

        [Fact]
        public void ServiceRequestTaskSendsNothingWhenNotEnabled()
        {
            // Even with a zero timer delay, turning the task off means that after two seconds
            // nothing has reached the default queue and the entry is still cached.
            using var host = ProgramHost.Start(DependencyFactory.Instance, Repo.EamsGisAdapter, null,
                "--RestServer:Port", Repo.FreePort().ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "01:00:00",
                "--ServiceRequest_EAMS:Enabled", "false", "--ServiceRequest_EAMS:Timer:Delay", "00:00:00");
            host.Get<IServiceRequestCache>().SetServiceRequest(new ServiceRequestEAMS { DeviceId = 101, ServiceRequestStatus = "NEW" });

            System.Threading.Thread.Sleep(2000);

            Assert.Empty(host.Queue("EAMS.ServiceRequests"));
            Assert.Single(host.Get<IServiceRequestCache>().GetAllServiceRequests());
        }

        [Fact]
        public void CacheKeepsTheFirstRequestPerDeviceUntilCleared()
        {
            // This uses the shared fixture host, so the cache is cleared first and again at the
            // end. That keeps entries from other tests out, and keeps these entries away from
            // other tests.
            var cache = fixture.Host.Get<IServiceRequestCache>();
            cache.Clear();
            cache.SetServiceRequests(new[]
            {
                new ServiceRequestEAMS { DeviceId = 7, ServiceRequestStatus = "NEW" },
                new ServiceRequestEAMS { DeviceId = 7, ServiceRequestStatus = "CLOSED" },
                new ServiceRequestEAMS { DeviceId = 8, ServiceRequestStatus = "CLOSED" }
            });
            cache.SetServiceRequest(new ServiceRequestEAMS { DeviceId = 8, ServiceRequestStatus = "NEW" });
            // For each DeviceId the first entry wins, in a batch and across calls alike: 7 keeps
            // NEW over the later CLOSED, and 8 keeps CLOSED over the later NEW. The order of
            // insertion is kept.
            Assert.Equal(new[] { (7, "NEW"), (8, "CLOSED") }, cache.GetAllServiceRequests().Select(r => (r.DeviceId, r.ServiceRequestStatus)));

            cache.Clear();
            // After Clear the device is free again, so a status that was rejected before is now
            // accepted.
            cache.SetServiceRequest(new ServiceRequestEAMS { DeviceId = 7, ServiceRequestStatus = "CLOSED" });
            Assert.Equal("CLOSED", cache.GetAllServiceRequests().Single().ServiceRequestStatus);
            cache.Clear();
        }

        [Fact]
        public void ListMergesOmniaAndGisRowsWithTheLinkStatusOfEachAssetAndItsIncidentId()
        {
            var list = List("assetType=trafficDetectors&pageSize=20");
            var rows = list.GetProperty("data").EnumerateArray().ToList();

            // The 10 records are the 5 Omnia detectors plus the 5 GIS-only features, the same
            // counts that alignment stores as its summary.
            Assert.Equal(10, list.GetProperty("recordCount").GetInt32());
            var omnia = rows.Where(r => r.GetProperty("gisMatch").GetString() != "gis").ToDictionary(r => r.GetProperty("description").GetString());
            Assert.Equal("Linked", omnia["Detector North 1"].GetProperty("gisMatch").GetString());
            Assert.Equal("Mismatch", omnia["Detector North 2"].GetProperty("gisMatch").GetString());
            Assert.Equal("Lost", omnia["Detector South 1"].GetProperty("gisMatch").GetString());
            Assert.Equal("MultiMatch", omnia["Detector South 2"].GetProperty("gisMatch").GetString());
            // An Omnia-only asset is shown with the gisMatch value "rmc".
            Assert.Equal("rmc", omnia["Detector East 1"].GetProperty("gisMatch").GetString());
            // All values come back as strings, including alarm. The Lost detector shows the
            // incident id of its stored service request and an empty globalId.
            Assert.Equal(("5001", "true", ""), (omnia["Detector South 1"].GetProperty("incidentId").GetString(),
                omnia["Detector South 1"].GetProperty("alarm").GetString(), omnia["Detector South 1"].GetProperty("globalId").GetString()));
            Assert.Equal(new[] { "{G-102}", "{G-104A}", "{G-104B}", "{G-107}", "{G-108}" },
                rows.Where(r => r.GetProperty("gisMatch").GetString() == "gis").Select(r => r.GetProperty("globalId").GetString()).OrderBy(g => g));
        }

        [Fact]
        public void ListFiltersOrdersAndPages()
        {
            // The where clause leaves the 5 GIS rows, and descending globalId order gives {G-108},
            // {G-107}, {G-104B}, {G-104A}, {G-102}. Page 2 of size 2 is therefore the third and
            // fourth rows, which shows that pageNumber starts at 1.
            var list = List("assetType=trafficDetectors&pageSize=2&pageNumber=2&orderBy=globalId%20desc&where=" + Uri.EscapeDataString("gisMatch == \"gis\""));

            // recordCount counts the filtered rows before paging.
            Assert.Equal(5, list.GetProperty("recordCount").GetInt32());
            Assert.Equal(new[] { "{G-104B}", "{G-104A}" }, list.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("globalId").GetString()));
        }

        [Fact]
        public void ListAnswers422ForAnUnknownAssetTypeOrAnUnreachableOrErrorAnsweringGis()
        {
            // An unknown type, a GIS that cannot be reached and a GIS error body all give the same
            // 422 answer with an error message.
            foreach (var assetType in new[] { "noSuchType", "offline", "gisError" })
            {
                var response = fixture.Client.GetAsync($"list?assetType={assetType}").Result;
                Assert.Equal((HttpStatusCode)422, response.StatusCode);
                Assert.Contains("Error message", response.Content.ReadAsStringAsync().Result);
            }
            // The logic layer shows the GIS error by returning null rather than by throwing.
            Assert.Null(fixture.Host.Get<IBusinessLogic>().GetAssetsFromGIS("gisError").Result);
        }

        [Fact]
        public void ListShowsAGisOnlyFeatureWithoutGeometryWithoutPosition()
        {
            var row = List("assetType=noGeometry").GetProperty("data").EnumerateArray().Single();

            // A feature without geometry is still listed, with empty strings for latitude and
            // longitude.
            Assert.Equal(("gis", "{G-109}", "", ""), (row.GetProperty("gisMatch").GetString(), row.GetProperty("globalId").GetString(),
                row.GetProperty("latitude").GetString(), row.GetProperty("longitude").GetString()));
        }

        [Fact]
        public void DetailAnswersTheFeatureAttributesWithFormattedDatesOrNoContent()
        {
            var response = fixture.Client.GetAsync("detail?assetType=trafficCameras&id=" + Uri.EscapeDataString("{C-201}")).Result;
            var attributes = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;

            Assert.Equal("{C-201}", attributes.GetProperty("GLOBALID").GetString());
            Assert.Equal("ANPR", attributes.GetProperty("CAMERA_TYPE").GetString());
            // The expected text is built the same way, from UTC to local time, so the test does
            // not depend on the machine's time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1609459200000).UtcDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                attributes.GetProperty("INSTALLATIONDATE").GetString());
            // An id that no feature has gives 204 No Content rather than an error.
            Assert.Equal(HttpStatusCode.NoContent, fixture.Client.GetAsync("detail?assetType=trafficCameras&id=" + Uri.EscapeDataString("{C-999}")).Result.StatusCode);
            var withoutGeometry = fixture.Client.GetAsync("detail?assetType=noGeometry&id=" + Uri.EscapeDataString("{G-109}")).Result;
            Assert.Equal(HttpStatusCode.OK, withoutGeometry.StatusCode);
            Assert.Contains("Detector without position", withoutGeometry.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AdapterClientGathersGisEndpointListsAndCreatesAServiceRequest()
        {
            // The client is taken from the shared host, so it reads the endpoints configured
            // there.
            var client = fixture.Host.Get<IAdapterClient>();

            Assert.Equal(new[] { "{C-201}", "{C-202}" }, client.GetCameras().Select(f => f.Attributes.GlobalId));
            Assert.Equal("{S-401}", client.GetDynamicMessageSigns().Single().Attributes.GlobalId);
            Assert.Equal(new[] { "{L-501}", "{L-502}" }, client.GetTrafficLightControllers().Select(f => f.Attributes.GlobalId));
            var created = client.CreateServiceRequest(new ServiceRequestServiceRequestCore { ShortDescripton = "Camera offline" });
            // The call passes only when the answer carries the return code that the ESB treats as
            // success, together with a non-empty incident id.
            Assert.Equal("ESB00000000", created.eAI_STATUS.returnStatus.returnCode);
            Assert.False(string.IsNullOrEmpty(created.eAI_BODY.ServiceRequestCore.IncidentId));
        }
    }
}
