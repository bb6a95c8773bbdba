/*
 * Declares the event contract for progress and process names, plus an exception-reporting
 * callback.
 */
using System.Security.Principal;
using System;

namespace Tvsu.Sdk.Event
{
    public interface IEvent
    {
        int Progress { get;set; }
        string ProcessName { get; set; }
        string GroupProcessName { get; set; }
    }
}

namespace Tvsu.Sdk
{
    public delegate void showErrMsgDelegate(Exception e);
}
