/*
 * Downloaded controller log with its count and entries.
 */
using System.Collections.Generic;

namespace NodeV2.Service.Interface
{
    public class Logs
    {
        public int Count { get; set; }
        public List<LogEntry> Log { get; set; }
    }
}
