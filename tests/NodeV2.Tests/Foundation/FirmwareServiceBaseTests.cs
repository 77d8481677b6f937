/*
 * Checks FirmwareServiceBase's reading of firmware file names through Probe, a subclass that
 * exposes two of its protected methods. The cases show the type taken from the word after "Node_"
 * and the version from two two-digit groups before an .efi or .gbl extension. Names that break
 * that form give no version info, and FindLatestVersion keeps only files of the asked type that
 * have a version.
 */
using System.Linq;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using Xunit;

namespace NodeV2.Tests.Foundation
{
    public class FirmwareServiceBaseTests
    {
        private class Probe : FirmwareServiceBase
        {
            public FirmwareType TypeOf(string name) => GetFirmwareTypeFromFilename(name);

            /// <summary>
            /// Each name becomes a FirmwareFileInfo typed by the same parser, so FindLatestVersion
            /// sees the types the service itself would give.
            /// </summary>
            public FirmwareFileInfo Latest(FirmwareType type, params string[] names) =>
                FindLatestVersion(type, names.Select(n => new FirmwareFileInfo { Filename = n, Type = TypeOf(n) }));
        }

        [Theory]
        [InlineData("Node_Target_01_05.efi", FirmwareType.Controller)]
        [InlineData("Node_Bootloader_01_00.efi", FirmwareType.Bootloader)]
        [InlineData("Node_BluetoothLE_02_10.gbl", FirmwareType.Bluetooth)]
        [InlineData("Node_Other_01_00.efi", FirmwareType.Unknown)]
        public void TypeComesFromTheFileName(string name, FirmwareType expected)
        {
            Assert.Equal(expected, new Probe().TypeOf(name));
        }

        [Theory]
        [InlineData("Node_Target_01_05.efi", 1.05, "1.05")]
        [InlineData("Node_Target_12_30.gbl", 12.3, "12.30")]
        [InlineData("Node_Target_1_5.efi", null, null)]
        [InlineData("Node_Target_01_05.bin", null, null)]
        public void VersionIsParsedFromTheName(string name, double? version, string versionString)
        {
            var info = new Probe().GetVersionInfo(new FirmwareFileInfo { Filename = name });
            Assert.Equal(version, info?.Version);
            Assert.Equal(versionString, info?.VersionString);
        }

        [Fact]
        public void LatestPerType_DropsNamesWithoutAVersion()
        {
            var probe = new Probe();
            var latest = probe.Latest(FirmwareType.Controller,
                "Node_Target_01_05.efi", "Node_Target_02_01.efi", "Node_Target_new.efi", "Node_Bootloader_09_00.efi");
            Assert.Equal("Node_Target_02_01.efi", latest.Filename);
            // The only Bluetooth candidate has no version, so nothing is found.
            Assert.Null(probe.Latest(FirmwareType.Bluetooth, "Node_Target_01_05.efi", "Node_BluetoothLE.gbl"));
        }
    }
}
