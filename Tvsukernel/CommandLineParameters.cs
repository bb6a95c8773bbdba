/*
 * Runs the updater from command-line arguments. The first argument picks one of three paths: an
 * eService path driven by XML files in the session folder, a resume path for a persisted scheduled
 * task list, or the flag-driven path. On the flag path ValidateArguments must run first, because
 * it fills and uppercases searchMode and notifyMethod, which the filters and switches compare with
 * the uppercase constants. The static updates array carries the work: the search fills it, filters
 * narrow it, and the list, download or two-round install steps replace it with results that carry
 * statuses. Reboot and failure flags gathered along the way pick the balloon, dialog or restart
 * that follows.
 */
using Common.telrevex_util;
using Evritra.CertificateValidation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Engine.Process;
using Tvsu.Environment;
using Tvsu.Gur;
using Tvsu.Sdk;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util;
using Tvsu.Util.Log;
using Telrevex.ConnectionSettings;
using Telrevex.Notification;
using Telrevex.Util;
using Telrevex.XmlHelp;
using Telrevex.XmlPackageProcessor;
using Tvsu.UpdateHistory;
using Tvsu.Coreq;
using Tvsu.Nls;
using Telrevex.FileDownloader;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;

namespace Tvsukernel
{
    /// <summary>
    /// Class created to manage all the features provided by the Command Line Parameters
    /// </summary>
    public class CommandLineParameters
    {
        /// <summary>
        /// Static handle to the SDK singleton. It is assigned in SearchForUpdates, in the eService
        /// entry and in the pending-task path. The exit paths test it for null because some of them
        /// can run before any of those assignments.
        /// </summary>
        private static SuSdk sdk = null;
        /// <summary>
        /// Shared working set of updates that each stage reads and then replaces. The search fills
        /// it, FilterUpdates and the type filters narrow it, and the install calls swap in their
        /// returned arrays. The balloon, dialogs and GUI read whatever it holds at that moment.
        /// Being static, it is shared by every instance of the class.
        /// </summary>
        private static Tvsu.Beans.Update[] updates = null;

        #region Class attributes
        /// <summary>
        /// Re-entry guard for NotifyIcon_Click. While ShowUpdates shows its modal dialogs, further
        /// icon or balloon clicks on the same thread are ignored instead of opening a second
        /// dialog.
        /// </summary>
        private static Boolean iconClicked = false;
        /// <summary>
        /// Reset to true at the start of the flag path and cleared only when the LIST action finds
        /// at least one update.
        /// </summary>
        private static bool bDeleteSession = true;
        /// <summary>
        /// Set when the search throws RestartNeededException and Tools.NewEULAAccepted returns
        /// false. LaunchBallon then shows the list text. An icon click then shows the terms
        /// message, records acceptance in the registry on OK and restarts the application, instead
        /// of opening the update list.
        /// </summary>
        private static bool bUTSTrayPrompt = false;

        /// <summary>
        /// Value given after -search. It is accepted as C, R or A in any case and uppercased at the
        /// end of ValidateArguments, so the switch in FilterUpdatebySeverity matches the constants
        /// exactly.
        /// </summary>
        private string searchMode;
        /// <summary>
        /// Value given after -action (LIST, DOWNLOAD or INSTALL), uppercased by ValidateArguments.
        /// It is compared with == and switch against the constants, so it must be normalized before
        /// any filter or action step runs. GetSchedulerParam also overwrites it.
        /// </summary>
        private string notifyMethod;
        private TvsuLogger tvsuLogger = TvsuLogger.Instance;
        /// <summary>
        /// Persistent task list for scheduled runs. The flag path creates and updates it in
        /// schedule mode, and the PENDINGTASK path reads its stage and pending ids to resume
        /// installation.
        /// </summary>
        private Tvsu.Engine.UpdateTaskListDataBase updatetaskdb = Tvsu.Engine.UpdateTaskListDataBase.Instance;

        /// <summary>
        /// Result file path for the eService run, set per request (search results or install
        /// results). It is mirrored into the matching XmlHelp static so both write to the same
        /// file.
        /// </summary>
        private static string strXmlFileForEService = "";
        private static string strProgressFileForEService = "";
        private static string strPackageToInstallForEService = "";
        /// <summary>
        /// Root element name used when the eService result document is created.
        /// LogSearchResultForEService switches it to Packages before creating the search result
        /// file.
        /// </summary>
        private static string strXmlFileRootNodeName = "root";
        /// <summary>
        /// Predicate that FilterUpdates applies to each update; true keeps the update and false
        /// drops it.
        /// </summary>
        public delegate bool FilterUpdate(Tvsu.Beans.Update up);

        /// <summary>
        /// Ordered predicate list that FilterUpdates runs with a short-circuit AND. The constructor
        /// seeds it with the severity filter and then the status filter, and SetFilterMethods
        /// appends further ones after them.
        /// </summary>
        public ArrayList FilterUpdateFuncs;
        public bool IsLoginSchedule;
        public bool IsWeeklySchedule;
        /// <summary>
        /// Set by -schtask. It turns on task-list bookkeeping, saving search results to the
        /// secondary database, the stricter Recommended rule in FilterUpdatebySeverity and the auto
        /// metric launch mode.
        /// </summary>
        public bool IsSchedule;

        /// <summary>
        /// SaveDatabase serializes to the temporary name first and only then replaces this file, so
        /// a failed serialization leaves the previous file in place.
        /// </summary>
        private const string dbFile = "updateseservice.ser";
        private const string dbFileTemp = "updateseservice_temp.ser";
        /// <summary>
        /// Session folder under the app data folder, evaluated once at construction. It holds the
        /// serialized eService database and sits beside the XML files that the eService path reads
        /// and writes.
        /// </summary>
        private string dbDirectory = EnvironmentManager.GetAppDataFolder() + "sessionSE\\";
        /// <summary>
        /// Scratch maps reused for each package in LogSearchResultForEService: propertyList becomes
        /// the element attributes and childnodeList the child elements. Both are cleared per
        /// package so entries do not carry over from the previous one.
        /// </summary>
        private Dictionary<string, string> childnodeList = new Dictionary<string, string>();
        private Dictionary<string, string> propertyList = new Dictionary<string, string>();

        public static string StrXmlFileForEService
        {
            get { return strXmlFileForEService; }
        }

        /// <summary>
        /// Writable so that LogSearchResultForEService can switch the root name before creating the
        /// search result document.
        /// </summary>
        public static string StrXmlFileRootNodeName
        {
            get { return strXmlFileRootNodeName; }
            set { strXmlFileRootNodeName = value; }
        }

        public static string StrProgressFileForEService
        {
            get { return strProgressFileForEService; }
        }

        #region Command line parameters

        /// <summary>
        /// Flags and their values are matched case-insensitively after trimming. A flag that takes
        /// a value consumes the next argument, and ValidateArguments rejects the command when that
        /// value is not in the allowed set.
        /// </summary>
        private const string SEARCH = "-search";
        private const string CRITICAL = "C";
        private const string RECOMMENDED = "R";
        private const string ALL = "A";

        private const string ACTION = "-action";
        private const string LIST = "LIST";
        private const string DOWNLOAD = "DOWNLOAD";
        private const string INSTALL = "INSTALL";

        private const string REPOSITORY = "-repository";
        private const string SCHEDULER = "-scheduler";
        private const string NOUNCSERVER = "-nouncserver";
        private const string NOLICENSE = "-nolicense";
        private const string DEFAULTUPDATE = "-defaultupdate";
        private const string OOBEUPDATE = "-oobeupdate";
        /// <summary>
        /// These two are bare words without a leading dash, matched anywhere in the argument list
        /// like the other flags.
        /// </summary>
        private const string LOGINSCHEDULE = "logintask";
        private const string WEEKLYSCHEDULE = "weeklytask";

        private const string NOREBOOT = "-noreboot";
        private const string NOICON = "-noicon";
        private const string REBOOTPROMPT = "-rebootprompt";
        private const string INCLUDEREBOOTPACKAGES = "-includerebootpackages";
        private const string PACKAGETYPES = "-packagetypes";

        private const string EXPORTTOWMI = "-exporttowmi";
        private const string SCHTASK = "-schtask";

        /// <summary>
        /// ValidateArguments reduces noreboot to noreboot AND includerebootpackages, so -noreboot
        /// has an effect only together with -includerebootpackages.
        /// </summary>
        private bool noreboot = false;
        private bool noicon = false;
        private bool rebootprompt = false;
        private bool includerebootpackages = false;
        private bool includePackageTypes = false;
        /// <summary>
        /// rebootType keeps the raw -includerebootpackages value. arrRebootType holds the reboot
        /// type names derived from its digits and is matched exactly against EnumName.Of of a
        /// package's reboot type. arrPackageType holds lowercase package type names taken from
        /// -packagetypes.
        /// </summary>
        private string rebootType = "";
        private ArrayList arrRebootType = new ArrayList();
        private ArrayList arrPackageType = new ArrayList();

        /// <summary>
        /// Install-state flags filled during the INSTALL action. rebootForced first means a
        /// forced-reboot or shutdown package is present and later means one installed successfully.
        /// rebootReqAfter means a reboot-required package from the first round did not fail. The
        /// hasReboot flags record which reboot types appear among the updates.
        /// </summary>
        private bool rebootForced = false;
        private bool rebootReqAfter = false;
        private bool hasRebootDelayed = false;
        /// <summary>
        /// False until the second install round has been attempted. While it is false, a pending
        /// reboot-delayed package makes LaunchBallon and ShowUpdates show the pre-install prompt
        /// instead of the normal result text.
        /// </summary>
        private bool hasTryInstallRebootDelayed = false;
        private bool hasInstallFailed = false;
        private bool hasRebootForced = false;
        private bool hasRebootShutDown = false;
        /// <summary>
        /// Set when the user accepts the reboot question in ShowUpdates. The INSTALL step checks it
        /// after the tray loop ends and then reboots.
        /// </summary>
        private bool rebootNow = false;

        /// <summary>
        /// Repeating reminder timer that LaunchBallon creates when a reboot-type install is
        /// pending. ShowUpdates stops and closes it when the user confirms.
        /// </summary>
        private System.Timers.Timer aTimer;
        /// <summary>
        /// Set by -scheduler and by the pending-task path. It suppresses the license notice before
        /// download and install, and in the forced-reboot case it enables writing the Run registry
        /// value that relaunches the same command.
        /// </summary>
        private bool showSchedulerLic = false;
        private string repositoryLocation;
        
        #endregion

        #region Balloon controls
        /// <summary>
        /// Tray controls built by InitializeComponents or InitializeComponents2. They exist only
        /// after LaunchBallon has called one of them.
        /// </summary>
        private NotificationIcon notifyIcon;
        private ContextMenu contextMenu;
        private MenuItem menuItemExit;
        private MenuItem menuItemLaunch;
        #endregion

        #region Enums
        /// <summary>
        /// Severity names that FilterUpdatebySeverity compares case-insensitively with EnumName.Of
        /// of a package's severity type.
        /// </summary>
        private const string SEVERITY1 = "Critical";
        private const string SEVERITY2 = "Recommended";
        private const string SEVERITY3 = "Optional";
        private const string SEVERITY9 = "Extra";
        private const string SEVERITY10 = "Offer";
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CommandLineParameters class
        /// </summary>
        public CommandLineParameters()
        {
            // Severity runs before status. Because FilterUpdates stops at the first false, an
            // update dropped for severity never reaches the status check or any appended filter.
            this.FilterUpdateFuncs = new ArrayList();
            this.FilterUpdateFuncs.Add(new FilterUpdate(this.FilterUpdatebySeverity));
            this.FilterUpdateFuncs.Add(new FilterUpdate(this.FilterUpdatebyStatus));
        }
        #endregion

        #region Search for Updates
        /// <summary>
        /// Searchs for updates available.
        /// </summary>
        private void SearchForUpdates()
        {
            // Fills the shared updates array with every applicable update from the SDK; nothing is
            // filtered here. In schedule mode it also persists the updates for a later
            // pending-task run.
            tvsuLogger.Info("Searching for Updates: " + this.searchMode);
            tvsuLogger.Info("Notify method: " + this.notifyMethod);

            // Assigns the shared sdk field. The download and install helpers call through it
            // afterwards, so this must run before them.
            sdk = SuSdk.Instance;
            SystemProperties systemProperties = sdk.GetSystemProperties();

            tvsuLogger.Info("The System Properties are:\n" + systemProperties.Mtm + "\n" + systemProperties.Os
                + "\n" + systemProperties.OsLanguage);
            updates = sdk.GetApplicableUpdates(null, null);

            // In schedule mode the full result is saved to the secondary database keyed by id. The
            // PENDINGTASK path later uses it to turn stored ids back into Update objects.
            if (IsSchedule)
            {
                var updateHash = new Dictionary<string, Update>();
                var updateIDHash = new Dictionary<Update, string>();
                foreach (var item in updates)
                {
                    // When ids repeat, the first update seen is kept, and the second dictionary
                    // maps the same updates back to their ids. For updates [A(id 1), B(id 1), C(id
                    // 2)], both maps get A and C only.
                    if (!updateHash.ContainsKey(item.Id))
                    {
                        updateHash.Add(item.Id, item);
                        updateIDHash.Add(item, item.Id);
                    }
                }
                Tvsu.Engine.SecondaryDataBase.Instance.SaveDatabase(updateHash, updateIDHash);
            }
        }
        #endregion

        #region Filter Updates
        /// <summary>
        /// Appended predicates run after the built-in severity and status filters, and only for
        /// updates that passed them.
        /// </summary>
        public void SetFilterMethods(FilterUpdate fuMethod)
        {
            this.FilterUpdateFuncs.Add(fuMethod);
        }

        /// <summary>
        /// Decides by severity and by the requested action whether an update stays. Extra and Offer
        /// updates pass only for LIST, and the search mode then rejects by severity. After that,
        /// LIST keeps the rest, DOWNLOAD requires the license test, and INSTALL requires both the
        /// license and reboot tests. Any other action ends in false. Exceptions are logged and
        /// rethrown to FilterUpdates.
        /// </summary>
        private bool FilterUpdatebySeverity(Tvsu.Beans.Update u)
        {
            try
            {
                // A package without a Reboot element is treated as "default", which the
                // case-insensitive comparison below counts the same as a Default reboot type.
                string rebootType = u.Package.Reboot == null ? "default" : EnumName.Of(u.Package.Reboot.Type);

                // True only for updates from either support-center repository type when the
                // IgnoreLocalLicense setting equals YES in any case. Such updates always pass the
                // license test.
                bool fromSupportCenter = ((u.RepositoryType == Tvsu.Beans.RepositoryTypes.SUPPORTCENTER || u.RepositoryType == Tvsu.Beans.RepositoryTypes.MARINESUPPORTCENTER) &&
                    StringUtilities.Compare(EnvironmentManager.Instance.IgnoreLocalLicense, "YES", true));

                // if this is a Support Center update and IgnoreLocalLicense==YES, list all of them
                bool licenseIsAvailable = fromSupportCenter ? true : !fromSupportCenter && !u.LicenseAvailable;

                // Extra and Offer are checked before the search mode. With -action LIST they pass
                // even under -search C, and with DOWNLOAD or INSTALL they are always dropped.
                bool critical = StringUtilities.Compare(EnumName.Of(u.Package.Severity.Type), SEVERITY1, true);
                bool optional = StringUtilities.Compare(EnumName.Of(u.Package.Severity.Type), SEVERITY3, true);
                bool extra = StringUtilities.Compare(EnumName.Of(u.Package.Severity.Type), SEVERITY9, true);
                bool offer = StringUtilities.Compare(EnumName.Of(u.Package.Severity.Type), SEVERITY10, true);
                // Packages with the default reboot type always pass. Other reboot types pass only
                // when -includerebootpackages was given and listed their name. Example: with
                // "-includerebootpackages 3", arrRebootType is {RebootRequired}, so a
                // RebootRequired package passes and a RebootForced one is dropped for INSTALL.
                bool showReboot = StringUtilities.Compare(rebootType, "Default", true) || (includerebootpackages ? arrRebootType.Contains(rebootType) : false);

                //check Extra and Offer
                if (extra || offer)
                {
                    //Extra and Offer will be shown in PickList
                    if (notifyMethod == LIST)
                        return true;
                    else
                        return false;
                }

                // C keeps only Critical updates. R outside schedule mode drops only Optional ones.
                // A and any other value apply no severity rule. Example: under -search R an
                // Optional update is dropped, while a Critical or Recommended one continues to the
                // action check.
                switch (this.searchMode)
                {
                    case CRITICAL:
                        if (critical)
                        {
                            break;
                        }
                        else
                        {
                            tvsuLogger.Warning("Update is filter out since it it not a critical update, update id:" + u.Id);
                            return false;
                        }

                    case RECOMMENDED:
                        // In schedule mode, R keeps Critical updates and non-Optional driver
                        // packages and drops everything else. A Recommended application package,
                        // for example, is dropped here with a warning.
                        if (IsSchedule)
                        {
                            if (critical)
                            {
                                break;
                            }
                            if (optional)
                            {
                                return false;
                            }
                            if (u.Package.PackageType != null && u.Package.PackageType.Type == PackageType.driver)
                            {
                                break;
                            }
                            tvsuLogger.Warning("Update is filter out since only none critical driver needed, update id:" + u.Id);
                            return false;
                        }
                        else if (optional)
                        {
                            tvsuLogger.Warning("Update is filter out since it it a optional update, update id:" + u.Id);
                            return false;
                        }
                        break;

                    default:
                        break;
                }

                // Action stage, reached only by updates that survived the severity rules. DOWNLOAD
                // falls through to the final false when the license test fails.
                if (notifyMethod == LIST)
                {
                    return true;
                }
                else if (notifyMethod == DOWNLOAD)
                {
                    if (licenseIsAvailable)
                        return true;
                    else
                        tvsuLogger.Warning("Update is filter out since it doesn't meet license criteria, update id:" + u.Id);
                }
                else if (notifyMethod == INSTALL)
                {
                    // The two conditions are logged separately, so a package that fails both
                    // produces two warnings.
                    if (licenseIsAvailable && showReboot)
                    {
                        return true;
                    }
                    else
                    {
                        if (!licenseIsAvailable)
                            tvsuLogger.Warning("Update is filter out since it doesn't meet license criteria, update id:" + u.Id);
                        if (!showReboot)
                            tvsuLogger.Warning("Update is filter out since it doesn't meet reboot criteria, update id:" + u.Id);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on filtering updates process", ex);
                throw ex;
            }
        }

        /// <summary>
        /// LIST keeps only AVAILABLE and NOT_APPLICABLE updates. DOWNLOAD and INSTALL keep
        /// everything except the two UPDOWN_NOT_ALLOWED statuses, and any other action keeps
        /// everything. RemoveUnneededUpdate later prunes the NOT_APPLICABLE updates that no
        /// applicable update needs.
        /// </summary>
        private bool FilterUpdatebyStatus(Tvsu.Beans.Update u)
        {
            switch (this.notifyMethod)
            {
                case LIST:
                    if ((u.Status == Tvsu.Beans.UpdateStatus.AVAILABLE) || (u.Status == Tvsu.Beans.UpdateStatus.NOT_APPLICABLE))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case DOWNLOAD:
                case INSTALL:
                    if (u.Status == UpdateStatus.UPDOWN_NOT_ALLOWED_INC || u.Status == UpdateStatus.UPDOWN_NOT_ALLOWED_DEC)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
            }
            return true;
        }

        /// <summary>
        /// Filters the list of updates only leaving those that contains all the possible search criteria.
        /// </summary>
        private void FilterUpdates()
        {
            // Builds the kept set by running every predicate in FilterUpdateFuncs on each update,
            // then prunes not-applicable and offer-only results. The rest goes through
            // OrderOfInstallProcessor, and its output is stored in updates. Requires updates to be
            // non-null, so SearchForUpdates must have succeeded. Errors are logged and rethrown.
            IList listAux = new ArrayList();

            try
            {
                foreach (Tvsu.Beans.Update up in updates)
                {
                    bool includeup = true;

                    for (int i = 0; i < this.FilterUpdateFuncs.Count; i++)
                    {
                        // Short-circuit: the loop breaks at the first predicate that returns
                        // false, so later predicates are not called for that update and write no
                        // log lines.
                        includeup = includeup && ((FilterUpdate)FilterUpdateFuncs[i])(up);

                        if (!includeup)
                        {
                            break;
                        }
                    }

                    if (includeup)
                    {
                        listAux.Add(up);
                    }
                }

                // Replaces listAux through the ref parameter, possibly with a new empty list.
                RemoveUnneededUpdate(ref listAux);

                OrderOfInstallProcessor xmlUpdateProc = new OrderOfInstallProcessor();
                // The list is converted to an array, and the processor's returned array becomes
                // the new shared updates.
                updates = xmlUpdateProc.ProcessUpdates(ArrayListToUpdate((ArrayList)listAux));
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on filtering updates process", ex);
                throw ex;
            }         
        }

        /// <summary>
        /// Removed the core updates of not applicable (because this core updates do not have parent guid)
        /// </summary>
        private void RemoveUnneededUpdate(ref IList updateList)
        {
            // Keeps every applicable update, plus any NOT_APPLICABLE update that an applicable
            // update lists as a corequisite. It then empties the result if no kept update has a
            // severity other than Offer. Example: A (available, coreq B), B (not applicable) and C
            // (not applicable, unreferenced) give [A, B]; if A and B were both Offer, the result
            // would be empty.
            ArrayList listAux = new ArrayList();
            ArrayList coreqChildUpdate = new ArrayList();

            // Starts true and flips on the first non-Offer update. An empty kept list leaves it
            // true and yields a new empty list.
            bool allOfferUpdate = true;
            //Get all CoreqUpdates
            for (int i = 0; i < updateList.Count; i++)
            {
                // First pass: collects, without duplicates, the ids of corequisites named by
                // applicable updates. Not-applicable updates contribute no corequisites.
                Update tempUpdate = (Update)updateList[i];
                if (tempUpdate.Status != UpdateStatus.NOT_APPLICABLE)
                {
                    if (tempUpdate.Detector.CoreqUpdates != null)
                    {
                        foreach (Update coreqUpdate in tempUpdate.Detector.CoreqUpdates)
                        {
                            if (!coreqChildUpdate.Contains(coreqUpdate.Id))
                            {
                                coreqChildUpdate.Add(coreqUpdate.Id);
                            }
                        }
                    }
                }
            }

            //Get all core updates that applicable and corepUpdates that be recognized as coreq
            for (int i = 0; i < updateList.Count; i++)
            {
                // The second pass keeps the original order, so corequisites stay where the search
                // placed them.
                Update tempUpdate = (Update)updateList[i];
                if (tempUpdate.Status != UpdateStatus.NOT_APPLICABLE)
                {
                    listAux.Add(tempUpdate);
                }
                else
                {
                    if (coreqChildUpdate.Contains(tempUpdate.Id))
                    {
                        listAux.Add(tempUpdate);
                    }
                }
            }

            foreach (Update item in listAux)
            {
                if (SeverityType.Offer != item.Package.Severity.Type)
                {
                    allOfferUpdate = false;
                }
            }
            if (allOfferUpdate)
            {
                updateList = new ArrayList();
            }
            else
            {
                updateList = listAux;
            }
        }

        /// <summary>
        /// Converts an ArrayList to an array of Update.
        /// </summary>
        /// <param name="alist">The ArrayList to convert</param>
        /// <returns>A Update array that contains all the items in the ArrayList</returns>
        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            // A null list yields an empty array rather than null, so callers can read Length and
            // iterate. ToArray(typeof(Update)) throws if the list holds anything that is not an
            // Update.
            if (alist != null)
            {
                return (Update[])alist.ToArray(typeof(Update));
            }
            return (Update[])new ArrayList().ToArray(typeof(Update));
        }
        #endregion

        #region Event Methods

        /// <summary>
        /// Elapsed handler of the repeating reminder timer. A System.Timers.Timer without a
        /// synchronizing object raises it on a thread-pool thread. It shows the same list balloon
        /// again each interval until ShowUpdates disables the timer.
        /// </summary>
        private void BalloonInstall(Object source, ElapsedEventArgs e)
        {
            string message = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
            string title = ResourceManager.ProductName;

            notifyIcon.ShowBalloon(title, message,
                NotificationIcon.NotifyInfoFlags.Info, 10000);
        }
        #endregion

        #region Run command line parameter action
        /// <summary>
        /// Download the updates available.
        /// </summary>
        private void DownloadUpdates()
        {
            // Shows the pick-list license notice when there is anything to download, the notice
            // setting is yes and -scheduler was not given; a decline exits before anything is
            // downloaded. The SDK result replaces updates, and the DOWNLOAD case then reads
            // DOWNLOAD_SUCCESS from it to choose the exit code.
            try
            {
                if (updates.Length != 0 &&
                    StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !showSchedulerLic)
                {
                    tvsuLogger.Info("Display pick list license notice? " +
                        EnvironmentManager.Instance.DisplayLicenseNotice);
                    if (!ShowLicense(true))
                    {
                        ExitApplication();
                    }
                }

                // The set goes in the second argument slot here, whereas the install helpers pass
                // it in the first.
                updates = sdk.InstallUpdates(null, updates, null);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller continues with updates as they
                // were before the failing call.
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }

        /// <summary>
        /// Download and install specific packages
        /// </summary>
        /// <param name="updates">A list of updates</param>
        private void DownloadAndInstallSpecificUpdates(ref Update[] updates)
        {
            // Installs the given round and writes the SDK's returned array back through ref, so
            // the caller sees per-update statuses. The IsLicenseShowed check means the license
            // appears at most once across both rounds. Accepting sets IsLicenseShowed, and
            // choosing do-not-show sets the notice setting to NO, so either way the second round
            // skips it.
            try
            {
                tvsuLogger.Info("DownloadAndInstallSpecificUpdates: Update count" + updates.Length.ToString());
                // An empty round shows no license, but InstallUpdates is still called with the
                // empty array.
                if (updates.Length != 0 && 
                    !EnvironmentManager.Instance.IsLicenseShowed && 
                    StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true)
                    && !showSchedulerLic)
                {
                    tvsuLogger.Info("Display pick list license notice? " +
                        EnvironmentManager.Instance.DisplayLicenseNotice);
                    if (!ShowLicense(true))
                    {
                        ExitApplication();
                    }
                }

                updates = sdk.InstallUpdates(updates, null, null);
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }

        /// <summary>
        /// Download and install the updates available.
        /// </summary>
        private void DownloadAndInstallUpdates()
        {
            // Uses the same license gate as DownloadUpdates, but installs the whole shared updates
            // array and does not consult IsLicenseShowed.
            try
            {
                if (updates.Length != 0 &&
                    StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !showSchedulerLic)
                {
                    tvsuLogger.Info("Display pick list license notice? " +
                        EnvironmentManager.Instance.DisplayLicenseNotice);
                    if (!ShowLicense(true))
                    {
                        ExitApplication();
                    }
                }

                updates = sdk.InstallUpdates(updates, null, null);
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }

        
        #endregion     

        #region Validations

        /// <summary>
        /// Validates the argument passed to the method
        /// </summary>
        /// <param name="args">The arguments to validate</param>
        private Boolean ValidateArguments(String[] args)
        {
            // Parses the arguments into fields and EnvironmentManager settings. It returns false
            // for fewer than four arguments, an unknown token, a flag missing its value or a value
            // outside the allowed set, and the caller then quits silently. Some global settings,
            // such as the license notice, are already changed by the time a later argument fails.
            tvsuLogger.Info("Validating arguments: " + args);
            if (args == null || args.Length < 4)
            {
                return false;
            }

            String cmdLine = "";
            String command = "";

            for (int i = 0; i < args.Length; i++)
            {
                command = command + args[i] + " ";
            }

            for (int i = 0; i < args.Length; i++)
            {
                // A value-taking flag as the last argument fails the bounds test, falls through to
                // the final else and rejects the command. For example, "-action LIST -search"
                // returns false.
                if (StringUtilities.Compare(args[i].Trim(), SEARCH, true) && i < args.Length - 1)
                {
                    if (StringUtilities.Compare(args[i + 1].Trim(), CRITICAL, true) ||
                        StringUtilities.Compare(args[i + 1].Trim(), RECOMMENDED, true)
                        || StringUtilities.Compare(args[i + 1].Trim(), ALL, true))
                    {
                        // Stored as typed, for example "c", and uppercased after the loop; i++
                        // skips the consumed value.
                        this.searchMode = args[i + 1].Trim();
                        i++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(args[i].Trim(), ACTION, true) && i < args.Length - 1)
                {
                    if (StringUtilities.Compare(args[i + 1].Trim(), LIST, true) ||
                        StringUtilities.Compare(args[i + 1].Trim(), DOWNLOAD, true) ||
                        StringUtilities.Compare(args[i + 1].Trim(), INSTALL, true))
                    {
                        this.notifyMethod = args[i + 1].Trim();
                        i++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(args[i].Trim(), REPOSITORY, true) && i < args.Length - 1)
                {
                    // The path is taken untrimmed and without validation. After the loop it
                    // becomes the only local repository.
                    this.repositoryLocation = args[i + 1];
                    i++;
                }
                else if (StringUtilities.Compare(args[i].Trim(), NOICON, true))
                {
                    this.noicon = true;
                    cmdLine += NOICON;
                }
                else if (StringUtilities.Compare(INCLUDEREBOOTPACKAGES, args[i].Trim(), true) && i < args.Length - 1)
                {
                    // Digits are found by substring search anywhere in the value, so separators do
                    // not matter and unlisted digits are ignored. Example: "3,5" yields
                    // {RebootRequired, RebootDelayed}, while "2" matches none of 1, 3, 4 or 5 and
                    // rejects the command. The list is cleared first, so if the flag repeats, the
                    // last occurrence wins.
                    if (args[i + 1].IndexOf("1") >= 0 || args[i + 1].IndexOf("3") >= 0 || args[i + 1].IndexOf("4") >= 0 || args[i + 1].IndexOf("5") >= 0)
                    {
                        this.includerebootpackages = true;
                        this.rebootType = args[i + 1];

                        arrRebootType.Clear();
                        if (rebootType.IndexOf("1") >= 0)
                        {
                            arrRebootType.Add("RebootForced");
                        }
                        if (rebootType.IndexOf("3") >= 0)
                        {
                            arrRebootType.Add("RebootRequired");
                        }
                        if (rebootType.IndexOf("4") >= 0)
                        {
                            arrRebootType.Add("Shutdown");
                        }
                        if (rebootType.IndexOf("5") >= 0)
                        {
                            arrRebootType.Add("RebootDelayed");
                        }
                        i++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(PACKAGETYPES, args[i].Trim(), true) && i < args.Length - 1)
                {
                    // Same digit scheme for package types: 0 others, 1 application, 2 driver, 3
                    // bios, 4 firmware. Example: "2,3" keeps drivers and BIOS packages. "0" keeps
                    // only packages without a declared type, which FilterUpdatesByPackageType
                    // files under others.
                    if (args[i + 1].IndexOf("0") >= 0 || args[i + 1].IndexOf("1") >= 0 || args[i + 1].IndexOf("2") >= 0 || args[i + 1].IndexOf("3") >= 0 || args[i + 1].IndexOf("4") >= 0)
                    {
                        this.includePackageTypes = true;
                        string packagetypes = args[i + 1];

                        arrPackageType.Clear();
                        if (packagetypes.IndexOf("0") >= 0)
                        {
                            arrPackageType.Add("others");
                        }
                        if (packagetypes.IndexOf("1") >= 0)
                        {
                            arrPackageType.Add("application");
                        }
                        if (packagetypes.IndexOf("2") >= 0)
                        {
                            arrPackageType.Add("driver");
                        }
                        if (packagetypes.IndexOf("3") >= 0)
                        {
                            arrPackageType.Add("bios");
                        }
                        if (packagetypes.IndexOf("4") >= 0)
                        {
                            arrPackageType.Add("firmware");
                        }
                        i++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(NOREBOOT, args[i].Trim(), true))
                {
                    this.noreboot = true;
                    cmdLine += NOREBOOT;
                }
                else if (StringUtilities.Compare(REBOOTPROMPT, args[i].Trim(), true))
                {
                    this.rebootprompt = true;
                    cmdLine += REBOOTPROMPT;
                }
                else if (StringUtilities.Compare(args[i].Trim(), SCHEDULER, true))
                {
                    // Only suppresses the license notice and enables the relaunch Run value. It
                    // does not turn on schedule mode; -schtask does that.
                    this.showSchedulerLic = true;
                }
                else if (StringUtilities.Compare(args[i].Trim(), SCHTASK, true))
                {
                    this.IsSchedule = true;
                }
                else if (StringUtilities.Compare(args[i].Trim(), NOUNCSERVER, true))
                {
                    cmdLine += NOUNCSERVER;
                }
                else if (StringUtilities.Compare(args[i].Trim(), NOLICENSE, true))
                {
                    // The license notice is switched off only when the setting is exactly "YES"
                    // (case-sensitive), and BRollbackLicenseDisplay records that this run changed
                    // it.
                    cmdLine += NOLICENSE;
                    if (EnvironmentManager.Instance.DisplayLicenseNotice == "YES")
                    {
                        EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
                        EnvironmentManager.BRollbackLicenseDisplay = true;
                    }
                }
                else if (StringUtilities.Compare(args[i].Trim(), DEFAULTUPDATE, true) || StringUtilities.Compare(args[i].Trim(), OOBEUPDATE, true))
                {
                    // Both flags mark a default update, and -oobeupdate also sets BOOBEUpdate.
                    // BDefaultUpdate is cleared again after the loop unless the action is INSTALL.
                    EnvironmentManager.BDefaultUpdate = true;
                    if (StringUtilities.Compare(args[i].Trim(), OOBEUPDATE, true))
                    {
                        EnvironmentManager.BOOBEUpdate = true;
                    }
                }
                else if (StringUtilities.Compare(args[i].Trim(), LOGINSCHEDULE, true))
                {
                    this.IsLoginSchedule = true;
                }
                else if (StringUtilities.Compare(args[i].Trim(), WEEKLYSCHEDULE, true))
                {
                    this.IsWeeklySchedule = true;
                }
                else if (StringUtilities.Compare(EXPORTTOWMI, args[i].Trim(), true))
                {
                    EnvironmentManager.ExportToWmi = true;
                }
                else
                {
                    // Any unrecognized token, including a stray value, rejects the whole command.
                    return false;
                }
            }
            // Example: "-noreboot" without -includerebootpackages leaves noreboot false, so a
            // reboot-required install can still lead to a reboot prompt or the unattended reboot.
            noreboot = noreboot && includerebootpackages;
            // A -repository value switches to that single local repository.
            if (this.repositoryLocation != null)
            {
                EnvironmentManager.Instance.RepositorySwitch = true;
                EnvironmentManager.Instance.AryStrLocalRepositories
                    = new string[] { repositoryLocation };
            }

            // Uppercased with a fixed en-US culture, so the casing does not depend on the
            // machine's locale (for example the Turkish dotted i). After this, the == comparisons
            // with LIST, DOWNLOAD and INSTALL succeed however the user typed them.
            this.notifyMethod = notifyMethod.ToUpper(new CultureInfo("en-US", false));
            this.searchMode = searchMode.ToUpper(new CultureInfo("en-US", false));

            tvsuLogger.Info("The command is: " + command);
            // Default-update mode survives only for INSTALL. With "-defaultupdate -action LIST" it
            // is cleared, so the GUI and balloon take the normal list path.
            if (EnvironmentManager.BDefaultUpdate && INSTALL == notifyMethod)
            {
                EnvironmentManager.BDefaultUpdate = true;
            }
            else
            {
                EnvironmentManager.BDefaultUpdate = false;
            }

            return true;
        }
        #endregion
      
        #region Ballon Tray Icon methods

        /// <summary>
        /// Runs the mode-check helper from the install folder and returns true only when it exits
        /// with code 1 within five seconds. If the helper is missing, fails to start or is still
        /// running, the exception is swallowed and the result is false. Reading ExitCode throws for
        /// a process that has not exited.
        /// </summary>
        private bool IsMetroMode()
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = EnvironmentManager.InstallDirectory + "\\IsMetroMode.exe";
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit(5000);

                if (process.ExitCode == 1)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Shows a Toast message when Windows 8 is on Metro mode
        /// </summary>
        private void ShowToastMessage()
        {
            try
            {
                // Starts the toast helper with the localized critical-update text quoted as one
                // argument and does not wait for it. Any start failure is ignored.
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = EnvironmentManager.InstallDirectory + "\\SystemUpdateSearch.exe";
                startInfo.Arguments = "\"" + NlsResources.Instance.TranslatedStrings["CRITICAL_UPDATE_TOAST_TEXT"] + "\"";
                process.StartInfo = startInfo;
                process.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Manages how the balloon is shown.
        /// </summary>
        private void LaunchBallon()
        {
            // Picks the balloon text for the finished action, possibly after a blocking reboot
            // prompt, then creates the tray icon and runs a message loop. The loop blocks this
            // thread until a tray handler calls Application.ExitThread or exits the process. A
            // scheduled LIST run drops its task list here, since nothing is left to install.
            if (notifyMethod == LIST && IsSchedule)
            {
                updatetaskdb.DeleteUpdateTaskList();
            }

            if (notifyMethod == INSTALL)
            {
                // Applies while a reboot-delayed install is not yet attempted or a forced-reboot
                // or shutdown package is present, in default-update or -noicon mode. The user is
                // then asked directly instead of through the tray. OK drops reboot-delayed
                // packages when on battery and installs via StartGUI. Cancel marks every update
                // failed in the task list, records cancellation for reboot-delayed ones, kills the
                // UNC server process when possible and exits.
                if (rebootForced || (hasRebootDelayed && !hasTryInstallRebootDelayed))
                {
                    if (EnvironmentManager.BDefaultUpdate || noicon)
                    {
                        // The toast is shown in addition to the message box when the helper
                        // reports the full-screen start mode on Windows 8.
                        if (Tools.IsWin8() && IsMetroMode())
                        {
                            ShowToastMessage();
                        }

                        char c = (char)0x2022;
                        String updateTitles = string.Empty;

                        string strmag = string.Empty;
                        // The reboot-delayed text wins over the forced text. Otherwise,
                        // hasRebootForced puts the reboot word into the shared template, and a
                        // shutdown-only set gets the shutdown word.
                        if (hasRebootDelayed)
                        {
                            strmag = NlsResources.Instance.TranslatedStrings["SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT_FOR_REBOOTDELAYED"] + "\n\n";
                        }
                        else
                        {
                            string strRS = hasRebootForced ? NlsResources.Instance.TranslatedStrings["S_REBOOT"] : NlsResources.Instance.TranslatedStrings["S_SHUTDOWN"];
                            strmag = ResourceManager.GetString("SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT", strRS) +"\n\n";
                        }

                        updateTitles = string.Empty;

                        // Only titles of reboot-delayed, forced-reboot and shutdown packages are
                        // listed, one line each after a U+2022 bullet.
                        foreach (Tvsu.Beans.Update up in updates)
                        {
                            if (up.Package.Reboot != null)
                            {
                                if (up.Package.Reboot.Type == RebootType.RebootDelayed || up.Package.Reboot.Type == RebootType.RebootForced || up.Package.Reboot.Type == RebootType.Shutdown)
                                {
                                    updateTitles += c.ToString() + " " + up.Title + "\r\n";
                                }
                            }
                        }

                        strmag += updateTitles+"\r\n";

                        string title = ResourceManager.ProductName;

                        Messages.MessageChoice rv = Messages.ShowStaticMessage(strmag, title,
                            Messages.MessageType.INFORMATIONWITHCANCEL);
                        if (rv == Messages.MessageChoice.OK)
                        {
                            ConnectionSettings.ShowDialog = true;
                            ArrayList list = new ArrayList();
                            list.AddRange(updates);
                            updates = ArrayListToUpdate(FilterRebootDelayedPackageIfNoACadapter(list));
                            StartGUI();
                        }
                        else
                        {
                            foreach (Tvsu.Beans.Update up in updates)
                            {
                                updatetaskdb.ChangeUpdateTaskStatus(up.Id, Tvsu.Engine.UpdateTaskStatus.installfailed);
                                if (up.Package.Reboot != null && up.Package.Reboot.Type == RebootType.RebootDelayed)
                                {
                                    RecordMetricEventForRebootDelayedInstallation(up, "Cancelled-BeforeInstallationOfRebootDelayedPackagesUserCancelled");
                                }
                            }

                            //Kill UNCServer
                            if (DllImportWrapper.KillProcessFunc != null)
                            {
                                DllImportWrapper.KillProcessFunc("UNCServer.exe");
                            }
                            Tools.SUExitEnvironment();
                        }

                    }
                }
            }

            // The tray mutex is created before the icon appears, and ShowUpdates releases it when
            // the user acts on the balloon.
            Telrevex.Singleton.CreateMutexForTray("Tvsu_tray");

            string text = string.Empty;
            string title1 = ResourceManager.ProductName;

            // The terms prompt takes priority over any action-specific text.
            if (bUTSTrayPrompt)
            {
                text = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
            }
            else
            {
                switch (notifyMethod)
                {
                    case LIST:
                        text = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
                        break;
                    case DOWNLOAD:
                        text = NlsResources.Instance.TranslatedStrings["CMD_LINE_DOWNLOAD"];
                        break;
                    case INSTALL:
                        // For INSTALL the text is chosen in this order of priority: any failed
                        // update first, then a pending reboot-type install (which also starts the
                        // reminder timer), then a reboot still required and not suppressed, and
                        // finally the plain installed text.
                        if (hasInstallFailed)
                        {
                            text = NlsResources.Instance.TranslatedStrings["Updates_PartlyInstalled_Text"];
                        }
                        else if ((hasRebootDelayed && !hasTryInstallRebootDelayed) || rebootForced)
                        {
                            text = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];

                            // The configured interval is in seconds and is accepted only between
                            // 60000 and 86400000 ms, that is one minute to one day. Anything
                            // outside that range, or unparsable, falls back to 300000 ms. Example:
                            // "120" gives 120000 ms, while "30" gives 30000, below the floor, so
                            // five minutes are used.
                            double notifyInterval = 5 * 60 * 1000;
                            try
                            {
                                notifyInterval = Convert.ToDouble(EnvironmentManager.Instance.NotifyInterval) * 1000;
                                if (notifyInterval < 60000 || notifyInterval > 86400000)
                                {
                                    notifyInterval = 5 * 60 * 1000;//300000//5 min,86400000 => 1 day
                                }
                            }
                            catch (Exception)
                            {
                                tvsuLogger.Info("The value of NotifyInterval is invalid, and use the default value 300s ");
                            }

                            aTimer = new System.Timers.Timer(notifyInterval);
                            aTimer.Elapsed += new ElapsedEventHandler(this.BalloonInstall);
                            // AutoReset makes the reminder repeat every interval until ShowUpdates
                            // disables it.
                            aTimer.AutoReset = true;
                            aTimer.Enabled = true;
                        }
                        else if (rebootReqAfter && !noreboot)
                        {
                            text = NlsResources.Instance.TranslatedStrings["CMD_LINE_REBOOT"];
                        }
                        else
                        {
                            text = NlsResources.Instance.TranslatedStrings["CMD_LINE_INSTALL"];
                        }
                        break;
                }
            }
            // Must come before ShowBalloon, because notifyIcon is created here. A second
            // LaunchBallon call creates a new icon and menu.
            InitializeComponents();

            this.notifyIcon.ShowBalloon(title1, text,
                NotificationIcon.NotifyInfoFlags.Info, 10000);

            // Runs a message loop without a form. The call returns only after
            // Application.ExitThread on this thread, so whatever follows LaunchBallon in the
            // caller waits for the user.
            Application.Run();
        }

        /// <summary>
        /// Method created to create and initialize the tray icon balloon controls.
        /// </summary>
        private void InitializeComponents()
        {
            // Builds the context menu with Launch at index 0 and Exit at index 1, regardless of
            // the order given to AddRange. Icon click and balloon click are wired to the same
            // handler, which opens the update list.
            this.contextMenu = new ContextMenu();
            this.menuItemExit = new MenuItem();
            this.menuItemLaunch = new MenuItem();

            // contextMenu
            this.contextMenu.MenuItems.AddRange(new MenuItem[] { this.menuItemExit, this.menuItemLaunch });

            // menuItemExit
            this.menuItemExit.Index = 1;
            this.menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            // menuItemLaunch
            this.menuItemLaunch.Index = 0;
            this.menuItemLaunch.Text = NlsResources.Instance.TranslatedStrings["TRAY_ICON_LAUNCH"];
            this.menuItemLaunch.Click += new System.EventHandler(this.menuItemLaunch_Click);

            // Create the NotificationIcon.
            this.notifyIcon = new NotificationIcon();
            this.notifyIcon.Text = ResourceManager.ProductName;
            this.notifyIcon.Icon = Res_TrayIcon.trayIcon;
            this.notifyIcon.Visible = true;
            this.notifyIcon.ContextMenu = contextMenu;
            this.notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick);
            this.notifyIcon.BalloonClick += new System.EventHandler(this.NotifyIcon_BalloonClick);
        }
        /// <summary>
        /// Variant with only an Exit item, where a click, a balloon click or Exit exits the
        /// application.
        /// </summary>
        private void InitializeComponents2()
        {
            this.contextMenu = new ContextMenu();
            this.menuItemExit = new MenuItem();

            // contextMenu
            this.contextMenu.MenuItems.AddRange(new MenuItem[] { this.menuItemExit });

            // menuItemExit
            this.menuItemExit.Index = 0;
            this.menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            // Create the NotificationIcon.
            this.notifyIcon = new NotificationIcon();
            this.notifyIcon.Text = ResourceManager.ProductName;
            this.notifyIcon.Icon = Res_TrayIcon.trayIcon;
            this.notifyIcon.Visible = true;
            this.notifyIcon.ContextMenu = contextMenu;
            this.notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click2);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick2);
            this.notifyIcon.BalloonClick += new System.EventHandler(this.NotifyIcon_BalloonClick2);
        }

        /// <summary>
        /// Method created to open the GUI after the balloon click.
        /// </summary>
        private void ShowUpdates()
        {
            // With a reboot-type install pending, the user sees the list of reboot packages. OK
            // releases the mutex, stops the reminder timer, removes the icon and ends the tray
            // loop, so the caller continues to the second round. Cancel leaves the icon, timer and
            // mutex as they are, so the reminder keeps coming.
            if ((hasRebootDelayed && !hasTryInstallRebootDelayed) || rebootForced)
            {
                char c = (char)0x2022;
                String updateTitles = string.Empty;

                string message = string.Empty;
                if (hasRebootDelayed)
                {
                    message = NlsResources.Instance.TranslatedStrings["SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT_FOR_REBOOTDELAYED"] + "\n\n";
                }
                else
                {
                    string RS = hasRebootForced ? NlsResources.Instance.TranslatedStrings["S_REBOOT"] : NlsResources.Instance.TranslatedStrings["S_SHUTDOWN"];
                    message = NlsResources.Instance.TranslatedStrings["SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT"];
                    // The template's %1 placeholder receives the reboot or shutdown word.
                    message = message.Replace("%1", RS) + "\n\n";
                }
                
                updateTitles = string.Empty;
                foreach (Tvsu.Beans.Update up in updates)
                {
                    if (up.Package.Reboot != null)
                    {
                        if (up.Package.Reboot.Type == RebootType.RebootDelayed || up.Package.Reboot.Type == RebootType.RebootForced || up.Package.Reboot.Type == RebootType.Shutdown)
                        {
                            updateTitles += c.ToString() + " " + up.Title + "\r\n";
                        }
                    }
                }

                message += updateTitles + "\r\n";
                string title = ResourceManager.ProductName;
                string ctitle1 = NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];

                Messages.MessageChoice rv = Messages.ShowStaticMessage(message, title,
                    Messages.MessageType.INFORMATIONWITHCANCEL);
                if (rv == Messages.MessageChoice.OK)
                {
                    Telrevex.Singleton.ReleaseMutexForTray();
                    aTimer.Enabled = false;
                    aTimer.Close();

                    (notifyIcon).Dispose();
                    Application.ExitThread();
                }

                return;
            }


            // Otherwise the mutex is released, and the user is asked when a reboot is still
            // required and not suppressed. OK sets rebootNow, which the INSTALL step acts on after
            // the loop. No clears rebootReqAfter, so the final block does not reboot either.
            Telrevex.Singleton.ReleaseMutexForTray();
            if (rebootReqAfter && !noreboot)
            {
                string message = NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
                string message1 = ResourceManager.ProductName;
                string title = NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];

                Messages.MessageChoice rv = Messages.ShowStaticMessage(message, message1,
                    Messages.MessageType.QUESTION);
                if (rv == Messages.MessageChoice.OK)
                {
                    rebootNow = true;
                }
                else
                {
                    rebootReqAfter = false;
                }
                (notifyIcon).Dispose();
                Application.ExitThread();
                return;
            }
            
            (notifyIcon).Dispose();

            // Before the pick list opens, LIST asks for the license; a decline exits without
            // starting the GUI.
            if (notifyMethod == LIST)
            {
                tvsuLogger.Info("Display pick list license notice? " + EnvironmentManager.Instance.DisplayLicenseNotice);
                if (StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true))
                {
                    if (!ShowLicense(true))
                    {
                        tvsuLogger.Close();
                        ExitApplication();
                    }
                }
            }
            
            ConnectionSettings.ShowDialog = true;
            // The GUI runs on its own thread in a single-threaded apartment, as Windows Forms
            // requires. The tray loop on this thread is then ended so the command-line flow can
            // finish.
            Thread th = new Thread(new ThreadStart(this.StartGUI));
            th.TrySetApartmentState(ApartmentState.STA);
            th.Name = "Command line start GUI";
            th.Start();
            Startup.BKillUNCServer = false;
            
            Application.ExitThread();
        }

        /// <summary>
        /// Opens the GUI that matches the finished action, after a one-second pause and
        /// Tools.StartService. Default-update and -noicon runs hand updates to the install progress
        /// window through EnvironmentManager. Otherwise LIST shows the pick list, DOWNLOAD the
        /// deferred window, and INSTALL the results together with the noreboot setting.
        /// </summary>
        private void StartGUI()
        {
            Thread.Sleep(1000);            

            Tools.StartService();
            if (EnvironmentManager.BDefaultUpdate || noicon)
            {
                EnvironmentManager.UpdatesToInstallForOOBE = updates;
                if (hasRebootDelayed)
                {
                    EnvironmentManager.HasRebootDelayed = true;
                }
                GUIManager.StartInstallProgressGUI();
            }
            else
            {
                switch (this.notifyMethod)
                {
                    case LIST:
                        GUIManager.StartPickListGUI(updates);
                        break;
                    case DOWNLOAD:
                        GUIManager.StartDeferredGUI();
                        break;
                    case INSTALL:
                        GUIManager.noReboot = this.noreboot;
                        GUIManager.StartResultsGUI(updates);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the license notice and returns whether it was accepted.
        /// </summary>
        private bool ShowLicense(bool picklist)
        {
            // Shows the pick-list or schedule license and returns false only for Decline.
            // Do-not-show turns off the matching notice setting, and Accept sets IsLicenseShowed.
            // Any other choice returns true without changing settings.
            LicenseNotice.Choice choice = LicenseNotice.Choice.ACCEPT;
            if (picklist)
            {
                choice = LicenseNotice.ShowLicenseNotice(LicenseNotice.LicenseType.PicklistLicense);
            }
            else
            {
                choice = LicenseNotice.ShowLicenseNotice(LicenseNotice.LicenseType.ScheduleLicense);
            }

            switch (choice)
            {
                case LicenseNotice.Choice.DECLINE:
                    tvsuLogger.Info("The license was declined");
                    return false;
                case LicenseNotice.Choice.DONOTSHOW:
                    tvsuLogger.Info("The license was acepted and will not show again");
                    if (picklist)
                    {
                        EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
                    }
                    else
                    {
                        EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
                    }
                    break;
                case LicenseNotice.Choice.ACCEPT:
                    EnvironmentManager.Instance.IsLicenseShowed = true;
                    tvsuLogger.Info("The license was acepted");
                    break;
            }
            return true;
        }

        /// <summary>
        /// Manages the tray Icon click event.
        /// </summary>
        #region Tray Icon control methods
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            // In terms-prompt mode the SDK is shut down first, then the message is shown. Only OK
            // records acceptance, but the application is restarted either way.
            if (bUTSTrayPrompt)
            {
                sdk.ShutDownApplication();
                tvsuLogger.Close();

                string message = ResourceManager.GetString("MSG_UTS");
                string title = ResourceManager.GetString("TXT_UTS_TITLE");
                Messages.MessageChoice rv = Messages.ShowStaticMessage(message, title,
                    Messages.MessageType.INFORMATION);
                if (rv == Messages.MessageChoice.OK)
                {
                    RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                            "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General",
                            "utsaccepted", "true");
                }

                SuSdk.RestartApplication();
                Tools.SUExitEnvironment();

                return;
            }

            // In normal mode, opens the reboot prompt or the update list one at a time; the flag
            // is cleared after ShowUpdates returns.
            if (!iconClicked)
            {
                iconClicked = true;
                ShowUpdates();
                iconClicked = false;
            }
        }

        /// <summary>
        /// Manages the tray Icon double click event.
        /// </summary>
        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Manages the tray Icon balloon click event.
        /// </summary>
        private void NotifyIcon_BalloonClick(object sender, EventArgs e)
        {
            // Balloon click and the Launch menu item behave exactly like an icon click.
            NotifyIcon_Click(sender, e);
        }

        /// <summary>
        /// Exits the application when clicking the exit button in the tray Icon context menu.
        /// </summary>        
        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // Removes the relaunch Run value first, so the command is not started again at the
            // next logon, then exits.
            DeleteRegRun();

            ExitApplication();
        }

        private void menuItemLaunch_Click(object sender, EventArgs e)
        {
            NotifyIcon_Click(sender, e);
        }
        #endregion
        #region Tray Icon control methods
        private void NotifyIcon_Click2(object sender, EventArgs e)
        {
            tvsuLogger.Close();
            ExitApplication();
        }

        /// <summary>
        /// Manages the tray Icon double click event.
        /// </summary>
        private void NotifyIcon_DoubleClick2(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Manages the tray Icon balloon click event.
        /// </summary>
        private void NotifyIcon_BalloonClick2(object sender, EventArgs e)
        {
            ExitApplication();
        }

        /// <summary>
        /// Exits the application when clicking the exit button in the tray Icon context menu.
        /// </summary>        
        private void menuItemExit_Click2(object sender, EventArgs e)
        {            
            tvsuLogger.Close();
            ExitApplication();
        }
        #endregion

        //remove login schedule task
        private void DeleteRegRun()
        {
            // Deletes the relaunch value written before a forced reboot. A return code of 1 is
            // treated as failure and only logged.
            int rc = RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "TVSUAfterExternalReboot", false);
            if (1 == rc)
            {
                tvsuLogger.Info("Delete Registry Run value TVSUAfterExternalReboot failed.");
            }
        }
        #endregion
        /// <summary>
        /// Exits the application
        /// </summary>
        private void ExitApplication()
        {
            // Shuts down the SDK if it was created and closes the log. It then kills the UNC
            // server process when the kill function is available and finally calls
            // SUExitEnvironment.
            if (sdk != null)
            {
                sdk.ShutDownApplication();
            }

            tvsuLogger.Close();

            //Kill UNCServer
            if (DllImportWrapper.KillProcessFunc != null)
            {
                DllImportWrapper.KillProcessFunc("UNCServer.exe");
            }
            Tools.SUExitEnvironment();
        }

        /// <summary>
        /// Show license whether approve to reboot now.
        /// </summary>
        private Tvsukernel.Dialogs.Messages.MessageChoice IsContinueAfterPopNotifyRebootDelayedMessageBox(Tvsu.Beans.Update[] updates)
        {
            // Builds a question that lists reboot-delayed, forced-reboot and shutdown package
            // titles, each after a bullet and two spaces, and returns the user's choice.
            String strMsg = ResourceManager.GetString("REBOOTDELAYED_BEFORE_INSTALL_MESSAGE");

            char c = (char)0x2022;
            string strBullet = c.ToString() + "  ";

            string updateTitles = string.Empty;
            foreach (Tvsu.Beans.Update up in updates)
            {
                if (up.Package.Reboot != null)
                {
                    if (up.Package.Reboot.Type == RebootType.RebootDelayed || up.Package.Reboot.Type == RebootType.RebootForced || up.Package.Reboot.Type == RebootType.Shutdown)
                    {
                        updateTitles += strBullet + up.Title + "\r\n";
                    }
                }
            }

            strMsg = strMsg + "\r\n\r\n" + updateTitles;

            string message2 = ResourceManager.ProductName;

            return Tvsukernel.Dialogs.Messages.ShowStaticMessage(strMsg, message2, Tvsukernel.Dialogs.Messages.MessageType.QUESTION);
        }

        #region Run command line parameter action
        private bool HasUpdateInstallFailed(Tvsu.Beans.Update[] updates)
        {
            // True when any non-null update has a status other than INSTALL_SUCCESS, whatever that
            // status is. An empty array gives false.
            bool hasInstallFailed = false;
            foreach (Tvsu.Beans.Update upd in updates)
            {
                if (upd != null && upd.Status != Tvsu.Beans.UpdateStatus.INSTALL_SUCCESS)
                {
                    hasInstallFailed = true;
                }
            }
            return hasInstallFailed;
        }

        /// <summary>
        /// Filter the packages that need a coreq with other packages that have reboot forced or shut down
        /// </summary>
        private bool FilterCoreqReboot(Tvsu.Beans.Update upd)
        {
            // Entry point that uses a fresh visited list for each top-level check.
            return FilterCoreqReboot(upd, new ArrayList());
        }

        /// <summary>
        /// Returns true when any direct or transitive corequisite is a reboot-delayed,
        /// forced-reboot or shutdown package, and visited stops the recursion on cycles. Example: A
        /// needs B and B needs C with RebootForced, so A is true and stays out of the first round.
        /// A and B needing each other with no reboot packages gives false. A reboot-bearing
        /// corequisite is not searched further.
        /// </summary>
        private bool FilterCoreqReboot(Tvsu.Beans.Update upd, ArrayList visited)
        {
            bool reboot = false;
            visited.Add(upd);

            // The detector is loaded on demand when it is absent, so its corequisite list can be
            // read.
            if (upd.Detector == null)
                upd.LoadUpdateDetector();

            if (upd.Detector != null && upd.Detector.CoreqUpdates != null)
            {
                foreach (Tvsu.Beans.Update update in upd.Detector.CoreqUpdates)
                {
                    if (update.Package.Reboot != null && (update.Package.Reboot.Type == RebootType.RebootDelayed ||
                        update.Package.Reboot.Type == RebootType.RebootForced ||
                        update.Package.Reboot.Type == RebootType.Shutdown))
                        reboot = true;
                    else if (!visited.Contains(update))
                        reboot = reboot || FilterCoreqReboot(update, visited);
                }
            }
            return reboot;
        }

        private Tvsu.Beans.Update[] FilterUpdatesByPackageType(Tvsu.Beans.Update[] updates)
        {
            // Keeps updates whose package type was selected by -packagetypes, counting untyped
            // packages as others. Duplicates are dropped, and null or empty input gives an empty
            // array. Example: "-packagetypes 2" keeps only driver packages.
            List<Tvsu.Beans.Update> updatelist = new List<Tvsu.Beans.Update>();

            if (updates != null && updates.Length != 0)
            {
                foreach (var update in updates)
                {
                    if (update.Package != null && update.Package.PackageType == null)
                    {
                        if (this.arrPackageType.Contains("others") && !updatelist.Contains(update))
                            updatelist.Add(update);
                    }
                    else if (this.arrPackageType.Contains(EnumName.Of(update.Package.PackageType.Type).ToLower())
                        && !updatelist.Contains(update))
                    {
                        // The enum name is lowercased to match the lowercase names built in
                        // ValidateArguments.
                        updatelist.Add(update);
                    }
                }
            }

            return updatelist.ToArray();
        }

        private Tvsu.Beans.Update[] FilterUpdatesByRebootType(Tvsu.Beans.Update[] updates)
        {
            // Default and no-reboot packages always stay; other reboot types stay only if
            // -includerebootpackages selected their exact name. Example: with "1" selected, a
            // RebootForced package stays and a RebootDelayed one is removed.
            List<Tvsu.Beans.Update> updatelist = new List<Tvsu.Beans.Update>();

            if (updates != null && updates.Length != 0)
            {
                foreach (var update in updates)
                {
                    if (update.Package.Reboot == null || (update.Package.Reboot != null && update.Package.Reboot.Type == RebootType.Default))
                    {
                        if (!updatelist.Contains(update))
                            updatelist.Add(update);
                    }
                    else if (this.arrRebootType.Contains(EnumName.Of(update.Package.Reboot.Type)) && !updatelist.Contains(update))
                    {
                        updatelist.Add(update);
                    }
                }
            }

            return updatelist.ToArray();
        }

        /// <summary>
        /// Checks whether a forced reboot is needed after reboot delayed, reboot forced
        /// or shutdown packages are installed.
        /// </summary>
        private bool IsNeedForceRebootAfterRebootDelayedInstallation(Tvsu.Beans.Update[] updates)
        {
            // True as soon as one reboot-delayed, forced-reboot or shutdown update reports
            // INSTALL_SUCCESS; failed ones do not count. Example: a failed delayed package and a
            // successful shutdown package give true.
            bool isNeedReboot = false;
            bool allInstalledSuccessfullyBeforeReboot = false;
            foreach (Tvsu.Beans.Update up in updates)
            {
                if (up.Package.Reboot != null)
                {
                    if (up.Package.Reboot.Type == RebootType.RebootDelayed && up.Status == Tvsu.Beans.UpdateStatus.INSTALL_SUCCESS)
                    {
                        isNeedReboot = true;
                        break;
                    }
                    else if (up.Package.Reboot.Type == RebootType.RebootForced || up.Package.Reboot.Type == RebootType.Shutdown)
                    {
                        if (up.Status == Tvsu.Beans.UpdateStatus.INSTALL_SUCCESS)
                        {
                            isNeedReboot = true;
                            break;
                        }
                    }
                }
            }
            return isNeedReboot && (!allInstalledSuccessfullyBeforeReboot);
        }

        /// <summary>
        /// Record metric event for reboot delayed package installation
        /// </summary>
        private void RecordMetricEventForRebootDelayedInstallation(Tvsu.Beans.Update upd, string reason)
        {
            // Marks the update canceled in the local database with the current time, adds a
            // history entry when WMI export is on, and sends a canceled metric. The client is
            // "user" when the account name contains a fixed temporary-account prefix, otherwise
            // "admin". Example: an empty detect version and package version 2.0 give "none,2.0".
            string client = System.Environment.UserName.Contains("evritra_tmp_") ? "user" : "admin";
            if (upd != null)
            {
                upd.InstallDate = DateTime.Now.Ticks;
                DataBase.Instance.ChangeStatus(upd, Tvsu.Beans.UpdateStatus.CANCELED);
                DataBase.Instance.ChangeInstallDate(upd);
                if (EnvironmentManager.ExportToWmi)
                {                    
                    UpdateHistoryManager uhmanager = new UpdateHistoryManager();
                    uhmanager.SaveUpdateHistory(upd, "Canceled", "");
                }

                string detectVersion = upd.GetDetectVersion();
                string detectVersionForMetric = string.Empty == detectVersion ? "none" : detectVersion;
                detectVersionForMetric = detectVersionForMetric + "," + upd.Package.Version;

                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, upd.Id, upd.Title, EnumName.Of(upd.Package.Severity.Type),
                    "canceled", upd.RepositoryType.ToString(), detectVersionForMetric, client, reason, "");
            }
        }

        /// <summary>
        /// Filter the reboot delayed package if the ac adapter is not plugged in 
        /// and records a metric event.
        /// </summary>
        private ArrayList FilterRebootDelayedPackageIfNoACadapter(ArrayList secondRoundUpdateArray)
        {
            // On AC power (PowerLineStatus Online), returns the input unchanged and leaves the
            // ignore list in EnvironmentManager untouched. Otherwise, including an Unknown status,
            // every reboot-delayed package and its child updates are cancelled and removed.
            // Example: [A delayed, B child of A, C default] on battery gives [C], with A and B in
            // UpdatesToIgnoreDueToNoACPower.
            ArrayList secondRoundUpdatesFinal = secondRoundUpdateArray;
            if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus != System.Windows.Forms.PowerLineStatus.Online)
            {
                EnvironmentManager.UpdatesToIgnoreDueToNoACPower = null;
                ArrayList ignoreRebootDelayPackageList = new ArrayList();
                ArrayList finalUpdates = new ArrayList();
                foreach (Tvsu.Beans.Update up in secondRoundUpdateArray)
                {
                    if (up != null && up.Package.Reboot != null && up.Package.Reboot.Type == RebootType.RebootDelayed)
                    {
                        ProcessACNotPluggedIgnoreUpdate(up, ignoreRebootDelayPackageList, secondRoundUpdateArray);
                    }
                }
                foreach (Tvsu.Beans.Update up in secondRoundUpdateArray)
                {
                    if (!ignoreRebootDelayPackageList.Contains(up))
                    {
                        finalUpdates.Add(up);
                    }
                }
                EnvironmentManager.UpdatesToIgnoreDueToNoACPower = ArrayListToUpdate(ignoreRebootDelayPackageList);
                secondRoundUpdatesFinal = finalUpdates;
            }
            return secondRoundUpdatesFinal;
        }

        /// <summary>
        /// Filter the reboot delayed package if the ac adapter is not plugged in 
        /// and records a metric event.
        /// </summary>
        private ArrayList FilterRebootDelayedPackageIfNoACadapterForEService(ArrayList secondRoundUpdateArray, ref ArrayList ignoredUpdates)
        {
            // Same filter as FilterRebootDelayedPackageIfNoACadapter, but it also hands the
            // ignored updates back through ignoredUpdates so the eService install can report them.
            // On AC power the caller's list is left as passed.
            ArrayList secondRoundUpdatesFinal = secondRoundUpdateArray;
            if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus != System.Windows.Forms.PowerLineStatus.Online)
            {
                EnvironmentManager.UpdatesToIgnoreDueToNoACPower = null;
                ArrayList ignoreRebootDelayPackageList = new ArrayList();
                ArrayList finalUpdates = new ArrayList();
                foreach (Tvsu.Beans.Update up in secondRoundUpdateArray)
                {
                    if (up != null && up.Package.Reboot != null && up.Package.Reboot.Type == RebootType.RebootDelayed)
                    {
                        ProcessACNotPluggedIgnoreUpdate(up, ignoreRebootDelayPackageList, secondRoundUpdateArray);
                    }
                }
                foreach (Tvsu.Beans.Update up in secondRoundUpdateArray)
                {
                    if (!ignoreRebootDelayPackageList.Contains(up))
                    {
                        finalUpdates.Add(up);
                    }
                }
                EnvironmentManager.UpdatesToIgnoreDueToNoACPower = ArrayListToUpdate(ignoreRebootDelayPackageList);
                secondRoundUpdatesFinal = finalUpdates;
                ignoredUpdates = ignoreRebootDelayPackageList;
            }
            return secondRoundUpdatesFinal;
        }

        /// <summary>
        /// The updates that depend on the ignored rebootdelay package should also be ignored.
        /// </summary>
        private void ProcessACNotPluggedIgnoreUpdate(Tvsu.Beans.Update upd, ArrayList ignoreList, ArrayList secondRoundUpdateArray)
        {
            // Cancels one update and, recursively, its child updates. It adds the update to
            // ignoreList, records the cancel metric, marks the task as ignored for no AC, and
            // refreshes corequisite data of the shared updates before reading the child list. An
            // update reached twice appears twice in ignoreList; the Contains test that builds the
            // final list handles that.
            ignoreList.Add(upd);
            this.RecordMetricEventForRebootDelayedInstallation(upd, "Cancelled-ACAdapterNotPluggedIn");
            Tvsu.Engine.UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(upd.Id, Tvsu.Engine.UpdateTaskStatus.IgnoredDueToACNotPlugged);
            Tvsu.Gur.GUR2.CandidateUpdates = updates;
            foreach (Tvsu.Beans.Update up in updates)
            {
                up.LoadUpdateCoreqs();
            }

            if (upd.Detector != null && upd.Detector.ChildUpdates != null)
            {
                foreach (Tvsu.Beans.Update upc in upd.Detector.ChildUpdates)
                {
                    ProcessACNotPluggedIgnoreUpdate(upc, ignoreList, secondRoundUpdateArray);
                }
            }
        }

        private string GetSchedulerParam()
        {
            // Builds the argument string for relaunching the scheduled task from the scheduler's
            // NotifyOptions and SearchMode registry values, and sets notifyMethod to match. An
            // admin policy AdminCommandLine containing "/cm" in any case replaces it. Any
            // exception, such as a missing key (OpenSubKey then returns null), returns what was
            // built so far, possibly empty. An unknown NotifyOptions value also gives an empty
            // result unless the policy applies.
            string strparam = string.Empty;
            string strUserParam = string.Empty;
            try
            {
                string notifyOption = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler").GetValue("NotifyOptions").ToString();
                string searchMode = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler").GetValue("SearchMode").ToString();
                Microsoft.Win32.RegistryKey noSearchUserParam = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Evritra\\System Update\\UserSettings\\General", true);
                if (noSearchUserParam != null && noSearchUserParam.GetValueNames().Contains("AdminCommandLine"))
                {
                    strUserParam = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Evritra\\System Update\\UserSettings\\General").GetValue("AdminCommandLine").ToString();
                }
                switch (notifyOption)
                {
                    case "DOWNLOADANDINSTALL -INCLUDEREBOOT":
                        strparam = "/CM -search C -action INSTALL -includerebootpackages 1,3,4,5 -noicon -noreboot -nolicense -defaultupdate -schtask";
                        notifyMethod = INSTALL;
                        break;
                    case "DOWNLOADANDINSTALL":
                        strparam = "/CM -search C -action INSTALL -nolicense -schtask";
                        notifyMethod = INSTALL;
                        break;
                    case "NOTIFY":
                        // CRITICAL in SearchMode maps to -search C; any other value maps to
                        // -search R.
                        if (searchMode == "CRITICAL")//warning mode
                        {
                            strparam = "/CM -search C -action LIST -nolicense -schtask";
                        }
                        else//notice mode
                        {
                            strparam = "/CM -search R -action LIST -nolicense -schtask";
                        }
                        notifyMethod = LIST;
                        break;
                }
                if (strUserParam.ToLower().Contains("/cm"))
                {
                    strparam = strUserParam;
                }
            }
            catch
            {

            }
            return strparam;
        }

        private string[] GetRefreshedPendingUpdateList(string[] tempPendingList)
        {
            // Runs only when the task database asks for a refresh. It fetches the latest
            // applicable updates and merges them into the secondary database without replacing
            // stored entries. Only pending ids that are still offered are kept, without duplicates
            // and in order, and ids no longer offered are marked installfailed. Example: pending
            // [X, Y, X] with only X offered gives [X] and marks Y failed. Without a refresh, or on
            // any exception, the input list is returned.
            string[] NewPendingUpdateList = tempPendingList;
            try
            {
                if (updatetaskdb.NeedToRefreshUpdateList())
                {
                    ArrayList tempPendingListArray = new ArrayList(tempPendingList);
                    ArrayList ArrayNewPendingUpdateList = new ArrayList();
                    SuSdk.Instance.GetSystemProperties();
                    Tvsu.Beans.Update[] latestUpdates = SuSdk.Instance.GetApplicableUpdates(null, null); //get updates from latest catalog
                    Dictionary<string, Tvsu.Beans.Update> updateHash = new Dictionary<string, Update>();
                    Dictionary<Update, string> updateIDHash = new Dictionary<Update, string>();
                    Tvsu.Engine.SecondaryDataBase.Instance.GetDataBase(ref updateHash, ref updateIDHash);//get local DB
                    foreach (Tvsu.Beans.Update item in latestUpdates) //combine local DB and latest updates to sec DB
                    {
                        if (!updateHash.ContainsKey(item.Id))
                        {
                            updateHash.Add(item.Id, item);
                            updateIDHash.Add(item, item.Id);
                        }
                    }
                    Tvsu.Engine.SecondaryDataBase.Instance.SaveDatabase(updateHash, updateIDHash);

                    foreach (string tempItemid in tempPendingListArray) //check every item in tempPendingListArray to see if it is in latest catalog
                    {
                        bool needRemoveFromTaskList = true;
                        foreach (Update item in latestUpdates)
                        {
                            if (tempItemid == item.Id)
                            {
                                needRemoveFromTaskList = false;
                                break;
                            }
                        }
                        if (needRemoveFromTaskList) //This task list item can't found in latest repository
                        {
                            tvsuLogger.Info(string.Format("{0} need remove from list, set status install failed", tempItemid));
                            updatetaskdb.ChangeUpdateTaskStatus(tempItemid, Tvsu.Engine.UpdateTaskStatus.installfailed);
                        }
                        else if (!ArrayNewPendingUpdateList.Contains(tempItemid))
                        {
                            ArrayNewPendingUpdateList.Add(tempItemid);
                        }
                    }
                    NewPendingUpdateList = ArrayNewPendingUpdateList.ToArray(typeof(string)) as string[];
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception: GetRefreshedPendingUpdateList " + ex.Message);
            }
            return NewPendingUpdateList;
        }
        #endregion
        #region Launch Process
        /// <summary>
        /// Represents the application start when is set to start from command line.
        /// </summary>
        /// <param name="arguments">The arguments send as command line parameters</param>
        public void StartCommanLineParameters(String[] arguments)
        {
            // The first argument picks the path by case-insensitive prefix: SEARCH or INSTALL go
            // to the eService path, PENDINGTASK resumes a scheduled task, and anything else is
            // parsed as flags.
            if(arguments[0].ToUpper().StartsWith("SEARCH") || arguments[0].ToUpper().StartsWith("INSTALL"))
            {
                StartCommanLineParametersForEService(arguments);
            }
            else if (arguments[0].ToUpper().StartsWith("PENDINGTASK"))
            {
                StartCommanLineParametersForPendingTask(arguments);
            }
            else
            {
                try
                {
                    bDeleteSession = true;

                    GUIManager.InitializeGUI();
                    // Returns from inside the try, so the finally block still runs: WMI export if
                    // enabled, StopService, and the reboot check, which is false this early.
                    if (!ValidateArguments(arguments))
                    {
                        return;
                    }

                    // A login-schedule run only removes the login task, and skips even that when
                    // that work folder exists. It returns before any search.
                    if (IsLoginSchedule)
                    {
                        if (!Directory.Exists("c:\\SWWORK\\"))
                        {
                            UpdateScheduleTask();
                        }
                        return;
                    }


                    // No connection-settings dialog during the unattended search. It is turned on
                    // again just before a GUI is started.
                    ConnectionSettings.ShowDialog = false;
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    try
                    {
                        MetricCollection.LaunchMode = "manual";
                        // Schedule runs report auto and create the task list before searching.
                        if (IsSchedule)
                        {
                            MetricCollection.LaunchMode = "auto";
                            updatetaskdb.CreatUpateTaskListBeforeSchedulerSearch();
                        }
                        MetricCollection.AppOpened(MetricCollection.LaunchMode);

                        sw.Start();
                        SearchForUpdates();
                        sw.Stop();
                        // An empty result is reported as up to date, and a scheduled run deletes
                        // its task list.
                        if (updates.Length == 0)
                        {
                            string resultText = Tvsu.Util.MetricCollectionSub.CheckResult.NewUpdatesAvailable.ToString()
                                + "(rc=" + ProgressThreadEService.ResultStatus.UP_TO_DATE.ToString().ToLower() + ")";
                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode, MetricCollection.RepoType, resultText, sw.Elapsed.TotalSeconds.ToString());
                            if (IsSchedule)
                            {
                                tvsuLogger.Info("Schedule mode and found no update, delete task list");
                                updatetaskdb.DeleteUpdateTaskList();
                            }
                        }
                        else
                        {
                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode, MetricCollection.RepoType, Tvsu.Util.MetricCollectionSub.CheckResult.NewUpdatesAvailable.ToString(), sw.Elapsed.TotalSeconds.ToString());
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // If RestartNeededException arrives and the new terms are not accepted,
                        // the run switches to the terms tray prompt. If they are accepted, the
                        // exception is rethrown to the outer handler, which restarts the
                        // application. Other errors are only recorded as a failed-search metric.
                        if (ex is RestartNeededException)
                        {
                            if (!Tools.NewEULAAccepted())
                            {
                                bUTSTrayPrompt = true;
                            }
                            else
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            string res = Tvsu.Util.MetricCollectionSub.CheckResult.SearchUpdateFailed.ToString()
                                + string.Format("(rc={0},reason={1})", ProgressThreadEService.HandleResultStatus(ex), ex.Message);
                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode, MetricCollection.RepoType, res, sw.Elapsed.TotalSeconds.ToString());
                        }
                    }

                    if (bUTSTrayPrompt)
                    {
                        LaunchBallon();
                    }
                    else
                    {
                        // Narrowing order: the predicate list first, then -packagetypes, then
                        // -includerebootpackages; each step replaces updates.
                        FilterUpdates();
                        if (this.includePackageTypes)
                        {
                            updates = this.FilterUpdatesByPackageType(updates);
                        }
                        if (this.includerebootpackages)
                        {
                            updates = this.FilterUpdatesByRebootType(updates);
                        }

                        Tools.RecordCriticalUpdateForMetro(updates);
                      
                        tvsuLogger.Info("Notify method:" + this.notifyMethod);
                        switch (this.notifyMethod)
                        {
                            case LIST:
                                // LIST does no work here; the pick list is offered later through
                                // the balloon.
                                if (updates.Length != 0)
                                {
                                    bDeleteSession = false;
                                }
                                break;
                            case DOWNLOAD:
                                if (IsSchedule)
                                {
                                    updatetaskdb.CreateUpdateTaskListBeforeDownloadAndInstall(updates);
                                }

                                // The exit code reflects how many returned updates are not
                                // DOWNLOAD_SUCCESS: none, all or some, with a separate code for an
                                // empty set. Example: three updates with one not downloaded take
                                // the "some" branch, and all three not downloaded exits the
                                // application.
                                this.DownloadUpdates();
                                if (updates.Length != 0)
                                {
                                    int updateNumber = updates.Length;
                                    int outOfDateNumber = 0;

                                    foreach (Update up in updates)
                                    {
                                        if (Tvsu.Beans.UpdateStatus.DOWNLOAD_SUCCESS != up.Status)
                                        {
                                            outOfDateNumber += 1;
                                        }
                                    }
                                    if (0 == outOfDateNumber)
                                    {
                                        Environment.ExitCode = 0x00004e20;

                                        tvsuLogger.Info("Notify Method:Download, Downloaded all packages");
                                    }
                                    else if (outOfDateNumber == updateNumber)
                                    {
                                        Environment.ExitCode = 0x00004E22;
                                        tvsuLogger.Info("Notify Method:Download, Downloaded no packages");

                                        ExitApplication();
                                    }
                                    else
                                    {
                                        Environment.ExitCode = 0x00004e21;

                                        tvsuLogger.Info("Notify Method:Download, Downloaded some packages");
                                    }
                                }
                                else
                                {
                                    Environment.ExitCode = 0x00004E23;
                                    tvsuLogger.Info("Notify Method:Download, Packages not found.");
                                }                               
                                break;
                            case INSTALL:
                                // INSTALL: the first round installs packages that need no reboot,
                                // and the second round installs the remaining reboot-bearing ones
                                // after any needed prompt. The flags are then recomputed from the
                                // actual results to choose the reboot follow-up.
                                if (IsSchedule)
                                {
                                    updatetaskdb.CreateUpdateTaskListBeforeDownloadAndInstall(updates);
                                }

                                #region Two rounds for installation---Part1
                                tvsuLogger.Info("run after check notify method");

                                //first round
                                ArrayList firstRoundUpdateList = new ArrayList();
                                foreach (Tvsu.Beans.Update upd in updates)
                                {
                                    // First-round candidates are Default or RebootRequired
                                    // packages whose corequisite chain carries no reboot.
                                    if (upd.Package.Reboot != null)
                                    {
                                        if (upd.Package.Reboot.Type == RebootType.Default || (upd.Package.Reboot.Type == RebootType.RebootRequired))
                                        {
                                            if (!FilterCoreqReboot(upd))
                                            {
                                                firstRoundUpdateList.Add(upd);
                                            }
                                        }
                                    }
                                }
                                Tvsu.Beans.Update[] firstRoundUpdates = ArrayListToUpdate(firstRoundUpdateList);
                                this.DownloadAndInstallSpecificUpdates(ref firstRoundUpdates);

                                // rebootReqAfter is set when any first-round RebootRequired
                                // package has a status other than INSTALL_FAILED.
                                foreach (Tvsu.Beans.Update update in firstRoundUpdates)
                                {
                                    if (update.Package.Reboot != null && update.Package.Reboot.Type == RebootType.RebootRequired && update.Status != Tvsu.Beans.UpdateStatus.INSTALL_FAILED)
                                    {
                                        this.rebootReqAfter = true;
                                        break;
                                    }
                                }
                                #endregion

                                #region Two rounds for installation---Part2
                                //second round
                                foreach (Tvsu.Beans.Update upd in updates)
                                {
                                    // Scans all updates, not only the second round, for the reboot
                                    // types present, which drive the prompts below.
                                    if (upd.Package.Reboot != null)
                                    {
                                        if (upd.Package.Reboot.Type == RebootType.RebootDelayed)
                                        {
                                            this.hasRebootDelayed = true;
                                        }
                                        else if (upd.Package.Reboot.Type == RebootType.RebootForced)
                                        {
                                            this.hasRebootForced = true;
                                        }
                                        else if (upd.Package.Reboot.Type == RebootType.Shutdown)
                                        {
                                            this.hasRebootShutDown = true;
                                        }
                                    }
                                }

                                if (this.hasRebootForced || this.hasRebootShutDown)
                                {
                                    this.rebootForced = true;
                                }
                                // Marks the second round as not yet attempted, so LaunchBallon and
                                // ShowUpdates show the pre-install reboot prompt.
                                hasTryInstallRebootDelayed = false;
                                ArrayList secondRoundUpdateList = new ArrayList();

                                // Reboot-delayed packages go through the prompt first.
                                // Forced-reboot or shutdown sets without delayed ones go through
                                // the same prompt, optionally after writing the relaunch Run
                                // value. LaunchBallon blocks in its tray loop until that loop is
                                // ended.
                                if (this.hasRebootDelayed)
                                {
                                    this.LaunchBallon();
                                }
                                else if (this.rebootForced)
                                {
                                    int iOperRst = 1;
                                    if (showSchedulerLic)
                                    {
                                        // The Run value relaunches the same command after an
                                        // external reboot. Example: arguments "-search C -action
                                        // INSTALL" give the install folder followed by "Tvsu.exe
                                        // /CM -search C -action INSTALL".
                                        string valuedata = EnvironmentManager.InstallDirectory + "Tvsu.exe /CM";

                                        foreach (string temp in arguments) //concat arguments
                                        {
                                            valuedata += " ";
                                            valuedata += temp;
                                        }

                                        iOperRst = RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                                           "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "TVSUAfterExternalReboot", valuedata);
                                        if (1 == iOperRst)
                                        {
                                            tvsuLogger.Info("Write Registry Run value TVSUAfterExternalReboot failed.");
                                        }
                                    }
                                    this.LaunchBallon();
                                    // iOperRst is 0 only if the value was written, so the Run
                                    // value is removed after the prompt only in that case. Without
                                    // -scheduler it stays 1 and nothing is deleted.
                                    if (iOperRst == 0)
                                    {
                                        DeleteRegRun();
                                    }
                                }
                                // Second round: every update with a Reboot element that was not in
                                // the first round. That covers reboot-type packages and the
                                // Default or RebootRequired packages held back for their
                                // corequisite chain. Reboot-delayed ones are dropped when not on
                                // AC power.
                                foreach (Tvsu.Beans.Update upd in updates)
                                {
                                    if (upd.Package.Reboot != null && !firstRoundUpdateList.Contains(upd))
                                    {
                                        secondRoundUpdateList.Add(upd);
                                    }
                                }
                                secondRoundUpdateList = this.FilterRebootDelayedPackageIfNoACadapter(secondRoundUpdateList);
                                Tvsu.Beans.Update[] secondRoundUpdates = ArrayListToUpdate(secondRoundUpdateList);
                                this.DownloadAndInstallSpecificUpdates(ref secondRoundUpdates);
                                // From here on, a pending reboot-delayed package no longer
                                // triggers the pre-install prompt.
                                hasTryInstallRebootDelayed = true;
                                #region regsiter
                                // Any successful reboot-delayed, forced-reboot or shutdown install
                                // leads to the countdown window, which restarts the system on OK
                                // or after five minutes.
                                if (IsNeedForceRebootAfterRebootDelayedInstallation(updates))
                                {                                    
                                    ShowRebootCountingDownWindow();
                                }
                                #endregion
                                #endregion

                                this.hasInstallFailed = HasUpdateInstallFailed(updates);
                                // Recomputed from the results, rebootForced now means a
                                // forced-reboot or shutdown package actually installed. That
                                // suppresses the reboot-required balloon and the final balloon
                                // below.
                                this.rebootForced = false;//this needed because we need to start counting down the rebootforced
                                foreach (Tvsu.Beans.Update upd in updates)
                                {
                                    if (upd.Package.Reboot != null)
                                    {
                                        if (upd.Package.Reboot.Type == RebootType.RebootForced || upd.Package.Reboot.Type == RebootType.Shutdown)
                                        {
                                            if (upd.Status == Tvsu.Beans.UpdateStatus.INSTALL_SUCCESS)
                                            {
                                                this.rebootForced = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                //When update installation has completed.
                                if (!this.noicon)
                                {
                                    // With the tray allowed, a required reboot is offered through
                                    // the balloon. If the user accepted it in ShowUpdates,
                                    // rebootNow triggers the reboot here.
                                    if (this.rebootReqAfter && !this.noreboot && !this.rebootForced)
                                    {
                                        this.LaunchBallon();
                                    }

                                    if (this.rebootNow)
                                    {
                                        this.RebootSystem();
                                    }
                                }

                                // With -noicon plus -rebootprompt the question is asked directly,
                                // and declining clears rebootReqAfter so the final block does not
                                // reboot. Without -rebootprompt the final block reboots
                                // unattended.
                                if (this.rebootReqAfter && !this.noreboot && this.noicon && this.rebootprompt)
                                {
                                    string message = NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
                                    string message1 = ResourceManager.ProductName;
                                    string title = NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];

                                    Messages.MessageChoice rv = Messages.ShowStaticMessage(message, message1,
                                        Messages.MessageType.QUESTION);
                                    if (rv == Messages.MessageChoice.OK)
                                    {
                                        this.RebootSystem();
                                    }
                                    else
                                    {
                                        this.rebootReqAfter = false;
                                    }
                                }
                                break;
                        }

                        // Everything below is skipped for an empty result, so no balloon appears
                        // and no exit code is set here.
                        if (updates.Length != 0)
                        {
                            // With noreboot in effect, a successful RebootRequired install is
                            // reported through exit code 3010, and the final block does not
                            // reboot.
                            if (this.noreboot && INSTALL == this.notifyMethod)
                            {
                                foreach (Update up in updates)
                                {
                                    if (up.Package.Reboot != null && up.Package.Reboot.Type == RebootType.RebootRequired &&
                                        up.Status == UpdateStatus.INSTALL_SUCCESS)
                                    {
                                        Environment.ExitCode = 3010;

                                        break;
                                    }
                                }
                            }

                            if (this.notifyMethod == INSTALL)
                            {
                                // For INSTALL, the final balloon is suppressed in -noicon mode,
                                // after a successful forced-reboot or shutdown install, or once a
                                // reboot was accepted. Other actions end with the balloon.
                                if (this.noicon || this.rebootForced || this.rebootNow)
                                {
                                    if (sdk != null)
                                    {
                                        sdk.ShutDownApplication();
                                    }
                                    tvsuLogger.Info("Packages found, and balloon been suppressed");
                                }
                                else
                                {
                                    this.LaunchBallon();
                                    tvsuLogger.Info("Packages found, and balloon been displayed");
                                }
                            }
                            else
                            {
                                this.LaunchBallon();
                                tvsuLogger.Info("Packages found, and balloon been displayed");
                            }
                        }
                        else
                        {
                            tvsuLogger.Info("Packages not found, and balloon been suppressed");
                        }
                    }
                }
                catch (RestartNeededException)
                {
                    // On a restart request the SDK is shut down and the application restarted.
                    // HelpCenterServiceDisableException exits, another running instance ends
                    // silently, and anything else is logged.
                    if (sdk != null)
                    {
                        sdk.ShutDownApplication();
                    }
                    SuSdk.RestartApplication();
                }
                catch (HelpCenterServiceDisableException)
                {
                    if (sdk != null)
                    {
                        sdk.ShutDownApplication();
                    }
                    tvsuLogger.Close();
                    ExitApplication();
                }
                catch (AnotherInstanceRunningException)
                {

                }
                catch (Exception ex)
                {
                    tvsuLogger.Severe("Error on command line parameters", ex);
                }
                finally
                {
                    // Runs on every exit from the try, including invalid arguments and early
                    // returns: WMI export, StopService, then the reboot check. An unattended
                    // reboot happens only for a -noicon INSTALL whose required reboot was neither
                    // suppressed nor declined.
                    if (EnvironmentManager.ExportToWmi)
                    {
                        //export update history xml to wmi
                        UpdateHistoryManager uhmanager = new UpdateHistoryManager();
                        uhmanager.ExportUpdateHistoryToWmi();
                    }

                    Tools.StopService();
                    if (!noreboot && rebootReqAfter && noicon && (INSTALL == notifyMethod))
                    {
                        RebootSystem();
                    }
                    else
                    {
                        tvsuLogger.Info("Installation completed, and reboot been suppressed");
                    }
                }
            }            
        }
        #endregion     

        #region Launch Command ine parameters for scheduler
        private void StartCommanLineParametersForPendingTask(String[] arguments)
        {
            try
            {
                // Waits for a connection, with up to 16 checks about 20 seconds apart. Without
                // one, nothing is resumed and the task list is left as it is.
                if (!IsInternetConnected(true))
                {
                    tvsuLogger.Info("internet is not connected!");
                    return;
                }
                tvsuLogger.Info("Begin StartCommanLineParametersForPendingTask");
                // Treated as a scheduler run, so no license notice is shown before installing.
                this.showSchedulerLic = true;
                MetricCollection.LaunchMode = "auto";
                MetricCollection.AppOpened(MetricCollection.LaunchMode);

                //Get stage first
                string stage = updatetaskdb.GetUpdateTaskStage();
                tvsuLogger.Info("CheckUpdateTasklist get stage is " + stage);
                // The stored stage decides: idle discards the list, downloading or installing
                // resumes it, and checking relaunches the scheduled search. Any other stage does
                // nothing.
                if (UpdateTaskStage.idle.ToString() == stage)
                {
                    tvsuLogger.Info("Stage is Idle, delete udpate task list");
                    updatetaskdb.DeleteUpdateTaskList();
                }
                else if (UpdateTaskStage.downloading.ToString() == stage ||
                    UpdateTaskStage.installing.ToString() == stage)
                {
                    tvsuLogger.Info(string.Format("Stage is {0}, check update task list", stage));
                    // Get update task array list
                    string[] pendinglist = updatetaskdb.GetTaskPendingUpdateList();
                    // An empty or unreadable pending list is discarded.
                    if (pendinglist == null || pendinglist.Length == 0)
                    {
                        tvsuLogger.Info("can't get pending task list or list is empty");
                        updatetaskdb.DeleteUpdateTaskList();
                        return;
                    }
                    string[] RefreshedPendingList = this.GetRefreshedPendingUpdateList(pendinglist);

                    if (RefreshedPendingList != null && RefreshedPendingList.Length != 0)
                    {
                        ArrayList firstRoundUpdateList = new ArrayList();

                        ArrayList secondRoundUpdateList = new ArrayList();
                        ArrayList hasRebootForcedList = new ArrayList();

                        Dictionary<string, Tvsu.Beans.Update> updateHash = new Dictionary<string, Update>();
                        Dictionary<Update, string> updateIDHash = new Dictionary<Update, string>();
                        // The secondary database saved by a scheduled search maps ids back to
                        // Update objects; without it nothing can be resumed.
                        Tvsu.Engine.SecondaryDataBase.Instance.GetDataBase(ref updateHash, ref updateIDHash);
                        if (updateHash == null || updateHash.Count == 0)
                        {
                            tvsuLogger.Severe("Secondary database invalid, can't found update information");
                            return;
                        }
                        tvsuLogger.Info("Start round for pending task list");
                        foreach (string updateId in RefreshedPendingList)
                        {
                            // Classification: forced-reboot and shutdown packages go to a deferred
                            // list and reboot-delayed ones to the second round. The rest go to the
                            // first round, except those whose corequisite chain carries a reboot,
                            // which are left out of this run.
                            Tvsu.Beans.Update upd = updateHash[updateId];
                            if (upd != null && upd.Package.Reboot != null)
                            {
                                tvsuLogger.Info("Add pending task:" + upd.Id);
                                if ((upd.Package.Reboot.Type == RebootType.RebootForced || upd.Package.Reboot.Type == RebootType.Shutdown))
                                {
                                    tvsuLogger.Info(string.Format("{0} is reboot forced or shutdown, third round", upd.Id));
                                    hasRebootForcedList.Add(upd);
                                    // hasRebootForced follows the first forced or shutdown package
                                    // found, so the message says reboot or shutdown according to
                                    // that one.
                                    hasRebootForced = ((Update)hasRebootForcedList[0]).Package.Reboot.Type == RebootType.RebootForced;
                                    rebootForced = true;
                                }
                                else if ((upd.Package.Reboot.Type == RebootType.RebootDelayed))
                                {
                                    tvsuLogger.Info(string.Format("{0} is reboot delayed, second round", upd.Id));
                                    secondRoundUpdateList.Add(upd);
                                    hasRebootDelayed = true;
                                }
                                else if (!FilterCoreqReboot(upd))
                                {
                                    tvsuLogger.Info(string.Format("{0} is first round", upd.Id));
                                    firstRoundUpdateList.Add(upd);
                                }
                            }
                        }

                        sdk = SuSdk.Instance;

                        // The first round installs without any prompt.
                        if (firstRoundUpdateList.Count > 0)
                        {
                            Tvsu.Beans.Update[] firstRoundUpdates = ArrayListToUpdate(firstRoundUpdateList);
                            this.DownloadAndInstallSpecificUpdates(ref firstRoundUpdates);
                        }

                        // The prompt set is the reboot-delayed packages plus at most the first
                        // forced or shutdown package. Without delayed packages, it is that first
                        // forced or shutdown package alone.
                        if (hasRebootDelayed)
                        {
                            ArrayList arrTemp = new ArrayList();
                            if (secondRoundUpdateList.Count > 0)
                            {
                                arrTemp.AddRange(secondRoundUpdateList);
                                if (rebootForced && hasRebootForcedList.Count > 0)
                                {
                                    arrTemp.Add(hasRebootForcedList[0]);
                                }
                                updates = ArrayListToUpdate(arrTemp);
                            }
                        }
                        else
                        {
                            Tvsu.Beans.Update[] hasRebootForcedUpdates = ArrayListToUpdate(hasRebootForcedList);

                            updates = new Tvsu.Beans.Update[1];
                            updates[0] = hasRebootForcedUpdates[0];
                        }

                        GUIManager.InitializeGUI();
                        // Same prompt as LaunchBallon's direct dialog. OK forces default-update
                        // mode, so StartGUI opens the install progress window with the updates
                        // left after the AC filter. Cancel marks them failed and records
                        // cancellation for reboot-delayed ones.
                        if (Tools.IsWin8() && IsMetroMode())
                        {
                            ShowToastMessage();
                        }

                        string strmag = string.Empty;
                        if (hasRebootDelayed)
                        {
                            strmag = NlsResources.Instance.TranslatedStrings["SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT_FOR_REBOOTDELAYED"] + "\n\n";
                        }
                        else
                        {
                            string strRS = hasRebootForced ? NlsResources.Instance.TranslatedStrings["S_REBOOT"] : NlsResources.Instance.TranslatedStrings["S_SHUTDOWN"];
                            strmag = ResourceManager.GetString("SCHEDULE_CRITICAL_MESSAGEBOX_CONTENT", strRS) + "\n\n";
                        }

                        string title = ResourceManager.ProductName;
                        char c = (char)0x2022;

                        string updateTitles = string.Empty;

                        foreach (Tvsu.Beans.Update up in updates)
                        {
                            if (up.Package.Reboot != null)
                            {
                                if (up.Package.Reboot.Type == RebootType.RebootDelayed || up.Package.Reboot.Type == RebootType.RebootForced || up.Package.Reboot.Type == RebootType.Shutdown)
                                {
                                    updateTitles += c.ToString() + " " + up.Title + "\r\n";
                                }
                            }
                        }

                        strmag += updateTitles + "\r\n";

                        Messages.MessageChoice rv = Messages.ShowStaticMessage(strmag, title,
                            Messages.MessageType.INFORMATIONWITHCANCEL);
                        if (rv == Messages.MessageChoice.OK)
                        {
                            tvsuLogger.Info("Install pending task:" + updates[0].Id);
                            ConnectionSettings.ShowDialog = true;
                            EnvironmentManager.BDefaultUpdate = true;
                            ArrayList list = new ArrayList();
                            list.AddRange(updates);
                            updates = ArrayListToUpdate(FilterRebootDelayedPackageIfNoACadapter(list));
                            StartGUI();
                        }
                        else
                        {
                            foreach (Tvsu.Beans.Update up in updates)
                            {
                                updatetaskdb.ChangeUpdateTaskStatus(up.Id, Tvsu.Engine.UpdateTaskStatus.installfailed);
                                if (up.Package.Reboot != null && up.Package.Reboot.Type == RebootType.RebootDelayed)
                                {
                                    RecordMetricEventForRebootDelayedInstallation(up, "Cancelled-BeforeInstallationOfRebootDelayedPackagesUserCancelled");
                                }
                            }
                        }
                    }
                }
                else if (UpdateTaskStage.checking.ToString() == stage)
                {
                    // A run interrupted while checking is restarted. The list is discarded, and
                    // the kernel executable is relaunched without a window using the scheduler
                    // arguments, but only if its file trust status is Healthy. This process then
                    // exits.
                    tvsuLogger.Info(string.Format("Stage is checking, delete udpate list", stage));
                    updatetaskdb.DeleteUpdateTaskList();

                    string strpath = EnvironmentManager.InstallDirectory + "tvsukernel.exe";

                    if (FileValidator.GetTrustStatus(strpath) == TrustStatus.Healthy)
                    {
                        string param = this.GetSchedulerParam();
                        tvsuLogger.Info("call schedule task again, param from registry");
                        ProcessStartInfo procStartInfo = new ProcessStartInfo();
                        Process process = new Process();
                        procStartInfo.FileName = strpath;
                        procStartInfo.Arguments = param;
                        procStartInfo.CreateNoWindow = true;
                        procStartInfo.UseShellExecute = false;
                        process.StartInfo = procStartInfo;
                        process.Start();
                    }
                    ExitApplication();
                }
            }
            catch (Exception e)
            {
                tvsuLogger.Info("Exception: StartCommanLineParametersForPendingTask " + e.Message);
            }
        }
        #endregion

        #region Clean up
        /// <summary>
        /// Deletes the result, progress, confirmation and package request files left by a previous
        /// eService run. Because one try covers the loop, the first failing delete stops the rest
        /// and is only logged.
        /// </summary>
        private void CleanUpBeforeEServiceSearch()
        {
            try
            {
                string fileName = string.Empty;
                ArrayList cleanupList = new ArrayList();

                fileName = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\searchresult.xml");
                cleanupList.Add(fileName);

                fileName = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\searchprogress.xml");
                cleanupList.Add(fileName);

                fileName = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\installresult.xml");
                cleanupList.Add(fileName);

                fileName = Path.Combine(EnvironmentManager.GetAppDataFolder(), "confirmation.xml");
                cleanupList.Add(fileName);

                fileName = Path.Combine(EnvironmentManager.GetAppDataFolder(), "packagetoinstall.xml");
                cleanupList.Add(fileName);

                foreach (string sFile in cleanupList)
                {
                    if(File.Exists(sFile))
                    {
                        File.Delete(sFile);
                    }
                }
            }
            catch (System.Exception ex)
            {
                tvsuLogger.Severe("An error ocurred while cleanup xml files", ex);
            }
        }
        #endregion

        #region EService launch commad  line process
        /// <summary>
        /// The progress thread performs the eService search, and its returned array replaces
        /// updates.
        /// </summary>
        private void SearchForUpdatesEService()
        {
            ProgressThreadEService thread = new ProgressThreadEService(ProgressThreadEService.ProgressType.SEARCH);
            updates = thread.StartSearch();
        }

        /// <summary>
        /// Serializes updates with BinaryFormatter to the temporary file, then deletes the old file
        /// and moves the new one into place, so a serialization failure leaves the previous
        /// database. Errors are logged, not thrown.
        /// </summary>
        private void SaveDatabase()
        {
            FileStream file = null;
            try
            {
                file = new FileStream(dbDirectory + dbFileTemp, FileMode.Create);
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Serialize(file, updates);
                file.Close();
                file = null;

                File.Delete(dbDirectory + dbFile);
                File.Move(dbDirectory + dbFileTemp, dbDirectory + dbFile);
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error saving the database", ex);
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Writes the search result for the eService caller, creating the document with root
        /// Packages when XmlHelp.CreateXmlFolder reports true. It appends one Package element per
        /// update, with an id attribute and child elements for title, first installer URL,
        /// corequisite ids, versions, severity, reboot type, sizes, and the first readme and
        /// license URLs. An empty result instead marks the progress file finished at 100 and exits.
        /// </summary>
        private void LogSearchResultForEService()
        {
            try
            {
                if (XmlHelp.CreateXmlFolder(StrXmlFileForEService))
                {
                    StrXmlFileRootNodeName = "Packages";
                    if (!XmlHelp.CreateXmlDocument(StrXmlFileForEService, StrXmlFileRootNodeName, "utf-8", null))
                    {
                        return;
                    }
                }

                if (updates != null && updates.Length != 0)
                {
                    foreach (Tvsu.Beans.Update up in updates)
                    {
                        propertyList.Clear();
                        propertyList.Add("id", up.Id);

                        childnodeList.Clear();
                        childnodeList.Add("Title", up.Title);

                        IList installerFiles = up.GetInstallerFiles();
                        if (installerFiles != null && installerFiles.Count > 0)
                        {
                            childnodeList.Add("Url", ((FileToDownloadBean)installerFiles[0]).ServerPath);
                        }
                        else
                        {
                            childnodeList.Add("Url", "");
                        }

                        if (up.Detector.CoreqUpdates != null)
                        {
                            string dependency = "";
                            for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
                            {
                                dependency = dependency + up.Detector.CoreqUpdates[i].Id + ",";
                            }
                            // Corequisite ids are joined with commas and the trailing comma is
                            // removed. Example: ids A and B give "A,B", and an empty corequisite
                            // array gives "".
                            childnodeList.Add("Dependency", dependency.Length > 0 ? dependency.Substring(0, dependency.Length - 1) : "");
                        }
                        else
                        {
                            childnodeList.Add("Dependency", "");
                        }

                        childnodeList.Add("Version", up.Package.Version);
                        childnodeList.Add("InstalledVersion", up.Package.InstalledVersion);
                        childnodeList.Add("Severity", EnumName.Of(up.Package.Severity.Type));
                        // A missing Reboot element is written as the Default reboot type name.
                        childnodeList.Add("RebootType", up.Package.Reboot == null ? EnumName.Of(RebootType.Default) : EnumName.Of(up.Package.Reboot.Type));
                        childnodeList.Add("DownloadSize", up.DownloadSize.ToString());
                        childnodeList.Add("DiskSpaceNeeded", up.DiskSpaceNeeded.ToString());

                        IList readmeFiles = up.GetReadmeFiles();
                        if (readmeFiles != null && readmeFiles.Count > 0)
                        {
                            childnodeList.Add("ReadMe", ((FileToDownloadBean)readmeFiles[0]).ServerPath);
                        }
                        else
                        {
                            childnodeList.Add("ReadMe", "");
                        }

                        IList licenseFiles = up.GetLicenseFiles();
                        if (licenseFiles != null && licenseFiles.Count > 0)
                        {
                            childnodeList.Add("License", ((FileToDownloadBean)licenseFiles[0]).ServerPath);
                        }
                        else
                        {
                            childnodeList.Add("License", "");
                        }

                        XmlHelp.InsertNode(strXmlFileForEService, "Packages", "Package", true, propertyList, null, childnodeList, null);
                    }
                }
                else
                {
                    XmlHelp.UpdateNode(StrProgressFileForEService, "Progress", "Percentage", "100");
                    XmlHelp.UpdateNode(StrProgressFileForEService, "Progress", "Step", "Finished");
                    ExitApplication();
                }
            }
            catch (Exception ex)
            {
                // Any error is rethrown as a plain Exception that carries the original message.
                throw new Exception("LogSearchResultForEService catch an error:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the eService request file and returns the uppercased id attributes of
        /// /PackagesToInstall/Package elements, skipping elements without an id. A missing or
        /// malformed file returns null, which the caller treats as no request.
        /// </summary>
        private List<string> GetPackageToInstallList(string strPackageToInstallFile)
        {
            try
            {
                List<string> packageIdList = new List<string>();
                StreamReader reader = new StreamReader(strPackageToInstallForEService, true);
                // DTDs are ignored and no resolver is set, so external entities are not fetched
                // while parsing.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Ignore;

                XPathDocument document = new XPathDocument(XmlReader.Create(reader, settings));
                XPathNodeIterator iterator = document.CreateNavigator().Select("/PackagesToInstall/Package");
                while (iterator.MoveNext())
                {
                    if (iterator.Current.HasAttributes)
                    {
                        string id = iterator.Current.GetAttribute("id", string.Empty);
                        if (!string.IsNullOrEmpty(id))
                        {
                            packageIdList.Add(id.ToUpper());
                        }
                    }
                }
                return packageIdList;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Entry for eService requests. SEARCH resets the session files, searches, saves the
        /// database for a later INSTALL request and writes the result XML. INSTALL deletes old
        /// confirmation and result files, loads the requested updates from that database and asks
        /// for confirmation. It writes confirmation.xml with Yes or No, exits on No, and on Yes
        /// installs after the AC filter and may show the reboot countdown.
        /// </summary>
        public void StartCommanLineParametersForEService(String[] arguments)
        {
            // Both modes are set for the rest of the process before either request type runs.
            EnvironmentManager.BOOBEUpdate = true;
            EnvironmentManager.BEServiceMode = true;
            sdk = SuSdk.Instance;
            MetricCollection.LaunchMode = "eservice";
            MetricCollection.AppOpened(MetricCollection.LaunchMode);
            if (arguments[0].ToUpper().StartsWith("SEARCH"))
            {
                strXmlFileForEService = EnvironmentManager.GetAppDataFolder() + "sessionSE\\searchresult.xml";
                XmlHelp.StrXmlFileForEService = strXmlFileForEService;
                strProgressFileForEService = EnvironmentManager.GetAppDataFolder() + "sessionSE\\searchprogress.xml";
                XmlHelp.StrProgressFileForEService = strProgressFileForEService;
                CleanUpBeforeEServiceSearch();
                SearchForUpdatesEService();
                SaveDatabase();
                LogSearchResultForEService();
            }
            else if (arguments[0].ToUpper().StartsWith("INSTALL"))
            {
                strXmlFileForEService = EnvironmentManager.GetAppDataFolder() + "sessionSE\\installresult.xml";
                XmlHelp.StrXmlFileForEService = strXmlFileForEService;
                string confirmationFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), "confirmation.xml");
                try
                {
                    if (File.Exists(confirmationFile))
                    {
                        File.Delete(confirmationFile);
                    }
                    if (File.Exists(strXmlFileForEService))
                    {
                        File.Delete(strXmlFileForEService);
                    }
                }
                catch (System.Exception ex)
                {
                    tvsuLogger.Severe("An error ocurred while delete files", ex);
                }

                strPackageToInstallForEService = Path.Combine(EnvironmentManager.GetAppDataFolder(), "packagetoinstall.xml");
                XmlHelp.StrPackageToInstallForEService = strPackageToInstallForEService;
                List<string> packageIdList = this.GetPackageToInstallList(strPackageToInstallForEService);
                // Nothing is installed when the request file is missing or malformed.
                if (packageIdList != null)//packageToInstall.xml exists and is well formed
                {
                    // updates now holds only the stored updates whose ids were requested. If the
                    // database could not be read, it keeps its previous value.
                    InitializeDataBase(packageIdList);

                    // Any requested reboot-delayed package changes the confirmation dialog.
                    foreach (var updt in updates)
                    {
                        if (updt != null && packageIdList.Exists(delegate(string p) { return string.Compare(p, updt.Id, true) == 0; })
                            && updt.Package != null && updt.Package.Reboot != null && updt.Package.Reboot.Type == RebootType.RebootDelayed)
                        {
                            hasRebootDelayed = true;
                            break;
                        }
                    }

                    PromptForEService dialog = new PromptForEService();
                    dialog.ShowConfirmationDialog(hasRebootDelayed);
                    if (dialog.DialogResult == true)
                    {
                        try
                        {
                            string filePath = Path.Combine(EnvironmentManager.GetAppDataFolder(), "confirmation.xml");
                            XmlDocument doc = new XmlDocument();

                            XmlDeclaration xmldecl;
                            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

                            //The newly created declaration is added to the document before the root element.
                            XmlElement root = doc.DocumentElement;
                            doc.InsertBefore(xmldecl, root);

                            //append new node
                            XmlElement ConfirmationNode = doc.CreateElement("Confirmation");
                            // The file is an XML declaration followed by a Confirmation element
                            // containing Yes. InsertBefore with a null reference node appends, so
                            // the declaration comes first. Write errors are ignored.
                            ConfirmationNode.InnerText = "Yes";
                            doc.AppendChild(ConfirmationNode);

                            doc.Save(filePath);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            string filePath = Path.Combine(EnvironmentManager.GetAppDataFolder(), "confirmation.xml");
                            XmlDocument doc = new XmlDocument();

                            XmlDeclaration xmldecl;
                            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

                            //The newly created declaration is added to the document before the root element.
                            XmlElement root = doc.DocumentElement;
                            doc.InsertBefore(xmldecl, root);

                            //append new node
                            XmlElement ConfirmationNode = doc.CreateElement("Confirmation");
                            ConfirmationNode.InnerText = "No";
                            doc.AppendChild(ConfirmationNode);

                            doc.Save(filePath);
                        }
                        catch
                        {
                        }

                        // On No, reboot-delayed updates are recorded as cancelled before the
                        // process exits with code 0.
                        foreach (Update upd in updates)
                        {
                            if (upd.Package.Reboot != null && upd.Package.Reboot.Type == RebootType.RebootDelayed)
                            {
                                RecordMetricEventForRebootDelayedInstallation(upd, "Cancelled-BeforeInstallationOfRebootDelayedPackagesUserCancelled");
                            }
                        }

                        System.Environment.Exit(0);
                    }

                    ArrayList lst = new ArrayList();
                    lst.AddRange(updates);
                    ArrayList ignoredUpdates = new ArrayList();
                    // On battery, reboot-delayed packages and their children are removed and
                    // passed separately, so the progress thread can report them.
                    updates = ArrayListToUpdate(FilterRebootDelayedPackageIfNoACadapterForEService(lst, ref ignoredUpdates));
                    DownloadAndInstallUpdatesForEService(ArrayListToUpdate(ignoredUpdates));
                                      
                    #region report for eservice launch
                    if (IsNeedForceRebootAfterRebootDelayedInstallation(updates))
                    {
                        ShowRebootCountingDownWindow();
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Exports history to WMI if enabled, starts a five-minute timer that restarts the system,
        /// and shows the countdown window. OK restarts at once and exits. Otherwise this thread
        /// waits five minutes, the same span as the timer.
        /// </summary>
        private static void ShowRebootCountingDownWindow()
        {
            if (EnvironmentManager.ExportToWmi)
            {
                //export update history xml to wmi
                UpdateHistoryManager uhmanager = new UpdateHistoryManager();
                uhmanager.ExportUpdateHistoryToWmi();
            }

            #region reboot after 5 minutes if no one operate
            int timeout = 5;
            Task.Factory.StartNew(() =>
            {
                // The timer is created inside the task and disables itself before restarting, so
                // the restart is requested once.
                var aTimer = new System.Timers.Timer(timeout * 60 * 1000);
                aTimer.Enabled = true;
                aTimer.Elapsed += (o, e) =>
                {
                    aTimer.Enabled = false;
                    aTimer.Close();
                    Tvsu.Util.ExitWindows.RestartSystem();
                };
            });
            #endregion

            if (Tvsukernel.Dialogs.RebootCountingDownWindow.ShowWindow() == Tvsukernel.Dialogs.Messages.MessageChoice.OK)
            {
                Tvsu.Util.ExitWindows.RestartSystem();

                //Kill UNCServer
                if (DllImportWrapper.KillProcessFunc != null)
                {
                    DllImportWrapper.KillProcessFunc("UNCServer.exe");
                }
                Tools.SUExitEnvironment();
            }
            else
            {
                Task.Delay(timeout * 60 * 1000).Wait();
            }
        }

        /// <summary>
        /// Creates the session folder if needed and opens or creates the database file.
        /// LoadSerializedDataBase loads and closes a non-empty file; an empty file is just closed
        /// and updates stays unchanged. Errors are logged and rethrown.
        /// </summary>
        private void InitializeDataBase(List<string> list)
        {
            try
            {
                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                FileStream file = new FileStream(dbDirectory + dbFile, FileMode.OpenOrCreate);

                if (file.Length > 0)
                {
                    LoadSerializedDataBase(file, list);
                }
                else
                {
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("The database could not be initialized.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deserializes the stored update array through the custom binder and keeps those whose
        /// uppercased id is in the requested list, which GetPackageToInstallList already
        /// uppercased. Example: request ["ABC"] with stored ids "abc" and "def" keeps "abc". Errors
        /// are logged and updates is left unchanged.
        /// </summary>
        private void LoadSerializedDataBase(FileStream file, List<string> list)
        {
            List<Tvsu.Beans.Update> listResult = new List<Tvsu.Beans.Update>();
            try
            {
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Binder = new Telrevex.Util.DeserializationBinder();
                Tvsu.Beans.Update[] arrayUp = (Tvsu.Beans.Update[])bformatter.Deserialize(file);
                file.Close();

                foreach (Tvsu.Beans.Update up in arrayUp)
                {
                    if (list.Contains(up.Id.ToUpper()))
                    {
                        listResult.Add(up);
                    }
                }

                updates = listResult.ToArray();
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("An error ocurred while loading the data base", ex);
                if (file != null)
                {
                    file.Close();
                }
            }
        }

        private void DownloadAndInstallUpdatesForEService(Tvsu.Beans.Update[] ignoredUpdates)
        {
            try
            {
                // The progress thread receives both the updates to install and the ones skipped
                // for lack of AC power.
                ProgressThreadEService thread = new ProgressThreadEService(ProgressThreadEService.ProgressType.INSTALL, updates, ignoredUpdates);
                thread.StartDownloadAndInstall();
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }
        #endregion
        #region IsInternetConnected
        /// <summary>
        /// WinINet connectivity check, with the DLL search restricted to System32.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.System32)]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// Makes one check and, with retry, up to 15 more, sleeping 20 seconds after each failed
        /// retry and stopping at the first success. The worst case is about 300 seconds of sleeping
        /// before returning false.
        /// </summary>
        private bool IsInternetConnected(bool retry)
        {
            bool ret = false;
            int flag = 0;

            ret = InternetGetConnectedState(out flag, 0);

            if (!ret && retry)
            {
                //check it more, try 15 times
                for (int i = 0; i < 15; i++)
                {
                    flag = 0;
                    ret = InternetGetConnectedState(out flag, 0);
                    if (ret)
                    {
                        break;
                    }

                    Thread.Sleep(20000);
                }
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Requests a system restart, then closes the log and exits.
        /// </summary>
        private void RebootSystem()
        {
            //Call Reboot System
            Tvsu.Util.ExitWindows.RestartSystem();
            tvsuLogger.Close();
            ExitApplication();
        }

        /// <summary>
        /// Update schedule task for login event
        /// </summary>
        private void UpdateScheduleTask()
        {
            // Runs ConfigScheduledTask.exe through the installer executor, passing deletelogintask
            // as arguments and the install folder as working directory. A trailing backslash is
            // removed from the folder first, so "C:\App\" becomes "C:\App".
            string runAsAdmin = " /execute ";
            string scheduleProcessDir = " /directory ";
            string scheduletype = " /type COMMAND ";
            string scheduleArguments = " /arguments ";
            string dir = EnvironmentManager.InstallDirectory;
            if (dir.EndsWith("\\"))
            {
                dir = dir.Substring(0, dir.Length - 1);
            }
            Tvsu.Installer.Executor runOne = new Tvsu.Installer.Executor(runAsAdmin
                + "ConfigScheduledTask.exe" + scheduleArguments + " deletelogintask" + scheduleProcessDir + dir + scheduletype);
            runOne.Execute();
        }
    }
}
