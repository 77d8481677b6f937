/*
 * Starts a repeating Xamarin.Forms device timer that calls the callback once each period until the
 * callback returns false.
 */
using System;
using NodeV2.Service.Interface;
using Xamarin.Forms;

namespace NodeV2.Services
{
    public class TimerService : ITimerService
    {
        public void StartTimer(TimeSpan period, Func<bool> periodicCallback)
        {
            Device.StartTimer(period, periodicCallback);
        }
    }
}
