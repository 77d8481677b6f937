/*
 * Kinds of firmware a device carries, with Unknown as the default value.
 */
namespace NodeV2.Service.Interface
{
    public enum FirmwareType
    {
        Unknown,
        Bootloader,
        Bluetooth,
        Controller
    }
}
