/*
 * Start time, station and run time of the controller's most recent run.
 */
namespace NodeV2.Service.Interface
{
    public class LastRun
    {
        public long StartTime { get; set; }

        public int Station { get; set; }

        public int RunTime { get; set; }
    }
}
