using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Services.Firmware;
using S3StandIn;
using Xunit;

namespace NodeV2.Tests.Services
{
    public class FirmwareServiceTests
    {
        /// <summary>
        /// A name with no type word, such as N_12_30.efi, counts as Controller. The two number
        /// groups become major.minor, so 01_07 gives "1.07" and 10_01 gives "10.01".
        /// </summary>
        [Theory]
        [InlineData("N_Target_01_07.efi", FirmwareType.Controller, "1.07")]
        [InlineData("N_Bootloader_02_00.efi", FirmwareType.Bootloader, "2.00")]
        [InlineData("N_BluetoothLE_10_01.gbl", FirmwareType.Bluetooth, "10.01")]
        [InlineData("N_12_30.efi", FirmwareType.Controller, "12.30")]
        public void LocalFileNames_GiveTypeAndVersion(string filename, FirmwareType type, string version)
        {
            var service = new LocalFirmwareService(new TempFileService());

            Assert.Equal(type, service.GetFirmwareType(filename));
            Assert.Equal(version, service.GetFirmwareVersion(filename));
        }

        [Fact]
        public void LocalFiles_AreKeptOnePerTypeFolder()
        {
            var service = new LocalFirmwareService(new TempFileService());
            // Two controller versions and one Bluetooth file are written at the paths the service
            // itself uses.
            File.WriteAllText(service.GetFirmwareFilePath("N_Target_01_00.efi"), "old");
            File.WriteAllText(service.GetFirmwareFilePath("N_Target_01_01.efi"), "new");
            File.WriteAllText(service.GetFirmwareFilePath("N_BluetoothLE_02_00.gbl"), "radio");

            // Keeping 01_01 removes the older controller file, so the only controller version left
            // reads "1.01".
            service.DeleteOldFirmwareFile("N_Target_01_01.efi");

            var files = service.GetFirmwareFileInfo();
            Assert.Equal(new[] { FirmwareType.Bluetooth, FirmwareType.Controller }, files.Keys.OrderBy(t => t));
            Assert.Equal("1.01", files[FirmwareType.Controller].VersionString);
            // No bootloader file was written, so asking for that type throws.
            Assert.Throws<LocalFirmwareService.NoFirmwareAvailableException>(() => service.GetFirmwareFileInfo(FirmwareType.Bootloader));
        }

        [Fact]
        public async Task S3Versions_AreTheNewestPerTypeCachedWhileOnlineAndNoneOffline()
        {
            var listings = 0;
            // The keys include two controller versions and readme.txt, which is not a firmware
            // name.
            var keys = new[] { "N_Target_01_00.efi", "N_Target_01_02.efi", "N_BluetoothLE_02_00.gbl", "readme.txt" };
            // Every call except Dispose counts as a listing and returns all keys. Dispose returns
            // null.
            var s3 = Fake<IAmazonS3>.Of((method, args) =>
            {
                if (method.Name == nameof(IDisposable.Dispose))
                    return null;

                listings++;
                return Task.FromResult(new ListObjectsV2Response { S3Objects = keys.Select(k => new S3Object { Key = k, Size = 1 }).ToList() });
            });
            var service = new AwsS3FirmwareService(new TempFileService(), null, Fake<IFactory<IAmazonS3>>.Of((method, args) => s3), new TraceLog());

            var latest = await service.GetLatestFirmwareVersionsAsync();
            Assert.Equal(new[] { FirmwareType.Bluetooth, FirmwareType.Controller }, latest.Keys.OrderBy(t => t));
            // The controller entry is 1.02, the newest of the two, and readme.txt yields no entry.
            Assert.Equal("1.02", latest[FirmwareType.Controller].VersionString);

            await service.GetLatestFirmwareVersionsAsync();
            // The second call is answered from the cache, so the fake was listed only once.
            Assert.Equal(1, listings);

            // With NODEV2_OFFLINE set, the service returns an empty result. The variable is
            // process-wide, so it is cleared in the finally block.
            Environment.SetEnvironmentVariable("NODEV2_OFFLINE", "1");
            try
            {
                Assert.Empty(await service.GetLatestFirmwareVersionsAsync());
            }
            finally
            {
                Environment.SetEnvironmentVariable("NODEV2_OFFLINE", null);
            }
        }

        [Fact]
        public async Task S3Versions_AreListedOverPagesOfTenAndDownloadToThePhone()
        {
            var root = new TempFileService().Root;
            var bucket = Directory.CreateDirectory(Path.Combine(root, "nodev2firmwareupdates")).FullName;
            // Eight controller keys (01_00 to 01_07) plus five others make thirteen keys, more
            // than one page of ten. Finding all three newest files therefore needs the whole
            // listing.
            var keys = Enumerable.Range(0, 8).Select(i => $"N_Target_01_0{i}.efi")
                .Concat(new[] { "N_Bootloader_02_00.efi", "N_Bootloader_02_01.efi", "N_BluetoothLE_10_00.gbl", "N_BluetoothLE_10_01.gbl", "readme.txt" });
            foreach (var key in keys)
                File.WriteAllText(Path.Combine(bucket, key), key);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (S3Server.Start(root, port))
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", $"http://127.0.0.1:{port}");
                try
                {
                    var service = new AwsS3FirmwareService(new TempFileService(), new LocalFirmwareService(new TempFileService()), new AwsS3Factory(), new TraceLog());

                    var latest = await service.GetLatestFirmwareVersionsAsync();
                    Assert.Equal(new[] { "N_BluetoothLE_10_01.gbl", "N_Bootloader_02_01.efi", "N_Target_01_07.efi" }, latest.Values.Select(f => f.Filename).OrderBy(f => f));

                    var path = await service.DownloadFirmwareToPhoneAsync("N_Target_01_07.efi", CancellationToken.None);
                    Assert.Equal("N_Target_01_07.efi", File.ReadAllText(path));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", null);
                }
            }
        }
    }
}
