// Runs the stand-in server until it is stopped (Ctrl+C). Settings: see README.md.
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace StandInServer
{
    public static class Program
    {
        public static async Task Main()
        {
            var server = await StandIn.Start(Settings.FromEnvironment());
            await server.app.WaitForShutdownAsync();
        }
    }
}
