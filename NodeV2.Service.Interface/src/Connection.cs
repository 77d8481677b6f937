/*
 * Result of a connect attempt: the success flag, the peripheral reached and the communication
 * object to use with it.
 */
namespace NodeV2.Service.Interface
{
    public class Connection
    {
        public bool IsSuccessful { get; set; }

        public PeripheralDevice Device { get; set; }

        public IDeviceCommunication DeviceCommunication { get; set; }
    }
}
