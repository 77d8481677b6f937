/*
 * Defines the alert kinds and an asynchronous fetch of alert view models; numberOfDevices defaults
 * to 4 when omitted.
 */
using System.Threading.Tasks;
using System.Collections.Generic;


namespace NodeV2.ViewModels.Services
{
    public enum AlertType 
    {
        BatteryChangeAlert,
        FirmwareUpdateAlert,
        ScheduleUpdateAlert
    }

    public interface IAlertsService
    {
        Task<List<AlertViewModel>> GetAlertsAsync(int numberOfDevices = 4);
    }
}
