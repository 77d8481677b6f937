/*
 * Runs the app as an emulator would. The launcher starts the app in its own process with an
 * emulator build fingerprint and the port of the HttpHost serving one controller. The test drives
 * the app's text screen to continue past the welcome, pick the controller, type its PIN, wait for
 * the dashboard's fourth station and open the log. Afterwards it reads the controller's clock
 * directly to check that the app set it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ControllerHttpHost;
using ControllerStandIn;
using Newtonsoft.Json.Linq;
using NodeV2.Tests.Start;
using Xunit;

namespace NodeV2.Tests.Http
{
    /// <summary>
    /// The emulator's link: the launcher, in its own process with an emulator's build fingerprint, gets the HTTP
    /// adapter from MainActivity and, driven through its text screen, scans, connects with the PIN, reads the
    /// dashboard and downloads the log from the stand-in host here, and sets the controller's clock.
    /// </summary>
    public class HttpLinkTests
    {
        [Fact]
        public void OnAnEmulator_TheAppScansConnectsWithPinReadsWritesAndDownloadsTheLog()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped again so
            // HttpHost can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var controller = new ControllerDevice(1, "Front Yard", 4, 1234);
            // The clock starts at 0, so a current time read at the end can only come from the app.
            controller.Handle("{\"Set\":{\"Controller\":{\"CurrentTime\":0}}}");

            // Host and launcher are disposed at the end of the block, before the clock is read.
            using (new HttpHost(new[] { controller }, port))
            using (var app = new Launcher(Path.Combine(Path.GetTempPath(), "nodev2-http-" + Guid.NewGuid().ToString("N")),
                                          ("NODEV2_BUILD_FINGERPRINT", "generic/sdk_gphone_x86/generic_x86:11/RSR1/1:userdebug/dev-keys"),
                                          ("NODEV2_EMULATOR_PORT", port.ToString())))
            {
                // Screen lines read "<number>. <label>"; ReadUntil waits for a matching line and
                // Tap picks an item by its label.
                app.ReadUntil(line => line.EndsWith(". [Continue]"));
                app.Tap("[Continue]");
                app.ReadUntil(line => line.EndsWith(". > Front Yard"));
                app.Tap("> Front Yard");
                app.ReadUntil(line => line == "== EnterPasscodePopup ==");
                app.ReadUntil(line => line.EndsWith(". [Confirm]"));
                // The numbers of the passcode entry fields, the part before the first '.'.
                var entries = app.Screen.Where(line => line.Contains(". entry ")).Select(line => line.Split('.')[0].Trim()).ToList();
                for (var i = 0; i < entries.Count; i++)
                {
                    // One PIN digit per entry, e.g. entry 0 gets "1"; more than four entries would
                    // index past the string.
                    app.Type(entries[i] + " " + "1234"[i]);
                }
                app.ReadUntil(line => line == "== Dashboard ==");
                app.ReadUntil(line => line.EndsWith(". [4 | 4 | Station 4]"));
                // Opens the log page, which must show a " | Bluetooth connected" entry.
                app.Tap("[RightRightImageGrid]");
                app.ReadUntil(line => line == "== Log ==");
                app.ReadUntil(line => line.EndsWith(" | Bluetooth connected"));
            }

            var clock = (long)JObject.Parse(controller.Handle("{\"Read\":\"Section_Controller\"}"))["Controller"]["CurrentTime"];
            // The app's clock write must land within a day either side of now.
            Assert.InRange(clock, DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds(), DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds());
        }
    }
}
