/*
 * One controller log record: a time value and a list of integer event values.
 */
using System.Collections.Generic;

namespace NodeV2.Service.Interface
{
    public class LogEntry
    {
        public long Time { get; set; }
        public List<int> Event { get; set; }
    }
}
