// The stand-in host's start: serves the controllers of the settings (ControllerDevice.FromSettings) over HTTP on
// 127.0.0.1, port NODEV2_EMULATOR_PORT (5080), until the process is ended (Ctrl+C).
using System;
using System.Threading;
using ControllerStandIn;

namespace ControllerHttpHost
{
    public static class Program
    {
        public static void Main()
        {
            var port = int.Parse(Environment.GetEnvironmentVariable("NODEV2_EMULATOR_PORT") ?? "5080");
            new HttpHost(ControllerDevice.FromSettings(), port);
            Console.WriteLine($"Stand-in controllers on http://127.0.0.1:{port}/ (Ctrl+C ends)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
