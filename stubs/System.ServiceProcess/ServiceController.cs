// Stands in for the Windows service control manager behind System.ServiceProcess.ServiceController.
// Services are kept in a store folder (SYSTEMUPDATE_SCM_DIR, else <temp>/SystemUpdate.Services): one file a
// service, named after it in lower case, holding its status (and, for a running service process, its pid on the
// next line: a service whose process is gone is Stopped). The SUService, installUtil and sc stand-ins
// (stubs/SUService) write the same files.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private readonly string serviceName;

        public ServiceController(string name) : this(name, ".")
        {
        }

        public ServiceController(string name, string machineName)
        {
            serviceName = name;
        }

        public static string StoreFolder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("SYSTEMUPDATE_SCM_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "SystemUpdate.Services") : folder;
            }
        }

        private string StateFile
        {
            get { return Path.Combine(StoreFolder, serviceName.ToLowerInvariant()); }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(StateFile))
                    throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
                string[] state = File.ReadAllLines(StateFile);
                var status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), state[0].Trim());
                return status == ServiceControllerStatus.Running && state.Length > 1 && !IsAlive(int.Parse(state[1]))
                    ? ServiceControllerStatus.Stopped : status;
            }
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>No service handle can be had from the stand-in: the handle is invalid, so Win32 queries on it fail.</summary>
        public SafeHandle ServiceHandle
        {
            get { return new Microsoft.Win32.SafeHandles.SafeWaitHandle(IntPtr.Zero, false); }
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Running)
                File.WriteAllText(StateFile, ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new System.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
