// Stands in for System.ServiceProcess.ServiceControllerStatus (the states of the service control manager stand-in).
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4
    }
}
