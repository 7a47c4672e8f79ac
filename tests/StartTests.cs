/*
 * Startup tests. A fault adapter whose settings lack a default field value is run as a separate
 * dotnet process, to check that it logs the missing key and exits with a non-zero code. With the
 * shipped settings it must keep running. The EAMS/GIS adapter must serve its column map over REST.
 */
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Xunit;
using FaultAdapter = Braroro.Elvovia.TC.ServiceRequestFaultAdapter;
using EamsGisAdapter = Braroro.Elvovia.TC.Omnia.EamsGisAdapter;

namespace Braroro.Elvovia.Tests
{
    [Collection("system")]
    public class StartTests
    {
        [Fact]
        public void FaultAdapterWithAMissingDefaultFieldValueLogsItAndExits()
        {
            var folder = Repo.SettingsWithout(Repo.FaultAdapter, "ServiceRequestFaultAdapter:DefaultFieldValues", "MXASSETNUM");
            // For a test assembly in .../bin/<configuration>/<framework>/, output is the framework
            // folder name and configuration is the folder above it. The program under test is
            // looked up in the same layout of its own project.
            var output = Path.GetFileName(Path.GetDirectoryName(typeof(StartTests).Assembly.Location));
            var configuration = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(typeof(StartTests).Assembly.Location)));
            var program = Path.Combine(Repo.Root, Repo.FaultAdapter, "bin", configuration, output, "Braroro.Elvovia.TC.ServiceRequestFaultAdapter.dll");

            // A separate process lets the program exit with its own code without ending the test
            // run.
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" --contentRoot \"{folder}\" --Rmc:DatabasePath \"{folder}/rmc.db\"")
            {
                RedirectStandardOutput = true
            });
            // The whole output is read before waiting, because a child process can block on a full
            // redirected stdout pipe while the parent waits for it to exit.
            var log = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));

            Assert.NotEqual(0, process.ExitCode);
            Assert.Contains("Missing _configuration key \"DefaultFieldValues.MXASSETNUM\"", log);
        }

        [Fact]
        public void FaultAdapterStartsAndKeepsRunningWithTheShippedSettings()
        {
            using var host = ProgramHost.Start(FaultAdapter.DependencyFactory.Instance, Repo.FaultAdapter);
            var core = host.Get<FaultAdapter.CoreService>();
            System.Threading.Thread.Sleep(1000);
            // After one second the background task has not faulted, and no shutdown has been
            // requested.
            Assert.False(core.ExecuteTask.IsFaulted);
            Assert.False(host.Get<Microsoft.Extensions.Hosting.IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
        }

        [Fact]
        public void EamsGisAdapterAnswersColumnsWithTheColumnMapOfUniformAsset()
        {
            var port = Repo.FreePort();
            using var host = ProgramHost.Start(EamsGisAdapter.DependencyFactory.Instance, Repo.EamsGisAdapter, null,
                "--RestServer:Port", port.ToString(), "--EAMSGISAdapter:TimerSettings:Delay", "01:00:00");
            Repo.WaitForListener(port);
            using var client = new HttpClient();
            var columns = JsonDocument.Parse(client.GetStringAsync($"http://localhost:{port}/columns").Result).RootElement.GetProperty("columns");

            // The map has 13 columns. Each one maps a column name to its type name, such as "date"
            // or "string".
            Assert.Equal(13, columns.EnumerateObject().Count());
            Assert.Equal("date", columns.GetProperty("lastUpdate").GetString());
            Assert.Equal("string", columns.GetProperty("gisMatch").GetString());
        }
    }
}
