/*
 * Attaches a Plugin.BluetoothLE device to a peripheral device record.
 */
using NodeV2.Service.Interface;

namespace NodeV2.Services.AcrReactiveBle
{
    public class AcrReactiveBlePeripheralDevice : PeripheralDevice
    {
        /// <summary>
        /// Readable and settable only within this assembly.
        /// </summary>
        internal Plugin.BluetoothLE.IDevice Device { get; set; }
    }
}
