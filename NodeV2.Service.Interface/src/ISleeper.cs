/*
 * Declares an awaitable delay that lasts for a given time span.
 */
using System;
using System.Threading.Tasks;

namespace NodeV2.Service.Interface
{
    public interface ISleeper
    {
        Task SleepAsync(TimeSpan time);
    }
}
