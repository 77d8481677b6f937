using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Launcher;
using ControllerHttpHost;
using ControllerStandIn;
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using NodeV2.Services.Http;
using XLabs.Ioc;
using Xunit;

namespace NodeV2.Tests.Http
{
    /// <summary>
    /// The emulator's link: started with an emulator's build fingerprint, MainActivity registers the HTTP adapter,
    /// whose device link (BleDeviceCommunication) works against the stand-in host.
    /// </summary>
    public class HttpLinkTests
    {
        [Fact]
        public async Task OnAnEmulator_TheLinkScansConnectsWithPinWritesReadsAndDownloadsTheLog()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("NODEV2_EMULATOR_PORT", port.ToString());
            Environment.SetEnvironmentVariable("NODEV2_OFFLINE", "1");
            Environment.SetEnvironmentVariable("NODEV2_BUILD_FINGERPRINT", "generic/sdk_gphone_x86/generic_x86:11/RSR1.201013.001/6903271:userdebug/dev-keys");
            var app = AndroidApp.Start(Path.Combine(Path.GetTempPath(), "nodev2-http-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("NODEV2_BUILD_FINGERPRINT", null);
            var adapter = Assert.IsType<HttpCommunicationAdapter>(app.OnUiThread(() => Resolver.Resolve<ICommunicationAdapter>()));
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
            await Assert.ThrowsAsync<HttpRequestException>(() => adapter.ScanForBroadcastsAsync(p => { }, timeout));

            using (new HttpHost(new[] { new ControllerDevice(1, "Front Yard", 4, 1234) }, port))
            {
                PeripheralDevice found = null;
                var scan = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await adapter.ScanForBroadcastsAsync(p => { found = p; scan.Cancel(); }, scan.Token);
                Assert.Equal("Front Yard", found.AdvertisedName);

                var link = (await adapter.ConnectToDeviceAsync(found, TimeSpan.FromSeconds(15))).DeviceCommunication;
                Assert.True(await link.LoginUsingPinAsync("1234", timeout));
                await link.SendStatusCommandAsync(Commands.DelayBetweenStations(30), timeout);
                var read = JsonConvert.DeserializeObject<ControllerWrapper>(await link.ReadCommandAsync(Commands.ReadController, timeout));
                Assert.Equal(30, read.Controller.StationDelay);
                Assert.Contains((await link.DownloadLogsAsync(timeout)).Log, e => e.Event.SequenceEqual(new[] { 120 }));
                await link.DisconnectAsync();
            }
            app.Stop();
            Environment.SetEnvironmentVariable("NODEV2_OFFLINE", null);
        }
    }
}
