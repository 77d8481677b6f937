/*
 * Routes warnings to trace output and App Center analytics events, and errors to trace output and
 * App Center crash reports, each tagged with the message and the local time. Warning properties
 * are split into chunks first because of the per-value length limit.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NodeV2.Service.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace NodeV2.Services
{
    public class TraceLog : ITraceLog
    {
        public void LogWarning(Exception ex, string message, Dictionary<string, string> dictionary = null)
        {
            // Adds three keys to the caller's dictionary in place; if it already holds Exception,
            // Message or Date, Add throws.
            dictionary ??= new();
            dictionary.Add("Exception", ex.ToString());
            dictionary.Add("Message", message);
            dictionary.Add("Date", DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"));

            dictionary = BreakPropertiesIntoMaxLengthStrings(dictionary);
            Trace.TraceWarning(message);
            Analytics.TrackEvent("Warning", dictionary);
        }

        public void LogError(Exception ex, string message)
        {
            Trace.TraceError(message);
            Crashes.TrackError(ex, new Dictionary<string, string> {
                { "Message", message },
                { "Date", DateTime.Now.ToString("MM/dd/yyyy HH:mm tt") }
            });
        }

        /// <summary>
        /// Every key gains a numeric suffix and null values are dropped. A 300-character Message
        /// becomes Message0 and Message1 with 125 characters each, plus Message2 with 50. A short
        /// Date becomes Date0.
        /// </summary>
        internal static Dictionary<string, string> BreakPropertiesIntoMaxLengthStrings(Dictionary<string, string> dictionary)
        {
            var newProperties = new Dictionary<string, string>();

            #region AppCenter is throwing exception if a string is too long 

            const int maxPropertyLength = 125;

            foreach (var item in dictionary)
            {
                var i = 0;
                var val = item.Value;
                if (val == null)
                    continue;
                while (val.Length > maxPropertyLength)
                {
                    var key = val.Substring(0, maxPropertyLength);
                    var value = val.Substring(maxPropertyLength, (val.Length - maxPropertyLength));
                    newProperties.Add(item.Key + i.ToString(), key);
                    val = value;
                    i++;
                }
                newProperties.Add(item.Key + i.ToString(), val);

            }
            #endregion

            return newProperties;
        }
    }
}
