/*
 * Contract that holds a device's Connection and its last known CommandModel, and reads or updates
 * them. Each call takes an optional timeout, and login defaults to passcode "0".
 */
using System;
using System.Threading.Tasks;

namespace NodeV2.Service.Interface
{
    public interface IDeviceStateManager
    {
        Task<bool?> LoginUsingPinAsync(string passcode = "0", TimeSpan? timeout = null);
        Task ReadAllAsync(TimeSpan? timeout = null);

        // Reads a specific station or program
        Task ReadPartAsync<T>(object command, TimeSpan? timeout = null);
        Task UpdateAsync(object command, TimeSpan? timeout = null);
        Task SetPinAsync(string passcode, TimeSpan? timeout = null);
        void DeviceDisconnected();

        Connection Connection { get; set; }

        CommandModel Current { get; set; }
    }
}
