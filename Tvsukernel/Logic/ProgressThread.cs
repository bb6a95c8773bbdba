/*
 * Drives a progress screen while a long SDK task runs, either a search for updates, an install or
 * a deferred install. The constructor picks one entry routine by ProgressType, and Start runs it
 * on startThread. That routine starts a second reporting thread, which polls the SDK's current
 * task and animates step images and percentages, then makes the blocking SDK call itself and sends
 * the UI to the next screen through the controller. Both threads share currentstep,
 * processfinished, pausing and threadstatus, while Stop and Pause may arrive from another thread;
 * threadstatus moves through SetThreadStatus under a lock, and the ProgressScreen setter must be
 * assigned before Start.
 */
using System.Diagnostics;
using System;
using System.Threading;

using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Sdk;
using Tvsu.Sdk.Event;
using Tvsu.Engine.Process;
using Tvsu.Util.MetricCollectionSub;

using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.FlowScreens;

using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.FileDownloader;

using StepImage = Tvsukernel.CustomControls.Step.StepImage;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Used to manage the thread for progress flows
    /// </summary>
    public class ProgressThread
    {

        #region Attributes
        // Usefull Vars
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Runs the entry routine chosen in the constructor; it is created once, and a .NET Thread
        /// cannot be started twice, so Start can succeed only once per instance.
        /// </summary>
        private Thread startThread;
        /// <summary>
        /// Reporting threads: hello and list belong to the search flow, installthread serves both
        /// install flavors; TerminateCurrentThread aborts only the ones matching progresstype.
        /// </summary>
        private Thread helloprogressthread;
        private Thread listprogressthread;
        private Thread installthread;

        /// <summary>
        /// Cancellation state shared by the worker and Stop; it begins as SafeClose, the enum's
        /// zero value, unless the constructor sets CriticalProcessRunning, and afterwards changes
        /// only through SetThreadStatus.
        /// </summary>
        private ThreadStatus threadstatus;
        /// <summary>
        /// Loop flag of the reporting routines; each resets it to false on entry and sets it to
        /// true once the SDK progress reaches taskmax or the task stops running.
        /// </summary>
        private bool processfinished = true;
        /// <summary>
        /// Lock object guarding the read-and-change steps in SetThreadStatus.
        /// </summary>
        private object safeclose = new object();
        /// <summary>
        /// Screen requested by Stop; the workers compare it with "EXIT" and "CANCEL", and an empty
        /// value means Stop has not supplied one.
        /// </summary>
        private string nextscreen = string.Empty;

        // Related Objects to the thread
        private GUIController controller;
        /// <summary>
        /// Fixed at construction; selects the entry routine and which reporting threads
        /// TerminateCurrentThread aborts.
        /// </summary>
        private ProgressType progresstype;

        // GUI Windows
        private ProgressScreen progressscreen;

        // Results
        private SystemProperties properties;
        /// <summary>
        /// Result of the blocking SDK call: the applicable updates after a search, or the install
        /// results parsed into the installation summary.
        /// </summary>
        private Update[] updatedetails;

        // Pausing Control
        private bool pausing;

        // Current step of the flow
        private int currentstep;

        /// <summary>
        /// Overall bar value where the hello part of a search ends: hello maps local progress 0..99
        /// with factor 0.15 onto 0..15, and the list part starts from 15.
        /// </summary>
        private const int hellomax = 15;
        /// <summary>
        /// SDK progress value that marks a task as finished, and the value SetStepsToDone gives the
        /// overall bar.
        /// </summary>
        private const int taskmax = 99;

        private string _exceptionMessage = string.Empty;
        #endregion
        #region Prop

        public ProgressScreen ProgressScreen { set { progressscreen = value; } }
        #endregion


        #region Types
        /// <summary>
        /// SafeClose lets a cancel stop at once; CriticalProcessRunning makes a cancel wait;
        /// CancelingCriticalProcess records a cancel that is waiting; CancelSuccessful records an
        /// immediate cancel; ProcessFinishedAlready means the SDK call has returned.
        /// </summary>
        public enum ThreadStatus
        {
            SafeClose = 0,
            CriticalProcessRunning,
            CancelingCriticalProcess,
            CancelSuccessful,
            ProcessFinishedAlready
        }

        /// <summary>
        /// Chooses the flow: searching for updates, installing chosen updates, or installing
        /// updates that were deferred earlier.
        /// </summary>
        public enum ProgressType
        {
            SEARCH = 0,
            INSTALL,
            INSTALLDEFERRED
        }
        #endregion


        #region Init
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c">Controller instance</param>
        /// <param name="progtype">Progress type</param>
        public ProgressThread(GUIController c, ProgressType progtype)
        {
            this.controller = c;
            this.progresstype = progtype;

            // Search and deferred install start as critical, so a Stop before their SDK call
            // returns becomes CancelingCriticalProcess instead of an abort; INSTALL stays
            // SafeClose until its loop reaches step 3.
            switch (this.progresstype)
            {
                case ProgressType.SEARCH:
                    threadstatus = ThreadStatus.CriticalProcessRunning;
                    startThread = new Thread(new ThreadStart(this.InitSearch));
                    break;
                case ProgressType.INSTALL:
                    startThread = new Thread(new ThreadStart(this.InitInstall));
                    break;
                case ProgressType.INSTALLDEFERRED:
                    threadstatus = ThreadStatus.CriticalProcessRunning;
                    startThread = new Thread(new ThreadStart(this.InitInstallDeferred));
                    break;
            }
            startThread.Name = "GUIProgress";
        }

        #endregion Init


        #region Progress Control

        #region Search/Notify
        /// <summary>
        /// Starts the new thread for the progress reporting and calls the appropriate method 
        /// for the SDK start, this is called to report the progress of Hello and List
        /// </summary>
        private void InitSearch()
        {
            // Runs on startThread in two phases: system properties with the hello bar, then
            // applicable updates with the list bar.
            logger.Info("GUI -- Reporting progress for the Search");

            ThreadStart threadStartHello;
            threadStartHello = new ThreadStart(this.ReportHelloProgress);
            helloprogressthread = new Thread(threadStartHello);
            helloprogressthread.Name = "GUIHelloThread";

            bool complete = false;

            try
            {
                // The hello thread starts before the blocking SDK call so the bar moves meanwhile;
                // ReportProgress itself waits until the SDK reports a running task.
                helloprogressthread.Start();

                /* calls to the SDK methods */
                properties = controller.Sdk.GetSystemProperties();

                // Terminating Progress thread for Hello
                this.TerminateCurrentThread();
                // SetThreadStatus refuses SafeClose when a Stop arrived during the call, leaving
                // CancelingCriticalProcess for the check below.
                this.SetThreadStatus(ThreadStatus.SafeClose); // 0

                // A cancel that arrived during phase one discards the properties: "EXIT" shuts the
                // application down, and any other screen name returns to main on the UI thread.
                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    if (nextscreen.Equals("EXIT"))
                    {
                        controller.ShutdownApplication();
                    }
                    else
                    {
                        progressscreen.InvokeMethod(new Action(controller.BackToMain));
                    }
                }
                else
                {
                    // Only a run without a waiting cancel stores the properties and goes on to
                    // phase two.
                    controller.Model.SystemProperties = properties;
                    complete = true;
                }
            }
            catch (Exception ex)
            {
                // For RestartNeededException only the message is shown, with no metric, no failed
                // step image and no return to main.
                this.TerminateCurrentThread();
                if (!(ex is RestartNeededException))
                {
                    // Builds the CHECKFAILED result followed by "(rc=<status>)", with the status
                    // taken from HandleResultStatus, and reports an elapsed time of "0".
                    String metricmessage = CheckResult.CHECKFAILED.ToString() +
                        "(rc=" + ProgressThreadEService.HandleResultStatus(ex) + ")";

                    MetricCollection.CheckForUpdates(MetricCollection.LaunchMode,
                                                     MetricCollection.RepoType,
                                                     metricmessage,
                                                     "0");
                    // Indicating the step has a failure
                    progressscreen.SetStepImage(this.currentstep, StepImage.FAILED);

                    // Showing error message and backing to main
                    controller.ShowErrorMessage(ex);
                    progressscreen.InvokeMethod(new Action(controller.BackToMain));
                }
                else
                {
                    controller.ShowErrorMessage(ex);
                }
            } // Exception

            // After phase one the status is SafeClose, so a Stop during the list search yields
            // CancelSuccessful, which aborts the threads and cancels the SDK task at once.
            if (complete)
            {
                // Search was correctly performed, resuming the progress report

                /* Iniciallizing the thread for the progress reporting */
                Stopwatch stopWatch = new Stopwatch();
                bool caughtEx = false;

                ThreadStart threadStartList;
                threadStartList = new ThreadStart(this.ReportSearchProgress);
                this.listprogressthread = new Thread(threadStartList);
                this.listprogressthread.Name = "GUISearchThread";

                this.processfinished = false;

                // If a Stop already succeeded between the phases, the whole block is skipped and
                // the method ends without navigating.
                if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    try
                    {
                        this.listprogressthread.Start();
                        stopWatch.Start();
                        // OnSearchingRepFolder names each folder being searched on the screen;
                        // ShowErrorMessage reports errors passed back through the SDK's delegate.
                        updatedetails = controller.Sdk.GetApplicableUpdates(this.OnSearchingRepFolder, this.ShowErrorMessage);
                        stopWatch.Stop();
                        // The status change is refused after a cancel; SetStepsToDone then aborts
                        // the list thread and marks the remaining steps done.
                        this.SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                        this.SetStepsToDone();
                    }
                    catch (Exception ex)
                    {
                        // The list thread is aborted before the step is marked FAILED, so the loop
                        // cannot write over the failure image.
                        this.TerminateCurrentThread();
                        // Indicating the step has a failure
                        progressscreen.SetStepImage(this.currentstep, StepImage.FAILED);

                        // No failure metric or error message is produced once Stop has succeeded;
                        // otherwise the metric carries the status, the exception message and the
                        // seconds spent searching.
                        if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                        {
                            string metricmessage = CheckResult.CHECKFAILED.ToString() +
                                             string.Format("(rc={0},reason={1})", ProgressThreadEService.HandleResultStatus(ex), ex.Message);

                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode,
                                                             MetricCollection.RepoType,
                                                             metricmessage,
                                                             stopWatch.Elapsed.TotalSeconds.ToString());

                            controller.ShowErrorMessage(ex);
                        }

                        // NoResultsFoundException leaves caughtEx false, so control falls through
                        // to the up-to-date branch below even though the step already shows
                        // FAILED.
                        if (!(ex is NoResultsFoundException))
                        {
                            caughtEx = true;
                        }
                    } // Exception

                    // Reached after a successful search or NoResultsFoundException, unless Stop
                    // succeeded; this branch picks the final screen and returns.
                    if (!caughtEx && !this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                    {
                        // Metrics, Showing Up to Date, list view and results view
                        if ((updatedetails == null || updatedetails.Length == 0) || 
                            !GUIController.HasUpdatesToInstall(updatedetails))
                        {
                            // Produces the CHECKSUCCESSED result with "(rc=up_to_date)", since the
                            // enum name is lowered.
                            String metricmessage = CheckResult.CHECKSUCCESSED.ToString() +
                                "(rc=" + ProgressThreadEService.ResultStatus.UP_TO_DATE.ToString().ToLower() + ")";

                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode,
                                                             MetricCollection.RepoType,
                                                             metricmessage,
                                                             stopWatch.Elapsed.TotalSeconds.ToString());

                            Tools.RecordCriticalUpdateForMetro(null);

                            progressscreen.InvokeMethod(new Action(controller.ShowUpToDate));
                        }
                        else
                        {
                            MetricCollection.CheckForUpdates(MetricCollection.LaunchMode,
                                                             MetricCollection.RepoType,
                                                             CheckResult.CHECKSUCCESSED.ToString(),
                                                             stopWatch.Elapsed.TotalSeconds.ToString());

                            Tools.RecordCriticalUpdateForMetro(updatedetails);

                            // The updates are stored and the pick list shown only when
                            // DisplayLicenseNotice returns true; otherwise the flow returns to
                            // main without storing them.
                            if (controller.DisplayLicenseNotice(LicenseNotice.LicenseType.PicklistLicense))
                            {
                                controller.Model.PickListUpdates = updatedetails;
                                progressscreen.InvokeMethod(new Action(controller.SetPickList));
                            }
                            else
                            {
                                progressscreen.InvokeMethod(new Action(controller.BackToMain));
                            }
                        }
                        // Skips the fallback navigation below, which is only for failures and
                        // cancels.
                        return;

                    } // caughtEx                    
                    // After a failure, or a cancel that succeeded during the list search, the flow
                    // returns to main unless "EXIT" was requested.
                    if (!nextscreen.Equals("EXIT"))
                    {
                        progressscreen.InvokeMethod(new Action(controller.BackToMain));
                    }
                }
            } // Complete
        }

        /// <summary>
        /// Resets steps to their final sate (DONE)
        /// </summary>
        private void SetStepsToDone()
        {
            // Aborts the list thread first so its loop cannot overwrite the final images, then
            // marks steps currentstep through 4 done and sets the bar to 99.
            TerminateCurrentThread();
            for (int i = currentstep; i < 5; i++)
            {
                progressscreen.SetBoldStep(i, false);
                progressscreen.SetStepImage(i, StepImage.DONE);
            }
            progressscreen.OverallProgress = taskmax;
        }

        private void ReportHelloProgress()
        {
            // Hello maps local progress onto 0..15: 0 + ceil(98 * 0.15) = 15 at most, matching
            // hellomax.
            ReportProgress(0, 0.15f);
        }

        private void ReportSearchProgress()
        {
            // Search continues from 15 with factor 0.85; at local 98 the value is 15 + ceil(83.3)
            // = 99, which the cap in ReportProgress turns into 97.
            ReportProgress(hellomax, 0.85f);
        }

        /// <summary>
        /// Marks the given step processing and the one before it done, skipping step 2: GotoStep(3)
        /// finishes step 1, and GotoStep(4) finishes step 3; while paused it does nothing.
        /// </summary>
        private void GotoStep(int step)
        {
            if (!pausing)
            {
                if (step > 1)
                {
                    if (step == 3)
                    {
                        progressscreen.SetBoldStep(step - 2, false);
                        progressscreen.SetStepImage(step - 2, StepImage.DONE);
                    }
                    else
                    {
                        progressscreen.SetBoldStep(step - 1, false);
                        progressscreen.SetStepImage(step - 1, StepImage.DONE);
                    }
                }
                progressscreen.SetBoldStep(step, true);
                progressscreen.SetStepImage(step, StepImage.PROCESSING);
            }
        }

        /// <summary>
        /// Moves a local value myprogress toward the SDK's progress at a rate set by the gap, then
        /// maps it onto the overall bar as initial + ceil(myprogress * factor).
        /// </summary>
        private void ReportProgress(int initial, float factor)
        {

            int myprogress = 0;
            int currentprogress = 0;
            int max = taskmax;
            int difference = 0;
            processfinished = false;
            // The "x" start value makes the first real group name count as a change.
            string currentgroup = "x";
            TaskEvent progress = null;

            // Setting the progress to its initial value
            progressscreen.OverallProgress = initial;

            // Waits, polling every 20 ms, until the SDK has a running task to read.
            while (!controller.Sdk.IsTaskRunning())
            {
                Thread.Sleep(20);
            }

            while (!processfinished)
            {
                if (controller.Sdk.IsTaskRunning())
                {

                    progress = controller.Sdk.getCurrentTaskProgress();
                    // Each new group name advances currentstep and may move the highlighted step.
                    if (!currentgroup.Equals(progress.Event.GroupProcessName))
                    {
                        currentgroup = progress.Event.GroupProcessName;
                        currentstep++;

                        // A little trick because Hello has two steps for report
                        if (currentstep == 1 && currentgroup.Equals("HelloGroup"))
                        {
                            // Post-increment passes 1 to GotoStep and leaves currentstep at 2, so
                            // the next group lands on 3.
                            GotoStep(currentstep++);
                        }

                        // Now, actions for each step
                        if (3 == currentstep)
                        {
                            GotoStep(3);
                        }
                        else if (currentgroup.Equals("RecognizerGroup"))
                        {
                            GotoStep(4);
                        }
                    }

                    currentprogress = progress.Progress;
                }
                else
                {
                    // Once the task is no longer running it is treated as finished, so the loop
                    // ends on this pass.
                    currentprogress = max;
                }

                logger.Fine("GUI reporting progress \n\t*****MyProgress=" + myprogress + "\n\t*****Current=" + currentprogress);
                // With SDK 50 and local 10 the gap is 40, giving +5 after 10 ms; a gap of 10 gives
                // +2 after 200 ms; a gap of 3 gives +1 after 600 ms.
                difference = currentprogress - myprogress;

                // New step for the process could exit
                if (currentprogress == max)
                {
                    // On finishing, myprogress is left unchanged and the loop ends after this
                    // pass's screen update.
                    processfinished = true;
                }
                else if (difference > 20)
                {
                    myprogress += 5;
                    Thread.Sleep(10);
                }
                else if (difference > 12)
                {
                    myprogress += 3;
                    Thread.Sleep(50);
                }
                else if (difference > 6)
                {
                    myprogress += 2;
                    Thread.Sleep(200);
                }
                else if (difference >= 0)
                {
                    myprogress += 1;
                    Thread.Sleep(600);
                }
                else if (difference < 0)
                {
                    if (Math.Abs(difference) < 10)
                    {
                        myprogress += 1;
                    }
                    Thread.Sleep(1500 * Math.Abs(difference));
                }

                // When sdk gives a value greater than max
                if (myprogress > max) myprogress = max - 1;

                // During downloads only the percentage and byte sizes are updated; the overall bar
                // is left as it was.
                if (progress != null && progress.Event.DownloadEvent != null)
                {
                    // Using the factor for local progress
                    // Sending progress in step 0 it is for changing the user interface
                    progressscreen.SetPercentaje(initial + (int)Math.Ceiling((myprogress * factor)),
                                                 ResourceManager.GetByteSize(progress.Event.DownloadEvent.BytesDownloaded),
                                                 ResourceManager.GetByteSize(progress.Event.DownloadEvent.TotalBytesToDownload),
                                                 ResourceManager.GetByteSize(progress.Event.DownloadEvent.BytesRemainig));
                    
                } // DownloadEvent
                else if (!pausing)
                {
                    // Update the project for total progress
                    int overall = initial + (int)Math.Ceiling((myprogress * factor));
                    // Capped at 97, so the bar reaches its full value only through SetStepsToDone.
                    progressscreen.OverallProgress = (overall >= max - 1) ? max - 2 : overall;
                } // Else

            } // While

        } // ReportProgress

        /// <summary>
        /// SDK callback for each searched folder; it acts only when a task event exists and the
        /// screen is a SearchProgress.
        /// </summary>
        private void OnSearchingRepFolder(String folderName)
        {
            TaskEvent progress = controller.Sdk.getCurrentTaskProgress();
            if (progress != null)
            {
                SearchProgress searchProgress = progressscreen as SearchProgress;

                if (searchProgress != null)
                {
                    // A trimmed folder name that begins with a fixed help-center label is shown
                    // with that label; other names are shown with the event's display text, or
                    // null when there is no searching event.
                    if (folderName != null && folderName.Trim().IndexOf("Evritra Help Center") == 0)
                    {
                        searchProgress.OnSearchingRepFolder(folderName.Trim(), "Evritra Help Center");
                    }
                    else
                    {
                        searchProgress.OnSearchingRepFolder(progress.Event.SearchingEvent == null ? null : progress.Event.SearchingEvent.DisplayText, folderName);
                    }
                }
            }
        }

        /// <summary>
        /// Show an error message from a sdk task.
        /// This is necesary because this function is invoked 
        /// from a delegate on a separate thread.
        /// </summary>
        /// <param name="e">Exception that happened in the delegate</param>
        public void ShowErrorMessage(Exception e)
        {
            // Null exceptions are ignored, so the SDK can pass them without producing a dialog.
            if (e != null)
            {
                controller.ShowErrorMessage(e);
            }
        }
        #endregion Search/Notify


        #region Install
        /// <summary>
        /// Starts the new thread for the progress reporting and calls the appropriate method 
        /// for the SDK start, this is called to report the progress of Install
        /// </summary>
        private void InitInstall()
        {
            logger.Info("GUI -- Reporting progress for the Install");

            // Step 0 is left as it is and the install starts highlighted on step 1.
            currentstep++;

            progressscreen.SetBoldStep(currentstep, true);
            progressscreen.SetStepImage(currentstep, StepImage.PROCESSING);

            // The loop has no waits, so it runs through at once and leaves the percentage at 98
            // and the overall bar at 9.
            for (int percent = 0; percent < 100; percent += 2)
            {
                progressscreen.Percentaje = percent;
                progressscreen.OverallProgress = percent / 10;
            }

            ThreadStart threadStartList = new ThreadStart(this.ReportInstallProgress);
            installthread = new Thread(threadStartList);
            installthread.Name = "GUIInstallThread";
            try
            {
                installthread.Start();
                // Blocks until the SDK finishes installing, passing the updates to install and to
                // defer, with OnDownload as the download callback.
                updatedetails = controller.Sdk.InstallUpdates(controller.Model.UpdatesToInstall,
                                                              controller.Model.UpdatesToDefer,
                                                              this.OnDownload);
                this.TerminateCurrentThread();
                // Refused when a Stop arrived during the installer step, leaving
                // CancelingCriticalProcess for the check below.
                this.SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                // A cancel during the critical step still shows results, because the installation
                // ran; only "EXIT" shuts down instead.
                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    if (nextscreen.Equals("EXIT"))
                    {
                        controller.ShutdownApplication();
                    }
                    else
                    {
                        controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                        this.ShowResults();
                    }
                }
                else if (nextscreen.Equals("CANCEL"))
                {
                    progressscreen.InvokeMethod(new Action(controller.BackToMain));
                }
                else if (nextscreen.Equals(string.Empty))
                {
                    controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                    this.ShowResults();
                }
            }
            catch (Exception ex)
            {
                // With "EXIT" requested the exception is dropped without any UI changes.
                if (!nextscreen.Equals("EXIT"))
                {
                    this.TerminateCurrentThread();

                    // Indicating the step has a failure
                    progressscreen.SetStepImage(this.currentstep, StepImage.FAILED);

                    // Showing error message and backing to main
                    controller.ShowErrorMessage(ex);
                    progressscreen.InvokeMethod(new Action(controller.BackToMain));
                }
            }

        } //InstallUpdate

        private void ReportInstallProgress()
        {
            // Starts the overall bar at 10, just above the 9 left by the warm-up loop, with factor
            // 0.9.
            ReportInstallationProgress(10, 0.9f);
        }

        /// <summary>
        /// Report the progress for the install.
        /// </summary>

        private void ReportInstallationProgress(int initial, float factor)
        {
            // Overall value per pass: 10 + (currentstep - 2) * 44 + (sdk / 2) * 0.9; at step 2
            // with SDK 50 that is 10 + 0 + 22.5 = 32, and at step 3 with SDK 98 it is 10 + 44 +
            // 44.1 = 98.
            int overallProgress = initial;
            int download_progress_step = 0;
            int currentprogress = 0;
            int max = taskmax;
            int difference = 0;
            // (int)(99 * 0.9 / 2) = 44, the share of the bar each of the download and install
            // steps takes.
            int factorprogress = (int)((max * factor) / 2f);
            
            processfinished = false;
            string currentgroup = "x";
            TaskEvent progress = null;

            // Setting the progress to its initial value
            progressscreen.OverallProgress = initial;

            // Waits until the SDK reports a running task before reading its progress.
            while (!controller.Sdk.IsTaskRunning()) { /*Awaiting*/ }

            while ( ! processfinished)
            {
                if (controller.Sdk.IsTaskRunning())
                {
                    progress = controller.Sdk.getCurrentTaskProgress();

                    if (!currentgroup.Equals(progress.Event.GroupProcessName))
                    {
                        // Each new group restarts the per-step percentage at 0.
                        progressscreen.Percentaje = 0;

                        currentgroup = progress.Event.GroupProcessName;
                        
                        // Marks the step that just ended as done before moving on.
                        progressscreen.SetBoldStep(currentstep, false);
                        progressscreen.SetStepImage(currentstep, StepImage.DONE);
                        
                        currentstep++;

                        // Skipped groups are caught up here: a first group of InstallerGroup takes
                        // currentstep from 1 to 2, which is not 3, so steps 1 and 2 are marked
                        // done and step 3 becomes current.
                        if (currentgroup.Equals("DownloaderGroup") && currentstep != 2)
                        {
                            progressscreen.SetBoldStep(1, false);
                            progressscreen.SetStepImage(1, StepImage.DONE);
                            currentstep = 2;
                        }
                        else if (currentgroup.Equals("InstallerGroup") && currentstep != 3)
                        {
                            progressscreen.SetBoldStep(1, false);
                            progressscreen.SetStepImage(1, StepImage.DONE);
                            progressscreen.SetBoldStep(2, false);
                            progressscreen.SetStepImage(2, StepImage.DONE);
                            currentstep = 3;
                        }

                        switch (currentstep)
                        {
                            case 2:
                                progressscreen.ProgressImage = null;
                                break;
                            case 3:
                                // From the installer step on, a Stop becomes
                                // CancelingCriticalProcess and waits for the SDK instead of
                                // aborting; this is refused if a cancel already succeeded.
                                SetThreadStatus(ThreadStatus.CriticalProcessRunning);
                                progressscreen.ProgressImage = null;
                                break;
                        }

                        // The per-step animation restarts from 0 for the new step.
                        download_progress_step = 0;

                        progressscreen.SetBoldStep(currentstep, true);
                        progressscreen.SetStepImage(currentstep, StepImage.PROCESSING);

                    } // New step
                    
                    // The event's own progress drives the animation, and negative values are
                    // clamped to 0.
                    currentprogress = progress.Event.Progress; // Progress number from sdk event
                    if (currentprogress < 0) 
                    {
                        currentprogress = 0;
                    }
                }
                else
                {
                    overallProgress = (int)(initial + (max * factor));
                    // A stopped task counts as complete for the gap calculation below.
                    currentprogress = max;
                }

                logger.Info("GUI reporting progress \n\t*****MyProgress=" + download_progress_step + "\n\t*****Current=" + currentprogress);
                
                difference = currentprogress - download_progress_step;

                // New step for the process could exit
                if (progress == null || progress.Progress == max)
                {
                    processfinished = true;
                } 
                else if (difference > 20)
                {
                    download_progress_step += 3;
                    Thread.Sleep(10);
                }
                else if (difference > 12)
                {
                    download_progress_step += 2;
                    Thread.Sleep(50);
                }
                else if (difference >= 0)
                {
                    download_progress_step += 1;
                    Thread.Sleep(1000);
                }
                else if (difference < 0)
                {
                    download_progress_step += 1;
                    Thread.Sleep(1000 * Math.Abs(difference));
                }

                // When sdk gives a value greater than max
                if (download_progress_step > max) download_progress_step = max - 1;

                // currentprogress / 2 is integer division, so SDK 51 counts as 25 before the 0.9
                // factor is applied.
                overallProgress = (int) (initial + ((currentstep - 2) * factorprogress) + ((currentprogress / 2) * factor));
                // Download pass: with a local value of 40 the screen gets 10 + ceil(36) = 46 plus
                // the byte counts from the event.
                if (progress != null && progress.Event.DownloadEvent != null) // Installing Patch Progress
                {
                    // Using the factor for local progress
                    // Sending progress in step 0 it is for changing the user interface
                    OnDownload(
                        initial + (int)Math.Ceiling((download_progress_step * factor)), // Local Progress + Previous
                        progress.Event.DownloadEvent.BytesDownloaded);
                }
                else if (progress != null && progress.Event.InstallEvent != null) // Installing Updates Progress
                {
                    progressscreen.InstallingUpdate = progress.Event.InstallEvent.CurrentDescriptionInstalling;
                    progressscreen.SetInstallNumber(progress.Event.InstallEvent.CurrentUpdateInstalled,
                                                    progress.Event.InstallEvent.TotalUpdatesToInstall,
                                                    download_progress_step);
                }
                else
                {
                    progressscreen.Percentaje = download_progress_step;
                }
                // While paused the overall bar is left unchanged.
                if (!pausing)
                {
                    progressscreen.OverallProgress = overallProgress;
                }
            } // While
        } // ReportProgress

        /// <summary>
        /// Updates the percentage and the downloaded, total and remaining byte sizes from the
        /// current event, only for an InstallProgress screen with a download event while not
        /// paused.
        /// </summary>
        private void OnDownload(int val, long size)
        {
            TaskEvent progress = controller.Sdk.getCurrentTaskProgress();
            if (progress != null)
            {
                InstallProgress installProgress = progressscreen as InstallProgress;
                if (installProgress != null && progress.Event.DownloadEvent != null && !pausing)
                {
                    progressscreen.SetPercentaje(val,
                    ResourceManager.GetByteSize(progress.Event.DownloadEvent.BytesDownloaded),
                    ResourceManager.GetByteSize(progress.Event.DownloadEvent.TotalBytesToDownload),
                    ResourceManager.GetByteSize(progress.Event.DownloadEvent.BytesRemainig));
                }
            }
        }

        private void OnDownload(long size)
        {
            OnDownload(-1, size); // No progress
        }
        #endregion Install


        #region Deferred Install
        /// <summary>
        /// Starts the new thread for the progress reporting and calls the appropriate method 
        /// for the SDK start, this is called to report the progress of Install
        /// </summary>
        private void InitInstallDeferred()
        {
            logger.Info("GUI -- Reporting progress for the Install Deferred");

            // A deferred install starts here, so the first group change marks step 2 done and
            // moves to step 3.
            currentstep = 2; // Download has to be deferred  steps=[2,3]

            ThreadStart threadStartList = new ThreadStart(this.ReportDeferredInstallProgress);
            installthread = new Thread(threadStartList);
            installthread.Name = "GUIInstallDeferredThread";

            try
            {
                installthread.Start();
                // Blocks until the SDK installs the stored updates; no callbacks are passed, so
                // the loop reads progress by polling.
                updatedetails = controller.Sdk.InstallDeferredUpdates(controller.Model.UpdatesToInstall);

                this.TerminateCurrentThread();
                this.SetThreadStatus(ThreadStatus.ProcessFinishedAlready);

                // The constructor made this run critical from the start, so any Stop during the
                // call lands here; unless "EXIT" was requested, results are still shown.
                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    if (nextscreen.Equals("EXIT"))
                    {
                        controller.ShutdownApplication();
                    }
                    else
                    {
                        controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                        this.ShowResults();
                    }
                }
                else
                {
                    controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                    this.ShowResults();
                }
            }
            catch (Exception ex)
            {
                // Unlike the regular install, failures here always mark the step FAILED and return
                // to main, whatever next screen was requested.
                this.TerminateCurrentThread();

                // Indicating the step has a failure
                progressscreen.SetStepImage(this.currentstep, StepImage.FAILED);

                // Showing error message and backing to main
                controller.ShowErrorMessage(ex);
                progressscreen.InvokeMethod(new Action(controller.BackToMain));
            }

        } //InstallUpdate

        /// <summary>
        /// Same pacing as the install loop, but without an initial offset: the overall bar takes
        /// the local value directly and is written even while paused.
        /// </summary>
        private void ReportDeferredInstallProgress()
        {
            int myprogress = 0;
            int currentprogress = 0;
            int max = taskmax;
            int difference = 0;
            processfinished = false;
            string currentgroup = "x";
            TaskEvent progress = null;

            // Waits until the SDK reports a running task before reading its progress.
            while (!controller.Sdk.IsTaskRunning()) { /* Waiting */ }

            while (!processfinished)
            {
                if (controller.Sdk.IsTaskRunning())
                {
                    progress = controller.Sdk.getCurrentTaskProgress();
                    
                    if (!currentgroup.Equals(progress.Event.GroupProcessName))
                    {
                        currentgroup = progress.Event.GroupProcessName;

                        progressscreen.SetBoldStep(currentstep, false);
                        progressscreen.SetStepImage(currentstep, StepImage.DONE);

                        currentstep++;

                        // Entering step 3 clears the progress image, as the install loop does for
                        // steps 2 and 3.
                        if (currentstep == 3)
                        {
                            progressscreen.ProgressImage = null;
                        }

                        progressscreen.SetBoldStep(currentstep, true);
                        progressscreen.SetStepImage(currentstep, StepImage.PROCESSING);
                    }
                    currentprogress = progress.Progress;
                }
                else
                {
                    currentprogress = max;
                }

                logger.Info("GUI reporting progress \n\t*****MyProgress=" + myprogress + "\n\t*****Current=" + currentprogress);
                difference = currentprogress - myprogress;

                // New step for the process could exit
                if (currentprogress == max)
                {
                    processfinished = true;
                }
                else if (difference > 20)
                {
                    myprogress += 3;
                    Thread.Sleep(10);
                }
                else if (difference > 12)
                {
                    myprogress += 2;
                    Thread.Sleep(50);
                }
                else if (difference >= 0)
                {
                    myprogress += 1;
                    Thread.Sleep(1000);
                }
                else if (difference < 0)
                {
                    myprogress += 1;
                    // A negative gap still advances by 1 while waiting 1 s per point behind.
                    Thread.Sleep(1000 * Math.Abs(difference));
                }

                // When sdk gives a value greater than max
                if (myprogress > max) myprogress = max - 1;

                if (progress != null && progress.Event.InstallEvent != null)
                {
                    progressscreen.InstallingUpdate = progress.Event.InstallEvent.CurrentDescriptionInstalling;
                    progressscreen.SetInstallNumber(progress.Event.InstallEvent.CurrentUpdateInstalled,
                                                    progress.Event.InstallEvent.TotalUpdatesToInstall,
                                                    myprogress);
                }
                else
                {
                    progressscreen.Percentaje = myprogress;
                }

                progressscreen.OverallProgress = myprogress;

            } // While
        } // ReportDeferredInstall
        #endregion Deferred Install

        /// <summary>
        /// Terminates the thread that is running this method
        /// </summary>
        private void TerminateCurrentThread()
        {

            // Aborts the reporting threads of the current flow, not the calling thread; the
            // IsAlive check skips threads that were never started or have already ended.
            switch (this.progresstype)
            {
                case ProgressType.SEARCH:
                    if (helloprogressthread != null && helloprogressthread.IsAlive)
                    {
                        try
                        {
                            helloprogressthread.Abort();
                        }
                        catch (ThreadAbortException) { }
                    }
                    if (listprogressthread != null && listprogressthread.IsAlive)
                    {
                        try
                        {
                            listprogressthread.Abort();
                        }
                        catch (ThreadAbortException) { }
                    }
                    break;
                case ProgressType.INSTALL:
                    if (installthread != null && installthread.IsAlive)
                    {
                        try
                        {
                            installthread.Abort();
                        }
                        catch (ThreadAbortException) { }
                    }
                    break;
                case ProgressType.INSTALLDEFERRED:
                    if (installthread != null && installthread.IsAlive)
                    {
                        try
                        {
                            installthread.Abort();
                        }
                        catch (ThreadAbortException) { }
                    }
                    break;
            }
        }

        /// <summary>
        /// Return the class that indicates the status of the thread
        /// </summary>
        /// <param name="status">new status for the thread</param>
        /// <returns>the current threadstatus</returns>
        private ThreadStatus SetThreadStatus(ThreadStatus status)
        {
            // Allowed moves: a cancel turns SafeClose into CancelSuccessful and
            // CriticalProcessRunning into CancelingCriticalProcess, and changes nothing from the
            // other states.
            lock (safeclose)
            {
                switch (status)
                {
                    case ThreadStatus.CancelSuccessful:
                        if (threadstatus.Equals(ThreadStatus.SafeClose))
                        {
                            threadstatus = ThreadStatus.CancelSuccessful;
                        }
                        else if (threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
                        {
                            threadstatus = ThreadStatus.CancelingCriticalProcess;
                        }
                        break;
                    // SafeClose is refused only while a cancel is waiting, so that cancel is not
                    // lost when the critical part ends.
                    case ThreadStatus.SafeClose:
                        if (!threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        {
                            threadstatus = ThreadStatus.SafeClose;
                        }
                        break;
                    // Refused after a cancel has succeeded, so a later critical step cannot reopen
                    // a cancelled run.
                    case ThreadStatus.CriticalProcessRunning:
                        if (!threadstatus.Equals(ThreadStatus.CancelSuccessful))
                        {
                            threadstatus = ThreadStatus.CriticalProcessRunning;
                        }
                        break;
                    // Refused in either cancel state, so the workers can still see that a cancel
                    // was requested.
                    case ThreadStatus.ProcessFinishedAlready:
                        if (!threadstatus.Equals(ThreadStatus.CancelSuccessful) &&
                            !threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        {
                            threadstatus = ThreadStatus.ProcessFinishedAlready;
                        }
                        break;
                }
            }
            // Returns the status as it stands after the change, read outside the lock.
            return threadstatus;
        }

        private void ShowResults()
        {
            // The results screen is shown on the UI thread through the progress screen, and the
            // reboot message is requested on the calling thread.
            progressscreen.InvokeMethod(new Action(controller.ShowResults));
            controller.ShowRebootMessage();
        }
        #endregion Control




        #region Thread Controller Redefined Methods

        /// <summary>
        /// Starts the new thread for the progress reporting
        /// </summary>
        public void Start()
        {
            // Runs the entry routine chosen in the constructor; call it after assigning
            // ProgressScreen.
            this.startThread.Start();
        }

        /// <summary>
        /// Stop the progress reporting
        /// </summary>
        /// <param name="next">indicates next screen</param>
        /// <returns>the status of the thread</returns>
        public ThreadStatus Stop(string next)
        {
            try
            {
                logger.Info("Stopping screen progress...");
                
                // nextscreen is stored before the status changes, so a worker that sees the cancel
                // also sees where to go.
                nextscreen = next;
                this.SetThreadStatus(ThreadStatus.CancelSuccessful);
                // Immediate cancel: the reporting threads are aborted and the SDK task is
                // cancelled now.
                if (threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");

                    this.TerminateCurrentThread();
                    controller.Sdk.CancelCurrentTask();
                }
                else if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    logger.Info("Critical process is running... waiting until this process finishes...");

                    progressscreen.Cancel();

                    if (!progresstype.Equals(ProgressType.SEARCH))
                    {
                        logger.Info("Canceling task (SDK)");
                        controller.Sdk.CancelCurrentTask();
                    }

                    if (next.Equals("EXIT"))
                    {
                        // The current step shows CLOSING for "EXIT" and CANCELING for any other
                        // target.
                        progressscreen.SetStepImage(currentstep, StepImage.CLOSING);
                    }
                    else
                    {
                        progressscreen.SetStepImage(currentstep, StepImage.CANCELING);
                    }

                }
            }
            catch (Exception)
            {
            }

            // ProcessFinishedAlready and repeated cancels reach here unchanged; any exception
            // above is dropped, and the status is returned as it stands.
            return threadstatus;
        }

        /// <summary>
        /// Asks the SDK to pause or resume and records the new pausing state only when it agrees;
        /// the return value is that agreement.
        /// </summary>
        public bool Pause(bool bPause)
        {
            bool ret = false;
            bool oldpausing = pausing;

            if (controller.Sdk.PauseCurrentTask(bPause))
            {
                lock (this)
                {
                    pausing = bPause;
                }
                logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
                ret = true;
            }
            else
            {
                lock (this)
                {
                    // On refusal the flag keeps the value it had before the call.
                    pausing = oldpausing;
                }
            }

            return ret;
        }
        #endregion
    } // Class
} // Namespace
