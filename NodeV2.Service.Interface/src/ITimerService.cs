/*
 * Declares starting a timer that calls a bool-returning callback once per period.
 */
using System;

namespace NodeV2.Service.Interface
{
    public interface ITimerService
    {
        void StartTimer(TimeSpan period, Func<bool> periodicCallback);
    }
}
