// Stands in for the vendor library Evritra.Tools.Logging: writes formatted log lines to the trace listeners.
using System;
using System.Diagnostics;

namespace Evritra.Tools.Logging
{
    public static class Logger
    {
        public enum LogSeverity
        {
            Information
        }

        public static void Log(LogSeverity severity, string format, params object[] args)
        {
            string message;
            try
            {
                message = string.Format(format, args);
            }
            catch (FormatException)
            {
                message = format + " " + string.Join(" ", args);
            }
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + message, severity.ToString());
        }
    }
}
