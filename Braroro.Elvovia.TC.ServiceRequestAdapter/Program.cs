/*
 * Runs the service by passing DependencyFactory.Instance and the command-line arguments to
 * ServiceProgram.Main.
 */
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.ServiceRequestAdapter
{
    public static class Program
    {
        public static async Task Main(string[] args) => await ServiceProgram.Main(DependencyFactory.Instance, args);
    }
}
