/*
 * Byte-sized message type codes, numbered explicitly from zero to four.
 */
namespace NodeV2.Services.BLE
{
    public enum FirmwareMessageType : byte
    {
        None = 0,
        Initial = 1,
        Data = 2,
        Last = 3,
        Flash = 4
    }
}
