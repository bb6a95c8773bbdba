/*
 * Resolves a repository location to a concrete path, reads update descriptors from it and turns
 * them into Update objects stored on the session. The phases run in order PreProcess, Start,
 * PostProcess: PreProcess turns strRepLocation into shareName, Start connects to that share and
 * fills the descriptors field, and PostProcess converts descriptors into session.UpdateResponse.
 * Cancel only raises a flag; IsFinished checks it at many points in each phase and throws
 * UserCancelException once it is set. Progress is reported through an event built from the
 * database manager's static progress and the folder currently being searched.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Threading;

using Tvsu.Sdk.Event;

using Tvsu.Util.Log;

using Tvsu.Environment;

using Tvsu.Beans;


using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.Helpcenter.Quest;

using Tvsu.UNC_Authenticator;
using Telrevex.UNC_Authenticator;
using Tvsu.Engine.Process;
using Telrevex.LocalRepositoryDatabase;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Phases talk through fields: shareName is written by PreProcess and read by Start and
    /// PostProcess, and descriptors is written by Start and read by PostProcess, so calling them
    /// out of order leaves those fields unset.
    /// </summary>
    public class HelpCenterIndexRepositoryProcess : AbstractProcess
    {
        /// <summary>
        /// Used only for non-HTTPS locations: _Start connects through it and disconnects in its
        /// finally block.
        /// </summary>
        private IUncAuthenticator unc = new TvsuUNCAuthenticator();

        private string shareName;
        private Telrevex.Helpcenter.Quest.Descriptor[] descriptors;

        private static EnvironmentManager env = EnvironmentManager.Instance;
        private static TvsuLogger logger = TvsuLogger.Instance;

        private const string PROCESS_NAME = "HelpCenterIndexRepositoryProcess";
        private const string GROUP_PROCESS_NAME = "HelpCenterGroup";

        private const string DOUBLE_SLASH = "\\\\";
        /// <summary>
        /// Each update's LocalPath is a subfolder of this path named after the descriptor's parent
        /// folder; the trailing backslash lets names be appended directly.
        /// </summary>
        private static string TEMP_FOLDER = EnvironmentManager.GetAppDataFolder() + "sessionSE\\Repository\\";

        /// <summary>
        /// Set by Cancel and never reset, so once true every later IsFinished call throws.
        /// </summary>
        private bool finished = false;
        
        private string strRepLocation;

        /// <summary>
        /// Stay at -1 when the parameterless constructor is used; they are copied into each
        /// progress event to tell which repository of how many is in work.
        /// </summary>
        private int indexRep = -1;
        private int totalReps = -1;

        private searchingFolderDelegate sfolderDelegate;

        /// <summary>
        /// strLocation may begin with a %XMEDIA% or %ANYDRV% placeholder that PreProcess resolves
        /// to a drive; sfDelegate may be null.
        /// </summary>
        public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation, searchingFolderDelegate sfDelegate)
        {
            this.indexRep = nIndex;
            this.totalReps = nTotal;
            this.strRepLocation = strLocation;
            this.sfolderDelegate = sfDelegate;
        }

        /// <summary>
        /// Leaves the location and delegate unset and the counters at -1; Main uses this form.
        /// </summary>
        public HelpCenterIndexRepositoryProcess()
        {
        }

        /// <summary>
        /// A new event is built on every read, so each read snapshots the current database progress
        /// and searching folder.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                return new SearchLocalProcessEvent()
                {
                    Progress = LocalRepositoryDatabaseManager.Progress(),
                    ProcessName = this.processName,
                    GroupProcessName = GroupProcessName,
                    indexRep = this.indexRep,
                    totalReps = this.totalReps,
                    CurrentLocalRepository = this.strRepLocation,
                    CurrentSearchingFolder = RepositoryFolderSearch.CurrentSearchingFolder
                };
            }
        }

        public override void PreProcess()
        {
            // Checks before, between and after the steps let a cancel stop the phase at the next
            // checkpoint.
            IsFinished();
            try
            {
                LocalRepositoryDatabaseManager.Logger = logger.Logger;
                this.shareName = SearchLocalRepository(strRepLocation);
                logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_INFO, "'Share name' to use: " + shareName);

                IsFinished();
                if (sfolderDelegate != null)
                {
                    // The delegate is first called with null, then stored in a static field of
                    // RepositoryFolderSearch, so it is shared by all instances and keeps receiving
                    // folder reports during later searches.
                    sfolderDelegate(null);
                    RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
                }
            }
            catch (Exception eX)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_ERROR, "It wasn't possible to get the local repository share name, throwing exception...");

                // Every failure in the try block, including a UserCancelException from the check
                // before the delegate call, is wrapped here with the original as inner exception;
                // only the final check after the block throws the cancel exception unwrapped.
                throw new LocalRepositoryDatabaseException(eX.Message, eX);
            }
            IsFinished();
        }

        /// <summary>
        /// Returns the input unchanged unless it starts, ignoring case, with a placeholder; then it
        /// lists drives through WMI and returns the first drive path whose lookup yields at least
        /// one descriptor. Example: "%anydrv%\Repo" becomes "\REPO", and on drive "D:" the path
        /// tried and returned is "D:\REPO", so a resolved path is always upper case.
        /// </summary>
        protected string SearchLocalRepository(string strOriginalLocation)
        {
            String strNewLocation = strOriginalLocation;

            String strXMedia = "%XMEDIA%";
            String strAnyDrv = "%ANYDRV%";

            strOriginalLocation = strOriginalLocation.ToUpper();

            if (strOriginalLocation.StartsWith(strXMedia) || strOriginalLocation.StartsWith(strAnyDrv))
            {
                String strRepNoVar = strOriginalLocation;
                String strNewPathRep = null;

                // Replace removes every occurrence anywhere in the string, not only the leading
                // placeholder.
                strRepNoVar = strRepNoVar.Replace(strXMedia, "");
                strRepNoVar = strRepNoVar.Replace(strAnyDrv, "");

                bool bIsAnyDrv = strOriginalLocation.StartsWith(strAnyDrv);

                if (!bIsAnyDrv)
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_INFO, "The XMEDIA systrem variables is used, the application will start searching the local repository from all removable drives.");
                }
                else
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_INFO, "The ANYDRV systrem variables is used, the application will start searching the local repository from all drives.");
                }

                bool bLocalRepFound = false;

                /*
                 * DriveType:
                 * 0 - Unknown
                 * 2 - Removable drives
                 * 3 - Local disks
                 * 5 - CD-Rom
                 */

                bool bIsUsbDevice = false;
                // Allows one WMI service restart; a second ManagementException is rethrown.
                int nTriesOnWmi = 0;

                // Runs at most twice: the break after the drive loop ends it, and only the first
                // WMI failure loops again.
                while (true)
                {
                    try
                    {
                        ManagementObjectSearcher driveGroup = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5"));


                        foreach (ManagementObject d in driveGroup.Get())
                        {
                            bIsUsbDevice = false;

                            string strDevID = d["DeviceID"].ToString().Trim();

                            if (strDevID.Length == 0)
                            {
                                /*the current drive it's not a valid one because there is no
                                 * device id.
                                 */

                                continue;
                            }

                            // For a local disk the logical disk is followed to its partitions and
                            // then to their physical disks; the drive counts as external if any
                            // disk reports interface type USB or 1394.
                            if (d["DriveType"].ToString() == "3")
                            {
                                // If the supossed device is a local hard drive we need to know if it is a USB device
                                ManagementObjectSearcher partitionGroup = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + d["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                                foreach (ManagementObject partition in partitionGroup.Get())
                                {
                                    ManagementObjectSearcher diskGroup = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                                    foreach (ManagementObject disk in diskGroup.Get())
                                    {
                                        // a USB device is detected by asking for the interface type at the disk drive
                                        if (disk["InterfaceType"].ToString().ToUpper() == "USB" || disk["InterfaceType"].ToString().ToUpper() == "1394"/*Firewire*/)
                                        {
                                            bIsUsbDevice = true;
                                            break;
                                        }
                                    }
                                    if (bIsUsbDevice)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                /*if the current device is not a local disk
                                 * it must be a removable drive or a CD-Rom.
                                 */
                                bIsUsbDevice = true;
                            }


                            try
                            {
                                // Under %ANYDRV% every listed drive is tried; under %XMEDIA% only
                                // removable drives, CD-ROMs and USB or 1394 attached local disks
                                // are.
                                if (bIsAnyDrv | bIsUsbDevice)
                                {
                                    strNewPathRep = strDevID + strRepNoVar;

                                    // Any exception for one drive, such as a missing repository
                                    // there, is swallowed so the search moves on to the next
                                    // drive.
                                    Descriptor[] repDescriptors = LocalRepositoryDatabaseManager.GetDescriptors(
                                    strNewPathRep, null, null, null, null, true);

                                    if ((repDescriptors != null) && (repDescriptors.Length > 0))
                                    {
                                        bLocalRepFound = true;
                                        // This break leaves only the drive loop; the break after
                                        // the catch then leaves the retry loop.
                                        break;
                                    }
                                }
                            }
                            catch (Exception exNoDriveFile)
                            { }

                        }
                    }
                    catch (ManagementException mExcp)
                    {
                        // After restarting WMI the whole enumeration starts again from the first
                        // drive, with the drive state reset for each drive.
                        if (nTriesOnWmi < 1)
                        {
                            nTriesOnWmi++;                            
                            Tvsu.Util.Tools.RestartWMIService();

                            continue;//try again...
                        }
                        throw mExcp;
                    }
                    
                    break;
                }

                if (bLocalRepFound)
                {
                    strNewLocation = strNewPathRep;
                }
                else
                {
                    // The text depends only on whether the location began with %XMEDIA%; the
                    // exception reaches PreProcess, which wraps it again.
                    string strMessageExp = (strOriginalLocation.StartsWith(strXMedia)) ? "All removable disks " : "All local disks ";
                    strMessageExp += "didn't have the valid local repository, " +
                        " an exception is going to be thrown";

                    logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_ERROR, strMessageExp);

                    throw new LocalRepositoryDatabaseException(strMessageExp);
                }
            }

            return strNewLocation;
        }        

        /// <summary>
        /// Builds one Update per descriptor; with null or empty descriptors the session still
        /// receives an empty list rather than keeping an older one.
        /// </summary>
        public override void PostProcess()
        {
            IsFinished();

            ArrayList updateList = new ArrayList();

            // Get updates from the descriptors

            if (this.descriptors == null || this.descriptors.Length == 0)
            {
                session.UpdateResponse = updateList;

                return;
            }

            for (int i = 0; i < this.descriptors.Length; i++)
            {
                IsFinished();

                Update updateAux = new Update(RepositoryTypes.LOCAL);

                Descriptor descriptor = this.descriptors[i];

                try
                {
                    String shareLocation;

                    // One trailing slash or backslash is removed so the share can be joined with
                    // the descriptor's folder part.
                    shareLocation = this.shareName.EndsWith(@"\") || this.shareName.EndsWith(@"/") ? this.shareName.Substring(0, this.shareName.Length - 1) : this.shareName;

                    if (!string.IsNullOrWhiteSpace(descriptor.ServerUrl))
                    {
                        updateAux.ServerURL = descriptor.ServerUrl;
                    }
                    else
                    {
                        // Without a ServerUrl, the folder part of Url up to and including its last
                        // backslash is appended: share "\\srv\rep", Url "\pkg1\pkg1.xml" gives
                        // "\\srv\rep\pkg1\". A Url without a backslash gives just the share.
                        updateAux.ServerURL = shareLocation + descriptor.Url.Substring(0, descriptor.Url.LastIndexOf(@"\") + 1);
                    }
                    updateAux.FileName = descriptor.FileName;
                    updateAux.RepositoryLocation = this.strRepLocation;

                    String[] urlToken = descriptor.Url.Split('\\');
                    int urlTokenLength = urlToken.Length;
                    // Takes the second-to-last backslash segment: "\pkg1\pkg1.xml" gives
                    // TEMP_FOLDER + "pkg1\". A Url with no backslash has one token, so the index
                    // is -1 and the catch below skips that descriptor.
                    updateAux.LocalPath = TEMP_FOLDER + urlToken[urlTokenLength - 2] + @"\";

                    logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_TRACE, "Update info-> Url:" + updateAux.ServerURL + ", File name: " + updateAux.FileName + " ,Local path: " + updateAux.LocalPath);

                    // The flag is cleared only when the descriptor's value matches "NotDisplay";
                    // otherwise the Update keeps its own default.
                    if (Telrevex.Util.StringUtilities.Compare("NotDisplay", descriptor.DisplayLicense, true))
                    {
                        updateAux.DisplayLicense = false;
                    }

                    updateList.Add(updateAux);
                }
                catch (Exception e)
                {
                    // A failing descriptor is logged and left out of the list; the cancel check at
                    // the top of the loop sits outside this try, so a cancel still ends the phase.
                    logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_ERROR, "An error occured while processing the current update-> " + (updateAux.ServerURL + updateAux.FileName), e);

                    continue;
                }
            }
            IsFinished();

            session.UpdateResponse = updateList;
        }

        /// <summary>
        /// Wraps _Start in cancel checks so a cancel raised during the fetch is seen before
        /// PostProcess runs.
        /// </summary>
        public override void Start()
        {
            IsFinished();
            this._Start();
            IsFinished();
        }

        /// <summary>
        /// An empty or blank shareName is turned into ConnectionFailureException; every exception
        /// is logged and rethrown to the caller.
        /// </summary>
        private void _Start()
        {
            bool httpsLocation = false;

            try
            {
                if (this.shareName.Trim() != string.Empty)
                {
                    IsFinished();

                    // A location starting with HTTPS, in any case, skips the UNC connect and
                    // disconnect and instead configures the HTTPS downloader.
                    if (this.shareName.ToUpper().StartsWith("HTTPS"))
                        httpsLocation = true;

                    if (!httpsLocation)
                    {
                        unc.Connect(this.shareName);
                    }
                    
                    // To invoke egather.exe
                    Thread thread = new Thread(new ThreadStart(LaunchEgather));
                    IsFinished();
                    thread.Name = "Tvsu.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
                    // The thread is started and not joined, so LaunchEgather runs alongside the
                    // descriptor fetch and may still be running when this method returns.
                    thread.Start();
                    IsFinished();

                    LocalRepositoryDatabaseManager.Logger = logger.Logger;

                    if (httpsLocation)
                        LocalRepositoryDatabaseManager.SetHttpsFileDownloaderHelloSetting(int.Parse(env.HTTPSHelloBlockSize), int.Parse(env.HTTPSHelloRetryLimit), int.Parse(env.HTTPSHelloRetryWaitTime), new Tvsu.ConnectionSettings.ConnectionSettings());

                    // A five-character MTM is passed whole, any other length is cut to its first
                    // four characters: "ABCD12" becomes "ABCD"; fewer than four characters makes
                    // Substring throw.
                    if (env.MTM.Length == 5)
                    {
                        this.descriptors = LocalRepositoryDatabaseManager.GetDescriptors(this.shareName, env.MTM, env.QOS, env.QOSLang, "");
                    }
                    else
                    {
                        this.descriptors = LocalRepositoryDatabaseManager.GetDescriptors(this.shareName, env.MTM.Substring(0, 4), env.QOS, env.QOSLang, "");
                    }
                    IsFinished();
                }
                else
                {
                    throw new Telrevex.UNC_Authenticator.ConnectionFailureException("An empty string was provided for the repository location, it is not possible to connect to such share");
                }
            }
            catch (Exception e)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_ERROR, "An enception ocurred while getting the candidate updates list from the local repository");

                throw e;
            }
            finally
            {
                // httpsLocation is still false when the failure happens before the HTTPS check,
                // such as an empty share name, so Disconnect runs then as well, even though
                // Connect was never reached.
                if (!httpsLocation)
                {
                    unc.Disconnect();
                }
            }
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }

        /// <summary>
        /// Reads the EgatherManager.Egather property on the background thread; exceptions are
        /// logged with their message and not rethrown, so they never reach _Start.
        /// </summary>
        private void LaunchEgather()
        {
            logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_INFO, "Launching Egather");

            try
            {
                Tvsu.Egather.EgatherParser egatherObj = Tvsu.Egather.EgatherManager.Egather;
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.TELREVEX_ERROR, "HelpCenterIndexRepositoryProcess: Launching Egather in LaunchEgather, ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Does not interrupt a call in progress; the running phase stops at its next IsFinished
        /// check.
        /// </summary>
        public override void Cancel()
        {
            this.finished = true;
        }

        private void IsFinished()
        {
            if (finished)
            {
                throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
            }
        }

        /// <summary>
        /// Runs the three phases in their required order on a fresh Session with the parameterless
        /// constructor, then waits for a line of console input.
        /// </summary>
        public static void Main()
        {
            HelpCenterIndexRepositoryProcess hcirp = new HelpCenterIndexRepositoryProcess();
            hcirp.session = new Session();
            hcirp.PreProcess();
            hcirp.Start();
            hcirp.PostProcess();

            Console.ReadLine();
        }
    }

    /// <summary>
    /// Offers the three usual Exception constructors; nothing in this class throws it.
    /// </summary>
    public class HelpCenterInvalidServerException : Exception
    {
        public HelpCenterInvalidServerException()
            : base()
        {
        }

        public HelpCenterInvalidServerException(string msg)
            : base(msg)
        { }

        public HelpCenterInvalidServerException(string msg, Exception inner)
            : base(msg, inner)
        { }
    }
}
