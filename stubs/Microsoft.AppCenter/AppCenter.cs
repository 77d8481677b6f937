// Stands in for Microsoft.AppCenter.AppCenter (the App Center SDK core): no service is reached here,
// Start only writes to Trace which services it would start.
using System;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Trace.WriteLine("AppCenter.Start " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}
