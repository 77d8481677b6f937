/*
 * Builds an in-memory alert list with one entry per device, numbered from 1, and returns it as an
 * already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Services
{

    public class MockAlertsService : IAlertsService
    {
        public Task<List<AlertViewModel>> GetAlertsAsync(int numberOfDevices = 4)
        {
            var alerts = new List<AlertViewModel>();
            for (var i = 1; i < numberOfDevices + 1; i++)
            {
                // Integer division spaces the dates: device 1 gets today, devices 2 and 3
                // yesterday, device 4 two days back; device 5 would be named "NODE 0005".
                var day = i / 2;
                var deviceguid = $"00000000-0000-0000-0000-000000000{i:D3}";
                alerts.Add(new AlertViewModel
                {
                    Date = DateTime.Today.Subtract(TimeSpan.FromDays(day)),
                    DeviceName = $"NODE 0{i:D3}",
                    DeviceId = Guid.Parse(deviceguid)
                });
            }

            return Task.FromResult(alerts);
        }
    }
}
