// Stands in for the vendor's ETWLib (System Update's Event Tracing for Windows provider): Init registers the
// provider, LogMessage writes one event; here the events go to the "SystemUpdate" trace source.
using System;
using System.Diagnostics;

namespace Tvsu.ETW
{
    public class ETWLib
    {
        private TraceSource provider;

        public void Init()
        {
            provider = new TraceSource("SystemUpdate", SourceLevels.Information);
        }

        public void LogMessage(string message)
        {
            if (provider == null)
                throw new InvalidOperationException("The event provider is not registered: call Init first.");
            provider.TraceEvent(TraceEventType.Information, 0, message);
            provider.Flush();
        }
    }
}
