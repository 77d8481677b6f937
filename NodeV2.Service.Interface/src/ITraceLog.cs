/*
 * Declares two logging calls, each taking an exception and a message: one for errors, one for
 * warnings.
 */
using System;
using System.Collections.Generic;

namespace NodeV2.Service.Interface
{
    public interface ITraceLog
    {
        void LogError(Exception ex, string message);
        /// <summary>
        /// Warnings may also carry an optional string dictionary of extra data, which defaults to
        /// null.
        /// </summary>
        void LogWarning(Exception ex, string message, Dictionary<string, string> dictionary = null);
    }
}
