/*
 * Bluetooth service and characteristic identifiers matched against a controller's GATT table, so a
 * wrong value means the item is not found. Services group characteristics, and most features pair
 * a request characteristic with a response one. The Bluetooth OTA service instead uses control and
 * data characteristics.
 */
namespace NodeV2.Services.BLE
{
    using System;

    public static class BleGuids
    {
        #region Services

        public static readonly Guid MessageService = new Guid("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid ControllerFirmwareService = Guid.Parse("0031f62c-b837-11e7-abc4-cec278b6b50a");
        public static readonly Guid PinService = Guid.Parse("0ed3e3d3-8cd8-4f29-8fec-a7d3a2c5443e");
        public static readonly Guid BootloaderFirmwareService = Guid.Parse("3595f2c9-f57c-429c-ae01-185ef51d4020");
        /// <summary>
        /// Upper-case text parses to the same Guid as lower-case, since Guid parsing ignores case,
        /// so the mixed styles here compare equal.
        /// </summary>
        public static readonly Guid BluetoothOtaFirmwareService = Guid.Parse("1D14D6EE-FD63-4FA1-BFA4-8F47B42119F0");

        #endregion

        #region Characteristics

        public static readonly Guid MessageRequestCharacteristic = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid MessageResponseCharacteristic = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid ControllerFirmwareRequestCharacteristic = Guid.Parse("6d9e1460-b82e-11e7-abc4-cec278b6b50a");
        public static readonly Guid ControllerFirmwareResponseCharacteristic = Guid.Parse("41a87e7b-c3a9-4abb-a869-a139ac129b0d");
        public static readonly Guid BootloaderFirmwareRequestCharacteristic = Guid.Parse("639b5b38-728d-4d48-830a-22e1c79d7e64");
        public static readonly Guid BootloaderFirmwareResponseCharacteristic = Guid.Parse("04498679-8822-40c6-b32a-ba1aedc8dd44");
        /// <summary>
        /// The PIN service has a single characteristic rather than a request and response pair.
        /// </summary>
        public static readonly Guid PinServiceCharacteristic = Guid.Parse("4c9dbe52-3566-4dfc-a299-4ea1353970e2");
        public static readonly Guid BluetoothOtaControlCharacteristic = Guid.Parse("F7BF3564-FB6D-4E53-88A4-5E37E0326063");
        public static readonly Guid BluetoothOtaDataCharacteristic = Guid.Parse("984227F3-34FC-4045-A5D0-2C581F81A153");

        #endregion
    }
}
