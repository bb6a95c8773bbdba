using System;
using System.ServiceProcess;
using System.Threading;
using Telrevex.Common.InterProcessComm;
using Telrevex.Common.NamedPipes;
using Telrevex.DataTypes;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using XmlStringSerializer = Telrevex.DataTypes.XmlStringSerializer;

namespace Tvsu.GenericPackageInstaller
{
    /// <summary>
    /// This installer will call SUService after SUService is deployed for updates installation
    /// </summary>
    public class ServiceInstaller : GenericPackageInstaller
    {
        /// <summary>
        /// This mutex is used for making only one service installer running at a time.
        /// </summary>
        private static Mutex seviceInstallerMutex;

        /// <summary>
        /// This event is used for communicating between SUService and Client. It is set by Client and wait by SUService
        /// </summary>
        private static EventWaitHandle extractEvent;

        /// <summary>
        /// Action type:install or rollback
        /// </summary>
        private InstallType actionType;

        private int output = Int32.MinValue;
        private string updateId = string.Empty;
        public ServiceInstaller(Update update, InstallType type)
            : base(update)
        {
            this.actionType = type;
            this.updateId = update.Id;
        }

        public override bool InstallUpdate(ref int iReturnCode)
        {
            bool result = false;
            IInterProcessConnection conn = null;
            try
            {
                //check if SUService is running, start because it may be stop by AIR
                Tools.StartService();

                // check if SUService is started, because this may be right after SUService starting
                WaitForService();

                // mutex for SUService, need to secure that only one update is installing by Service
                CreateServiceInstallerMutex();
                conn = new ClientPipeConnection("SUPipeServer", ".");
                conn.Connect();

                // generate request package xml, SU service will parse this and get some update info
                string request = XmlStringSerializer.Serialize(new SURequest(actionType, updateId));
                conn.Write(request);

                //wait untile SUservice finish extracting
                WaitForExtractEvent();
                progress = 75;

                string readBuf = conn.Read();
                if (!string.IsNullOrEmpty(readBuf))
                {
                    SUResponse response = XmlStringSerializer.Deserialize<SUResponse>(readBuf);
                    if (response != null)
                    {
                        //update the return code
                        iReturnCode = int.Parse(response.Data);
                        //if signature verify fail, add the update to failedUpdatesPackageExists
                        if (iReturnCode == 1000 && !EnvironmentManager.UpdatesSignatureFailed.Contains(updateId))
                        {
                            Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Add(updateId);
                        }
                        if (response.ResponseType == DataType.STRING)
                        {
                            TvsuLogger.Instance.Severe("SeriveInstaller install update got result(return code):" + response.Data);
                            result = response.IsInstallSuccess;
                            Environment.EnvironmentManager.Instance.IsInstallerExecuted = response.IsInstallerExecuted;
                        }
                        else
                        {
                            //current response is used for download result
                            Environment.EnvironmentManager.Instance.IsInstallerExecuted = false;

                        }

                    }
                    else
                    {
                        //previous response is return code
                        int code = Int32.Parse(readBuf);
                        TvsuLogger.Instance.Severe("Response from service can't be parse as SUResponse, try parse to int:" + code);
                    }
                }
                else
                {
                    TvsuLogger.Instance.Severe("Response from service is null or empty");
                }

                conn.Close();
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Severe("Error executing in SeriveInstaller", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
                ReleaseServiceInstallerMutex();
                progress = 100;
                Tools.StopService();
            }
            return result;
        }

        /// <summary>
        /// Create mutex for SUService
        /// </summary>
        private static void CreateServiceInstallerMutex()
        {
            try
            {
                bool isNew = false;
                seviceInstallerMutex = new Mutex(true, "SUServiceInstaller", out isNew);
                if (!isNew)
                {
                    seviceInstallerMutex.WaitOne();
                }
            }
            catch (Exception exception)
            {
                TvsuLogger.Instance.Severe("CreateServiceInstallerMutex exception:" + exception.Message);
            }
        }

        /// <summary>
        /// Release mutex for SUService
        /// </summary>
        private static void ReleaseServiceInstallerMutex()
        {
            try
            {
                if (seviceInstallerMutex != null)
                {
                    seviceInstallerMutex.ReleaseMutex();
                    seviceInstallerMutex = null;
                }
            }
            catch (Exception exception)
            {
                TvsuLogger.Instance.Severe("ReleaseServiceInstallerMutex exception:" + exception.Message);
            }
        }

        /// <summary>
        /// Wait for event from SUSerivce after SUservice finish extracting. Only unpreload installation has this event.
        /// </summary>
        private static void WaitForExtractEvent()
        {
            try
            {
                extractEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\InstallerExtracted");
                if (!extractEvent.WaitOne(new TimeSpan(0, 5, 0)))
                {
                    TvsuLogger.Instance.Severe("Extract event was not signaled, continue to read response");
                }
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Severe("CreateExtractInstallerMutex exception:" + e.Message);
            }
        }

        /// <summary>
        /// Wait for SUService to get into running status, otherwise client will timeout
        /// </summary>
        private static void WaitForService()
        {
            ServiceController controller = null;
            try
            {
                controller = new ServiceController("SUService", ".");
                controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 5, 0));
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Severe("Check SUService running exception:" + e.Message);
            }
            finally
            {
                if (controller != null)
                {
                    controller.Close();
                }
            }
        }
    }
}
