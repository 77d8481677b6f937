/*
 * Implements ISleeper by awaiting Task.Delay for the requested span.
 */
using System;
using System.Threading.Tasks;
using NodeV2.Service.Interface;

namespace NodeV2.Utilities
{
    public class RealSleeper : ISleeper
    {
        public async Task SleepAsync(TimeSpan time)
        {
            await Task.Delay(time);
        }
    }
}
