/*
 * Carries one flag, IsConnect, about reconnecting to a device.
 */
namespace NodeV2.Service.Interface
{
    public class ReConnectToDevice
    {
        public bool IsConnect { get; set; }
    }
}
