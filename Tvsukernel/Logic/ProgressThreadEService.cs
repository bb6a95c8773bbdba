/*
 * Runs an update search or a download-and-install through the SuSdk singleton and mirrors its
 * progress into XML files. StartSearch loads system properties, then starts a background thread
 * running ReportProgress and blocks on GetApplicableUpdates; that thread polls the SDK task and
 * writes smoothed percentages and step text into the progress file. StartDownloadAndInstall first
 * seeds a second XML file with one Package entry per update, then blocks on InstallUpdates, whose
 * download callback rewrites the progress file. Stop and Pause can arrive from another thread, and
 * the threadstatus field, changed only through SetThreadStatus under a lock, decides whether a
 * cancel acts now or waits for the critical step. Failures become a lowercase result code and a
 * localized message in the progress file before the application shuts down.
 */
namespace Tvsukernel.Logic
{
  using Common.telrevex_util;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Timers;
  using System.Windows.Forms;
  using System.Xml;
  using Helpcenter = Telrevex.Helpcenter;
  using Resource = Tvsu.Nls;
  using MetricCollection = Tvsu.Util.MetricCollection;
  using CheckResult = Tvsu.Util.MetricCollectionSub.CheckResult;
  using Telrevex.ConnectionSettings;
  using Telrevex.FileDownloader;
  using Telrevex.Helpcenter.LocalRepository;
  using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
  using Telrevex.UNC_Authenticator;
  using Telrevex.Util;
  using Telrevex.XmlHelp;
  using Telrevex.XmlPackageProcessor;
  using Tvsu.Beans;
  using Tvsu.Engine.Process;
  using Tvsu.Environment;
  using Tvsu.Sdk;
  using Tvsu.Sdk.Event;
  using Tvsu.Util.Log;

  /// <summary>
  /// One instance serves one run, whose kind is fixed by progresstype; that value picks which
  /// cancellation sources TerminateCurrentThread signals and how Stop treats a critical step.
  /// </summary>
  public class ProgressThreadEService
  {
    private static TvsuLogger logger = TvsuLogger.Instance;
    /// <summary>
    /// Reused attribute map for XmlHelp.InsertNode; it is cleared before each package so attributes
    /// from the previous entry are not carried into the next one.
    /// </summary>
    private Dictionary<string, string> propertyList = new Dictionary<string, string>();
    private Dictionary<string, string> childnodeList = new Dictionary<string, string>();
    private Dictionary<string, Dictionary<string, string>> childnodepropertyList
      = new Dictionary<string, Dictionary<string, string>>();
    private SuSdk sdk = SuSdk.Instance;
    /// <summary>
    /// Set by both constructors and never changed afterwards.
    /// </summary>
    private ProgressType progresstype;
    /// <summary>
    /// Only the search constructor sets this; the install constructor leaves the default SafeClose
    /// (enum value 0), so a Stop during install is treated as an immediate cancel.
    /// </summary>
    private ThreadStatus threadstatus;
    /// <summary>
    /// Signalled by TerminateCurrentThread when progresstype is SEARCH, together with
    /// _cancelListProcess.
    /// </summary>
    private CancellationTokenSource _cancelHelloProcess = null;
    private CancellationTokenSource _cancelListProcess = null;
    /// <summary>
    /// Signalled by TerminateCurrentThread when progresstype is INSTALL.
    /// </summary>
    private CancellationTokenSource _cancelDownloadInstallProcess = null;

    private Thread helloprogressthread;
    /// <summary>
    /// Background thread that runs ReportSearchProgress while StartSearch blocks on the SDK search.
    /// </summary>
    private Thread listprogressthread;
    /// <summary>
    /// Loop flag for both ReportProgress overloads: cleared before polling starts and set once the
    /// SDK progress reaches taskmax or no task is running.
    /// </summary>
    private bool processfinished = true;
    private SystemProperties properties;
    private Update[] updatedetails;
    /// <summary>
    /// Scaled progress computed by ReportProgress; it is only logged, never written to the XML
    /// file.
    /// </summary>
    private int Totalprogress;
    /// <summary>
    /// Written under lock(this) by Pause; ReportProgress and OnDownloadDelegate read it and skip
    /// their file writes while it is true.
    /// </summary>
    private bool pausing = false;
    /// <summary>
    /// Counts SDK group-name changes in the token-based ReportProgress; StartDownloadAndInstall
    /// also bumps it once.
    /// </summary>
    private int currentstep;
    /// <summary>
    /// Lock object guarding every read-modify-write of threadstatus in SetThreadStatus.
    /// </summary>
    private object safeclose = new object();
    private const int hellomax = 15;
    /// <summary>
    /// Full scale for SDK task progress and for the percentages written to the XML files.
    /// </summary>
    private const int taskmax = 100;

    // For Search
    private static readonly object static_obj = new object();
    private pluginsearchprogressDelegate _pluginsearchprogressdelegate;
    /// <summary>
    /// Set by the token-based ReportProgress as the SDK moves from one process group to the next.
    /// </summary>
    private CURRENT_STEP_TYPE plugincurrentstep;

    // For Download and install
    private plugindownloadandinstallprogressDelegate _plugindownloadandinstallprogressDelegate;
    /// <summary>
    /// Supplied by the install constructor; passed to InstallUpdates and listed as NOT_STARTED in
    /// the XML. Must be non-null, since it is enumerated.
    /// </summary>
    private Update[] DownloadAndInstallUpdates;
    /// <summary>
    /// Supplied by the install constructor and listed with result Cancelled_NoPowerSource; must be
    /// non-null, since it is enumerated.
    /// </summary>
    private Update[] IgnoredUpdates;
    private Update[] OnlyDownloadUpdates;
    private Update[] OnlyInstallUpdates;
    private CURRENT_ACTION_TYPE currentactiontype;
    private string LastCurrentDescriptionInstallingBackUp = String.Empty;
    private int CurrentUpdateInstalledBackUp;
    private int TotalUpdatesToInstallBackUp;

    /// <summary>
    /// Last step text written, so the Step node is only rewritten when EnvironmentManager reports a
    /// different text.
    /// </summary>
    private string _currentSearchStep = String.Empty;

    private int _currentSearchPercentage;
    private int _currentDownloadPercentage;
    private int _currentInstallPercentage;

    /// <summary>
    /// Last percentage written for each stage; because both start at 0, a first report of 0 causes
    /// no write.
    /// </summary>
    private int iSearchPercentage;
    private int iDownloadAndInstallPercentage;

    #region Constructors
    /// <summary>
    /// Search constructor: marks the run as inside a critical step, so a Stop that arrives before
    /// the system properties load becomes CancelingCriticalProcess instead of an immediate cancel.
    /// </summary>
    public ProgressThreadEService(ProgressType type)
    {
      this.progresstype = type;
      this.threadstatus = ThreadStatus.CriticalProcessRunning;
    }

    /// <summary>
    /// Install constructor; both arrays are enumerated by InitDownloadAndInstallXmlInfo.
    /// </summary>
    public ProgressThreadEService(ProgressType type, Update[] DownloadAndInstallUpdates, Update[] ignoredUpdates)
    {
      this.progresstype = type;
      this.DownloadAndInstallUpdates = DownloadAndInstallUpdates;
      this.IgnoredUpdates = ignoredUpdates;
    }
    #endregion Constructors
    #region Public Methods

    /// <summary>
    /// Returns the applicable updates, or null when the search was cancelled, failed, or hit a
    /// RestartNeededException while loading properties.
    /// </summary>
    public Update[] StartSearch()
    {
      logger.Info("Reporting progress for the Search");
      bool flag = false;
      this._cancelHelloProcess = new CancellationTokenSource();

      // Refreshing properties
      try
      {
        // Loading properties is the critical step; SafeClose afterwards opens the window for an
        // immediate cancel, unless a Stop arrived meanwhile, in which case the status stays
        // CancelingCriticalProcess and the search is abandoned here.
        this.properties = this.sdk.GetSystemProperties();
        this.SetThreadStatus(ThreadStatus.SafeClose);
        if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
        {
          return null;
        }
        flag = true;
      }
      catch (Exception exception)
      {
        // A RestartNeededException is swallowed: flag stays false, so the method skips the search
        // and returns null without exiting the application.
        TerminateCurrentThread();

        if (!(exception is RestartNeededException))
        {
          // Metric text is the check-result name followed by the code and message, e.g.
          // "(rc=connect_exception,reason=...)", with elapsed time "0" because no search ran.
          string econtexdata = (CheckResult.SystemPropertiesSearchFailed).ToString() + String.Format("(rc={0},reason={1})", HandleResultStatus(exception), exception.Message);
          MetricCollection.CheckForUpdates(MetricCollection.LaunchMode, MetricCollection.RepoType, econtexdata, "0");
          this.ExitWithException(exception);
          return null;
        }
      }

      try
      {
        Stopwatch stopWatch = new Stopwatch();

        if (flag)
        {
          // The progress thread must start before the blocking SDK call so the progress file keeps
          // moving while GetApplicableUpdates runs on this thread.
          ThreadStart fstart = new ThreadStart(ReportSearchProgress);
          this.listprogressthread = new Thread(fstart);

          this.listprogressthread.Name = "GUISearchThread";
          this.processfinished = false;
          // If Stop already succeeded after the properties loaded, no search is started and the
          // method falls through to return null.
          if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
          {
            this._cancelListProcess = new CancellationTokenSource();
            try
            {
              this.listprogressthread.Start();
              stopWatch.Start();
              this.updatedetails = sdk.GetApplicableUpdates(new searchingFolderDelegate(OnSearchingRepFolder), null);
              stopWatch.Stop();

              // SetThreadStatus refuses to overwrite a cancel state with ProcessFinishedAlready,
              // so a Stop that raced the end of the search stays visible.
              this.SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
              TerminateCurrentThread();
              return this.updatedetails;
            }
            catch (Exception exception)
            {
              TerminateCurrentThread();
              // When Stop caused the SDK call to throw, the status is CancelSuccessful and the
              // failure is not reported; the caller just gets null.
              if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
              {
                string econtexdata = (CheckResult.SystemPropertiesSearchFailed).ToString() + "(rc=" + HandleResultStatus(exception) + ")";
                MetricCollection.CheckForUpdates(MetricCollection.LaunchMode, MetricCollection.RepoType, econtexdata, stopWatch.Elapsed.TotalSeconds.ToString());
                logger.Info("Exception while handling StartSearch." + "exception info:" + exception.ToString());
                this.ExitWithException(exception);
              }
              return null;
            }
          }
        }
      }
      catch (Exception e)
      {
        // Any exception escaping the inner handling, including one from ExitWithException, is
        // rethrown as a plain Exception that keeps only the message.
        throw new Exception("Update[] StartSearch() catch an error:" + e.Message);
      }

      return null;
    }

    /// <summary>
    /// Runs on listprogressthread. The 0 offset and 0.85 factor only shape the logged
    /// Totalprogress; the Percentage node receives the unscaled value.
    /// </summary>
    private void ReportSearchProgress()
    {
      this.ReportProgress(0, 0.85f);
    }

    /// <summary>
    /// Polls the SDK task and moves a displayed value toward the real progress in small, timed
    /// steps, so the Percentage node rises gradually instead of jumping.
    /// </summary>
    private void ReportProgress(int initial, float factor)
    {
      int current = 0;
      int sdkProgress = 0;
      int max = taskmax;
      int difference = 0;
      this.processfinished = false;

      // Basic XML file content  : 
      // <Progress>
      //    <Stage>Search</Stage>
      //    <Percentage></Percentage>
      //    <Step></Step>
      // </Progress>
      if (XmlHelp.CreateXmlFolder(CommandLineParameters.StrProgressFileForEService))
      {
        // The root name is held in a shared static that InitDownloadAndInstallXmlInfo also
        // overwrites; if the document cannot be created the method returns and no progress is
        // written at all.
        CommandLineParameters.StrXmlFileRootNodeName = "Progress";
        if (!XmlHelp.CreateXmlDocument(CommandLineParameters.StrProgressFileForEService, CommandLineParameters.StrXmlFileRootNodeName, "utf-8", null))
        {
          return;
        }
        XmlHelp.InsertNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Stage", false, null, "Search", null, null);
        XmlHelp.InsertNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Percentage", false, null, "0", null, null);
        XmlHelp.InsertNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Step", false, null, "", null, null);
      }

      // Waits, checking every 20 ms, until the SDK reports a task; without this the loop below
      // would read "no task" as finished and jump straight to 100.
      while (!Sdk.IsTaskRunning())
      {
        Thread.Sleep(20);
      }

      while (!this.processfinished)
      {
        // The step size depends on the gap to the SDK value. For example, with SDK 50 and current
        // 20 the gap is 30, so current gains 5 after a 10 ms sleep; with a gap of 10 it gains 2
        // after 200 ms.
        this.childnodeList.Clear();
        if (Sdk.IsTaskRunning())
        {
          sdkProgress = Sdk.getCurrentTaskProgress().Progress;
        }
        else
        {
          sdkProgress = max;
        }
        difference = sdkProgress - current;


        // Finishing requires the SDK to report exactly taskmax or to have no running task; only
        // then are 100 and "Finished" written.
        if (sdkProgress == max)
        {
          this.processfinished = true;
          logger.Info("GUI reporting progress: processfinished = true; "
                + "*****progress=" + current + "*****current=" + sdkProgress + "*****Totalprogress=" + Totalprogress);

          XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Percentage", sdkProgress.ToString());
          XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Step", "Finished");
        }
        else
        if (difference > 20)
        {
          current += 5;
          Thread.Sleep(10);
        }
        else if (difference > 12)
        {
          current += 3;
          Thread.Sleep(50);
        }
        else if (difference > 6)
        {
          current += 2;
          Thread.Sleep(200);
        }
        else if (difference >= 0)
        {
          current++;
          Thread.Sleep(600);
        }
        else if (difference < 0)
        {
          if (Math.Abs(difference) < 10)
          {
            current++;
          }
          Thread.Sleep(1500 * Math.Abs(difference));
        }

        // Keeps the displayed value at 99 or below until the finish branch writes the final value.
        if (current > max)
        {
          current = max - 1;
        }
        // While paused, or once finished, nothing is written; continue returns to the loop test,
        // which ends the loop after the finish.
        if (pausing || processfinished)
          continue;

        // For example, current 80 gives ceil(68) = 68; even current 99 gives ceil(84.15) = 85, so
        // with factor 0.85 the clamp to 98 is not reached.
        int iTotalProgress = initial + (int)Math.Ceiling(current * factor);
        Totalprogress = iTotalProgress >= max - 1 ? max - 2 : iTotalProgress;
        logger.Info("GUI reporting progress: "
              + "*****progress=" + current + "*****current=" + sdkProgress + "*****Totalprogress=" + Totalprogress);
        XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Percentage", current.ToString());

        if (_currentSearchStep != EnvironmentManager.Instance.SearchStepReportToEService)
        {
          _currentSearchStep = EnvironmentManager.Instance.SearchStepReportToEService;
          XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Step", EnvironmentManager.Instance.SearchStepReportToEService);
        }
      }
    }

    /// <summary>
    /// Search callback, called per repository folder; it ignores folderName and prints the SDK's
    /// current task progress to the console when a task event exists.
    /// </summary>
    private void OnSearchingRepFolder(String folderName)
    {
      TaskEvent taskEvent = SuSdk.Instance.getCurrentTaskProgress();
      if (taskEvent != null)
      {
        Console.WriteLine(taskEvent.Progress);
      }
    }

    /// <summary>
    /// Writes taskmax through ReportSearchProgress(int), which rewrites the whole progress file
    /// instead of updating single nodes.
    /// </summary>
    private void SetStepsToDone()
    {
      this.ReportSearchProgress(taskmax);
    }

    /// <summary>
    /// Polls the SDK without sleeping, raising OperationCanceledException at each checkpoint once
    /// the token is cancelled. It ends when progress reaches taskmax or no task runs.
    /// </summary>
    private void ReportProgress(int initial, float factor, CancellationToken cancellationToken)
    {
      int current = 0;
      int max = taskmax;
      this.processfinished = false;
      // "x" ensures the first group name seen always counts as a change.
      string prevGroupName = "x";
      TaskEvent taskEvent = null;

      cancellationToken.ThrowIfCancellationRequested();

      while (!this.processfinished)
      {
        cancellationToken.ThrowIfCancellationRequested();
        if (sdk.IsTaskRunning())
        {
          taskEvent = sdk.getCurrentTaskProgress();
          // For example, if the first group is "HelloGroup", currentstep goes 0 to 1 and then to 2
          // with SearchAgentPackage; the next group makes it 3 and DownloadPackageInfo. A later
          // "RecognizerGroup" at any step other than 3 sets ProcessPackageInfo.
          if (!prevGroupName.Equals(taskEvent.Event.GroupProcessName))
          {

            prevGroupName = taskEvent.Event.GroupProcessName;
            this.currentstep++;

            if (currentstep == 1 && prevGroupName.Equals("HelloGroup"))
            {
              this.plugincurrentstep = CURRENT_STEP_TYPE.SearchAgentPackage;
              this.currentstep++;
            }
            if (3 == currentstep)
            {
              this.plugincurrentstep = CURRENT_STEP_TYPE.DownloadPackageInfo;
            }
            // If the rule is ran, changed the UI message here.
            else if (prevGroupName.Equals("RecognizerGroup"))
            {
              this.plugincurrentstep = CURRENT_STEP_TYPE.ProcessPackageInfo;
            }
          }

          current = taskEvent.Progress;
        }
        else
        {
          current = taskmax;
        }

        cancellationToken.ThrowIfCancellationRequested();

        logger.Fine("GUI reporting progress \n\t*****maxprogress=" + max + "\n\t*****current=" + current);
        if (current >= max)
        {
          this.processfinished = true;
        }
        // Values above taskmax are pulled back to 99 after processfinished has already been set.
        if (current > max)
        {
          current = max - 1;
        }

        cancellationToken.ThrowIfCancellationRequested();
      }

      cancellationToken.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Runs on the caller's thread and blocks in InstallUpdates; download progress reaches the
    /// progress file only through OnDownloadDelegate.
    /// </summary>
    public void StartDownloadAndInstall()
    {
      logger.Info("Reporting progress for the Install");
      this.currentstep++;
      this._cancelDownloadInstallProcess = new CancellationTokenSource();
      try
      {
        // The result file must exist, with a NOT_STARTED entry per update, before the SDK starts
        // work.
        InitDownloadAndInstallXmlInfo();
        this.updatedetails = sdk.InstallUpdates(this.DownloadAndInstallUpdates,
                                                this.OnlyDownloadUpdates, new downloadingDelegate(OnDownloadDelegate));
        TerminateCurrentThread();
        // Marked finished after the tokens are cancelled; if Stop already cancelled the run,
        // SetThreadStatus keeps the cancel state.
        this.SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
      }
      catch (Exception exception)
      {
        TerminateCurrentThread();
        // A failure caused by Stop is left silent; any other failure writes the error to the
        // progress file and ends the application.
        if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
        {
          logger.Info("Exception while handling StartDownloadAndInstall." + "exception info:" + exception.ToString());
          this.ExitWithException(exception);
        }
      }
    }

    /// <summary>
    /// Builds a DownloadAndInstall document with Download and InstallResult nodes, each with
    /// Progress="0" and one Package child per update. Ignored updates come first, marked
    /// Cancelled_NoPowerSource, followed by the updates to process, marked NOT_STARTED. Any failure
    /// is rethrown keeping only the message.
    /// </summary>
    private void InitDownloadAndInstallXmlInfo()
    {
      try
      {
        // Basic XML file content  : 
        // <DownloadAndInstall>
        //    <Download Progress=""></Download>
        //    <InstallResult></InstallResult>
        // </DownloadAndInstall>
        if (XmlHelp.CreateXmlFolder(CommandLineParameters.StrXmlFileForEService))
        {
          CommandLineParameters.StrXmlFileRootNodeName = "DownloadAndInstall";
          if (!XmlHelp.CreateXmlDocument(CommandLineParameters.StrXmlFileForEService, CommandLineParameters.StrXmlFileRootNodeName, "utf-8", null))
          {
            return;
          }
          propertyList.Clear();
          // Download and InstallResult both receive this same Progress="0" map.
          propertyList.Add("Progress", "0");
          XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, CommandLineParameters.StrXmlFileRootNodeName, "Download", true, propertyList, null, null, null);
          XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, CommandLineParameters.StrXmlFileRootNodeName, "InstallResult", true, propertyList, null, null, null);

          //Ignore packages
          foreach (Update ignoredPackage in IgnoredUpdates)
          {
            propertyList.Clear();
            propertyList.Add("id", ignoredPackage.Package.Id);
            propertyList.Add("result", "Cancelled_NoPowerSource");
            XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, "Download", "Package", true, propertyList, null, null, null);
            XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, "InstallResult", "Package", true, propertyList, null, null, null);
          }
          foreach (Update pkg in DownloadAndInstallUpdates)
          {
            propertyList.Clear();
            propertyList.Add("id", pkg.Package.Id);
            propertyList.Add("result", "NOT_STARTED");

            XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, "Download", "Package", true, propertyList, null, null, null);
            XmlHelp.InsertNode(CommandLineParameters.StrXmlFileForEService, "InstallResult", "Package", true, propertyList, null, null, null);
          }
        }
      }
      catch (Exception e)
      {
        throw new Exception("CreateXmlDocument catch an error:" + e.Message);
      }
    }

    /// <summary>
    /// Maps a count of installed updates onto the upper half of the combined percentage.
    /// </summary>
    private void SetInstallAndDownloadStepsToDone(long current, long totalNumber)
    {
      ReportInstallProgress(current, totalNumber);
    }

    /// <summary>
    /// Download callback: the size argument is ignored and the byte counts come from the SDK's
    /// current download event; nothing is written while paused.
    /// </summary>
    private void OnDownloadDelegate(long size)
    {
      TaskEvent taskEvent = sdk.getCurrentTaskProgress();
      if (taskEvent != null && taskEvent.Event.DownloadEvent != null)
      {
        if (pausing)
          return;
        ReportDownloadProgress(taskEvent.Event.DownloadEvent.BytesDownloaded, taskEvent.Event.DownloadEvent.TotalBytesToDownload);
      }
    }

    #endregion Public Methods
    #region Public Properties
    /// <summary>
    /// Exposes the SuSdk singleton; ReportProgress(int, float) reads task state through this
    /// property.
    /// </summary>
    public SuSdk Sdk
    {
      get { return this.sdk; }
    }

    public Update[] UpdateDetails
    {
      get { return this.updatedetails; }
    }

    public ThreadStatus ThreadStatusType
    {
      get { return this.threadstatus; }
    }

    #endregion Public Properties
    #region Private Methods
    /// <summary>
    /// Rebuilds the whole progress file with only Stage and Percentage, which drops any Step or
    /// LocaleExceptionMessage node written through XmlHelp. Save errors are swallowed so progress
    /// reporting never interrupts the running task.
    /// </summary>
    private void LogUpdateProgress(UpdateProcessStage stage, int percentage)
    {
      lock (static_obj)
      {
        try
        {
          XmlDocument doc = new XmlDocument();
          XmlDeclaration docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
          doc.InsertBefore(docNode, doc.DocumentElement);

          // Progress
          XmlElement rootNode = doc.CreateElement("Progress");
          doc.AppendChild(rootNode);

          // Stage
          XmlElement stageChild = doc.CreateElement("Stage");
          if (stage == UpdateProcessStage.Search)
          {
            stageChild.InnerText = "Search";
          }
          else
          {
            stageChild.InnerText = "DownloadAndInstall";
          }
          rootNode.AppendChild(stageChild);

          // Percentage
          XmlElement percentageChild = doc.CreateElement("Percentage");
          percentageChild.InnerText = percentage.ToString();
          rootNode.AppendChild(percentageChild);

          doc.Save(CommandLineParameters.StrProgressFileForEService);
        }
        catch (Exception)
        {
          return;
        }
      }
    }

    /// <summary>
    /// Writes only when the value differs from the last search percentage written.
    /// </summary>
    private void ReportSearchProgress(int Percentage)
    {
      int iPercentage = Percentage;
      if (iPercentage != iSearchPercentage)
      {
        LogUpdateProgress(UpdateProcessStage.Search, Percentage);
        iSearchPercentage = iPercentage;
      }
    }

    private void ReportDownloadProgress(long DownloadSize, long TotalSize)
    {
      // A zero total would divide by zero, so no progress is written until the SDK knows the size.
      if (TotalSize == 0)
        return;
      // Download fills 0 to 50. For example, 30 of 120 bytes gives 100*30 = 3000, /120 = 25, /2 =
      // 12 in integer arithmetic; using long keeps 100 * bytes from overflowing int.
      int iPercentage = (int)(100 * DownloadSize / TotalSize / 2);
      if (iPercentage != iDownloadAndInstallPercentage)
      {
        LogUpdateProgress(UpdateProcessStage.DownloadAndInstall, iPercentage);
        iDownloadAndInstallPercentage = iPercentage;
      }
    }

    private void ReportInstallProgress(long current, long TotalNumber)
    {
      // Install fills 50 to 100. For example, 3 of 4 installed gives 50 + 300/4/2 = 50 + 37 = 87;
      // 4 of 4 gives 100.
      int iPercentage = (int)(50 + 100 * current / TotalNumber / 2);
      if (iPercentage != iDownloadAndInstallPercentage)
      {
        LogUpdateProgress(UpdateProcessStage.DownloadAndInstall, iPercentage);
        iDownloadAndInstallPercentage = iPercentage;
      }
    }
    /// <summary>
    /// Only signals the cancellation sources; an INSTALLDEFERRED run matches neither case, so
    /// nothing is cancelled for it.
    /// </summary>
    private void TerminateCurrentThread()
    {
      switch (progresstype)
      {
        case ProgressType.SEARCH:
          if (this._cancelHelloProcess != null)
          {
            this._cancelHelloProcess.Cancel();
          }
          if (this._cancelListProcess != null)
          {
            this._cancelListProcess.Cancel();
          }
          break;
        case ProgressType.INSTALL:
          if (this._cancelDownloadInstallProcess != null)
          {
            this._cancelDownloadInstallProcess.Cancel();
          }
          break;
      }
    }

    /// <summary>
    /// Small state machine. ProcessFinishedAlready never replaces a cancel state. CancelSuccessful
    /// becomes final from SafeClose, becomes CancelingCriticalProcess from CriticalProcessRunning,
    /// and is otherwise ignored. SafeClose is refused while a critical cancel is pending.
    /// CriticalProcessRunning is refused after a successful cancel. Returns the resulting status.
    /// </summary>
    private ThreadStatus SetThreadStatus(ThreadStatus status)
    {
      lock (safeclose)
      {
        if (status.Equals(ThreadStatus.ProcessFinishedAlready))
        {
          if (this.threadstatus.Equals(ThreadStatus.CancelSuccessful) ||
              this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
          {
            return this.threadstatus;
          }
          this.threadstatus = ThreadStatus.ProcessFinishedAlready;
        }
        else if (status.Equals(ThreadStatus.CancelSuccessful))
        {
          if (this.threadstatus.Equals(ThreadStatus.SafeClose))
          {
            this.threadstatus = ThreadStatus.CancelSuccessful;
          }
          else if (this.threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
          {
            this.threadstatus = ThreadStatus.CancelingCriticalProcess;
          }
          else
          {
            return this.threadstatus;
          }
        }
        else if (status.Equals(ThreadStatus.SafeClose))
        {
          if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
          {
            return this.threadstatus;
          }
          this.threadstatus = ThreadStatus.SafeClose;
        }
        else if (status.Equals(ThreadStatus.CriticalProcessRunning))
        {
          if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
          {
            this.threadstatus = ThreadStatus.CriticalProcessRunning;
          }
        }
      }
      return this.threadstatus;
    }

    /// <summary>
    /// True as soon as one update is visible, not yet downloaded or installed, and not of severity
    /// DO_NOT_INSTALL; an empty array gives false.
    /// </summary>
    public static bool IsNotAllDeferOrHiddenUpdates(Update[] ups)
    {
      bool bDeferOrHiddenUpdates = false;
      foreach (Update up in ups)
      {
        if (!up.Package.Hide && up.Status != UpdateStatus.DOWNLOADED && up.Status != UpdateStatus.INSTALLED
            && SeverityType.DO_NOT_INSTALL != up.Package.Severity.Type)
        {
          bDeferOrHiddenUpdates = true;
          break;
        }
      }
      return bDeferOrHiddenUpdates;
    }

    /// <summary>
    /// Writes the exception to the progress file before shutting down, so a reader sees the reason.
    /// The file gets Percentage 100, the exception type name as Step and a localized message node.
    /// Then the SDK shuts down, the log closes, the named process is killed if the wrapper provides
    /// a kill function, and the environment exits.
    /// </summary>
    private void ExitWithException(Exception e)
    {
      if (this.listprogressthread != null)
      {
        this.listprogressthread.Abort();
      }
      XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Percentage", "100");
      XmlHelp.UpdateNode(CommandLineParameters.StrProgressFileForEService, "Progress", "Step", "Exit with exception:" + e.GetType().ToString());
      XmlHelp.InsertNode(CommandLineParameters.StrProgressFileForEService, "Progress", "LocaleExceptionMessage", false, null, GetErrorMessage(e), null, null);
      if (sdk != null)
      {
        sdk.ShutDownApplication();
      }
      logger.Close();
      if (DllImportWrapper.KillProcessFunc != null)
      {
        DllImportWrapper.KillProcessFunc("UNCServer.exe");
      }
      Tvsu.Util.Tools.SUExitEnvironment();
    }

    /// <summary>
    /// The first matching type wins, so the order of these checks decides the message for any
    /// exception class that derives from another one listed here.
    /// </summary>
    private String GetErrorMessage(Exception e)
    {
      // The resource source must be set before any GetString lookup below.
      ResourceManager.Nls = Resource.NlsResources.Instance;
      if (e is EgatherException)
      {
        return ResourceManager.GetString("HELLO_ERR_PROCESS");
      }
      else if (e is MappingInterfaceException)
      {
        return ResourceManager.GetString("HELLO_ERR_PROCESS");
      }
      else if (e is HelloProcessException)
      {
        return ResourceManager.GetString("HELLO_ERR_PROCESS");
      }
      else if (e is CertificateValidationException)
      {
        return ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
      }
      else if (e is DownloadException)
      {
        return ResourceManager.GetString("MSG_ERR_DOWNLOADING");
      }
      else if (e is ConnectException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_HTTPS");
      }
      else if (e is NotEnoughDiskSpace)
      {
        return ResourceManager.GetString("MSG_ERR_NOT_ENGH_SPACE");
      }
      else if (e is ProxyAuthenticationException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_PROXY_PASSWORD");
      }
      else if (e is ProxyConnectionException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_PROXY");
      }
      else if (e is SocksConnectionException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_SOCKS");
      }
      else if (e is AutoScriptEvaluationException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_AUTOPROXY");
      }
      else if (e is ConnectionFailureException)
      {
        return ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
      }
      else if (e is LocalRepositoryDatabaseException)
      {
        return ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE");
      }
      else if (e is HelpCenterServiceDisableException)
      {
        return ResourceManager.GetString("QUEST_DISABLED_MESSAGE");
      }
      else if (e is HelpCenterInvalidServerException)
      {
        return ResourceManager.GetString("QUEST_NO_HTTPS_MESSAGE");
      }
      else if ((e is Helpcenter.Quest.CatalogNotFoundException)
          || (e is Helpcenter.Quest.CatalogDescNotFoundException)
          || (e is Helpcenter.Quest.CatalogDescEmptyException))
      {
        return ResourceManager.GetString("CATALOG_NOT_FOUND_MESSAGE");
      }
      else if (e is Helpcenter.Quest.CatalogErrorException)
      {
        // Only the exact message "CRC Match Failed" selects the CRC-specific text.
        if (e.Message == "CRC Match Failed")
        {
          return ResourceManager.GetString("CATALOG_CRC_ERROR_MESSAGE");
        }
        else
        {
          return ResourceManager.GetString("CATALOG_ERROR_MESSAGE");
        }
      }
      else if (e is PackageContentServerProtocolException)
      {
        return ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
      }
      else if (e is FileNotFoundException && e.Message != null && e.Message.Contains("SocksSSLConnector.dll"))
      {
        return ResourceManager.GetString("REDISTRIBUTABLE_REQUIRED_TEXT") + "\n\nMicrosoft Visual C++ 2013 Redistributable Package (x86)\n\n" + ResourceManager.GetString("REDISTRIBUTABLE_REQUIRED2_TEXT");
      }
      else if (e is Tvsu.Engine.UnknownException)
      {
        return ResourceManager.GetString("QUEST_UNAVAILABLE_MESSAGE");
      }
      else
      {
        return "Exception Not Expected was encountered!";
      }
    }
    #endregion Private Methods

    #region Public Static Methods
    /// <summary>
    /// Returns the lowercase name of the matched ResultStatus, e.g. CONNECT_EXCEPTION becomes
    /// "connect_exception", and logs the cause; null gives an empty string. Some types share a
    /// code: SocksConnectionException gives proxy_connection_exception, and NoResultsFoundException
    /// gives up_to_date.
    /// </summary>
    public static String HandleResultStatus(Exception e)
    {
      if (e == null)
        return String.Empty;

      ResultStatus result = ResultStatus.FAILURE;
      if (e is EgatherException)
      {
        result = ResultStatus.EGATER_EXCEPTION;
        logger.Info("Error while gathering user information.", e);
      }
      else if (e is HelloProcessException)
      {
        // HelloProcessException reports the mapping-interface code, not a code of its own.
        result = ResultStatus.MAPPING_INTERFACE_EXCEPTION;
        logger.Info("Error while gathering user information.", e);
      }
      else if (e is CertificateValidationException)
      {
        result = ResultStatus.CERTIFICATE_VALIDATION_EXCEPTION;
        logger.Info("Error establishing a trusted connection.", e);
      }
      else if (e is DownloadException)
      {
        result = ResultStatus.DOWNLOAD_EXCEPTION;
        logger.Info("Error while downloading packages.", e);
      }
      else if (e is ConnectException)
      {
        result = ResultStatus.CONNECT_EXCEPTION;
        logger.Info("Unable to connect.", e);
      }
      else if (e is NotEnoughDiskSpace)
      {
        result = ResultStatus.NOT_ENOUGHDISKSPACE;
        logger.Info("Not enough disk space.", e);
      }
      else if (e is ProxyAuthenticationException)
      {
        result = ResultStatus.PROXY_AUTHENTICATION_EXCEPTION;
        logger.Info("Incorrect authentication information provided.", e);
      }
      else if (e is ProxyConnectionException)
      {
        result = ResultStatus.PROXY_CONNECTION_EXCEPTION;
        logger.Info("Unable to connect to Proxy server.", e);
      }
      else if (e is SocksConnectionException)
      {
        result = ResultStatus.PROXY_CONNECTION_EXCEPTION;
        logger.Info("Unable to connect to Socks server.", e);
      }
      else if (e is AutoScriptEvaluationException)
      {
        result = ResultStatus.AUTOSCRIPT_EVALUATION_EXCEPTION;
        logger.Info("Error evaluating autoconfiguration script.", e);
      }
      else if (e is ConnectionFailureException)
      {
        result = ResultStatus.LOCALREPOSITORY_CONNECTION_FAILURE_EXCEPTION;
        logger.Info("Unable to connect to the local repository.", e);
      }
      else if (e is LocalRepositoryDatabaseException)
      {
        result = ResultStatus.LOCALREPOSITORY_DATABASE_EXCEPTION;
        logger.Info("The Local Repository database was deleted, or is corrupted.", e);
      }
      else if (e is HelpCenterServiceDisableException)
      {
        result = ResultStatus.HELPCENTER_SERVICE_DISABLE_EXCEPTION;
        logger.Info("Contact Quest is disabled.", e);
      }
      else if (e is Tvsu.Engine.UnknownException)
      {
        result = ResultStatus.NETWORK_INTERRUPTED_EXCEPTION;
        logger.Info("Network is interrupted.", e);
      }
      else if (e is Helpcenter.Quest.NoResultsFoundException)
      {
        result = ResultStatus.UP_TO_DATE;
        logger.Info("No results found on Quest for the current system.", e);
      }
      else if (e is HelpCenterInvalidServerException)
      {
        result = ResultStatus.HELPCENTER_INVALID_SERVER_EXCEPTION;
        logger.Info("Error trying to connect to an invalid Server.", e);
      }
      else if (e is Helpcenter.Quest.CatalogNotFoundException)
      {
        result = ResultStatus.CATALOG_NOT_FOUND_EXCEPTION;
        logger.Info("Error trying to connect to an invalid Server.", e);
      }
      else if (e is Helpcenter.Quest.CatalogErrorException)
      {
        if (e.Message == "CRC Match Failed")
        {
          result = ResultStatus.CATALOG_CRC_ERROR_EXCEPTION;
        }
        else
        {
          result = ResultStatus.CATALOG_ERROR_EXCEPTION;
        }
        logger.Info("Error trying to connect to an invalid Server.", e);
      }
      else if (e is Helpcenter.Quest.CatalogDescNotFoundException)
      {
        result = ResultStatus.CATALOG_DESC_NOT_FOUND_EXCEPTION;
        logger.Info("Failed to get Catalog descriptor.", e);
      }
      else if (e is Helpcenter.Quest.CatalogDescEmptyException)
      {
        result = ResultStatus.CATALOG_DESC_EMPTY_EXCEPTION;
        logger.Info("Catalog descriptor exists but is empty", e);
      }
      else if (e is PackageContentServerProtocolException)
      {
        result = ResultStatus.HELPCENTER_INVALID_SERVER_EXCEPTION;
        logger.Info("Error contacting the Content Server.", e);
      }
      else if (e is FileNotFoundException && e.Message != null && e.Message.Contains("SocksSSLConnector.dll"))
      {
        result = ResultStatus.FILE_NOT_FOUND_EXCEPTION;
        logger.Info("Unknown error was encountered.", e);
      }
      else
      {
        result = ResultStatus.UNKNOWN_EXCEPTION;
        logger.Severe("This exception was NOT expected. This is supposed to never be logged.", e);
      }

      return result.ToString().ToLower();
    }

    #endregion Public Static Methods
    #region Progress Helper and action interfaces
    /// <summary>
    /// When the request lands in SafeClose, the tokens and the SDK task are cancelled now. During a
    /// critical step a search is left to notice the pending cancel after properties load, while
    /// other run types cancel the SDK task at once. Exceptions are swallowed and the resulting
    /// status is returned.
    /// </summary>
    public ThreadStatus Stop()
    {
      try
      {
        logger.Info("Stopping progress...");
        this.SetThreadStatus(ThreadStatus.CancelSuccessful);
        if (this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
        {
          logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
          TerminateCurrentThread();
          sdk.CancelCurrentTask();
        }
        else if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
        {
          logger.Info("Critical process is running... waiting until this process finishes...");
          if (!this.progresstype.Equals(ProgressType.SEARCH))
          {
            logger.Info("Canceling task (SDK)");
            sdk.CancelCurrentTask();
          }
        }
      }
      catch (Exception)
      {
        //do nothing
      }
      return this.threadstatus;
    }

    /// <summary>
    /// The SDK decides: only when PauseCurrentTask accepts is pausing set to bPause; on refusal the
    /// earlier value is put back. Returns whether the SDK accepted.
    /// </summary>
    public bool Pause(bool bPause)
    {
      bool ret = false;
      bool bPausingBackup = pausing;

      if (sdk.PauseCurrentTask(bPause))
      {
        lock (this)  // Start: Blocking requests
        {
          this.pausing = bPause;
        } //End

        logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
        ret = true;
      }
      else
      {
        lock (this)  // Start: Blocking requests
        {
          this.pausing = bPausingBackup;
        } //End
      }

      return ret;
    }

    #endregion

    /// <summary>
    /// Member names, lowercased by HandleResultStatus, are the rc codes sent with metrics;
    /// declaration order fixes the numeric values, so adding new members at the end keeps existing
    /// numbers.
    /// </summary>
    public enum ResultStatus : int
    {
      SUCCESS, FAILURE, UP_TO_DATE, EGATER_EXCEPTION, MAPPING_INTERFACE_EXCEPTION,
      CERTIFICATE_VALIDATION_EXCEPTION, DOWNLOAD_EXCEPTION, CONNECT_EXCEPTION, NOT_ENOUGHDISKSPACE,
      PROXY_AUTHENTICATION_EXCEPTION, PROXY_CONNECTION_EXCEPTION, AUTOSCRIPT_EVALUATION_EXCEPTION,
      LOCALREPOSITORY_CONNECTION_FAILURE_EXCEPTION, LOCALREPOSITORY_DATABASE_EXCEPTION,
      HELPCENTER_SERVICE_DISABLE_EXCEPTION, HELPCENTER_INVALID_SERVER_EXCEPTION,
      CATALOG_NOT_FOUND_EXCEPTION, CATALOG_CRC_ERROR_EXCEPTION, CATALOG_ERROR_EXCEPTION,
      FILE_NOT_FOUND_EXCEPTION, UNKNOWN_EXCEPTION, INSTANCE_ISRUNNING, NETWORK_INTERRUPTED_EXCEPTION, CATALOG_DESC_NOT_FOUND_EXCEPTION, CATALOG_DESC_EMPTY_EXCEPTION
    };

    public enum ProgressType : int
    {
      SEARCH, INSTALL, INSTALLDEFERRED
    };

    /// <summary>
    /// SafeClose is value 0 and so the default for any instance whose constructor does not set a
    /// status.
    /// </summary>
    public enum ThreadStatus : int
    {
      SafeClose, CriticalProcessRunning, CancelingCriticalProcess, CancelSuccessful, ProcessFinishedAlready
    };

    /// <summary>
    /// Chooses the text LogUpdateProgress writes into the Stage element.
    /// </summary>
    public enum UpdateProcessStage : int
    {
      Search, DownloadAndInstall
    };
  }
}
