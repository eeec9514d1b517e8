using System;
using System.Diagnostics;

namespace Leap.Timesheet.Common
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes the message and the exception to <see cref="Trace"/> as an error, so that the
        /// trace listeners of the host program receive them.
        /// </summary>
        /// <param name="message">What failed.</param>
        /// <param name="ex">The exception that was caught.</param>
        public static void LogError(string message, Exception ex)
        {
            Trace.TraceError("{0} {1}", message, ex);
        }
    }
}
