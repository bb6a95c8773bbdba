/*
 * Evaluates one Update against the running system through a GUR2 instance and keeps the results as
 * flags. LoadCoreqDependency is the main entry: with the current directory switched to the
 * update's folder it checks whether the update is installed, then its dependencies, and only when
 * those pass collects coreqs, applies any severity override and reads the installed version; the
 * installed, not-applicable and failed outcomes are recorded in update history. DetectDependence
 * folds coreq results in recursively, ChildUpdates finds candidates listing this update as a
 * coreq, and LoadSeverityOverride and LoadCoreqs cover partial evaluations.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using Microsoft.Win32;

using Tvsu.Gur;
using Tvsu.Beans;
using Tvsu.Environment;
using Telrevex.Util;
using Telrevex.Util.Log;
using Tvsu.Nls;
using Telrevex.XmlPackageProcessor;

using Tvsu.Util.Log;
using Tvsu.UpdateHistory;

namespace Tvsu.Beans
{
    public class UpdateDetector
    {
        #region field
        /// <summary>
        /// The Update under evaluation; Update.LoadUpdateDetector and LoadUpdateCoreqs pass
        /// themselves here.
        /// </summary>
        private Update update;
        /// <summary>
        /// Set by LoadCoreqDependency or LoadSeverityOverride; CalculateUpdateSeverityOverride
        /// needs it already set, and if it is not, the call fails inside its try, is logged, and
        /// the original severity is kept.
        /// </summary>
        private GUR2 gur;

        //Install
        private Update[] coreqUpdates;
        /// <summary>
        /// Starts true, so a detector that has not run yet reports its update as installed; the
        /// other two flags start false.
        /// </summary>
        private bool detectInstalled;
        private bool detectDependence;

        private bool detectCriticalVersion;

        private TvsuLogger tvsuLog;

        #endregion


        public UpdateDetector(Update aUpdate)
        {
            update = aUpdate;
            tvsuLog = TvsuLogger.Instance;
            detectInstalled = true;
            detectDependence = false;
            detectCriticalVersion = false;
        }

        /// <summary>
        /// Copies GUR2.CandidateUpdates and walks it backwards so removals do not skip entries. It
        /// keeps each other candidate whose coreq list holds an update with this update's Package
        /// Name and Version, and drops this update itself and candidates without coreqs; every
        /// other candidate must already have a Detector.
        /// </summary>
        public Update[] ChildUpdates
        {
            get
            {
                ArrayList updates = new ArrayList(GUR2.CandidateUpdates);
                for (int i = updates.Count - 1; i >= 0; i--)
                {
                    Update parent = (Update)updates[i];
                    if (parent != update)
                    {
                        if (parent.Detector.CoreqUpdates != null)
                        {
                            bool childExist = false;
                            foreach (Update child in parent.Detector.CoreqUpdates)
                            {
                                childExist = childExist || (child.Package.Name == update.Package.Name &&
                                            child.Package.Version == update.Package.Version);
                            }
                            if (!childExist) updates.Remove(parent);
                        }
                        else updates.Remove(parent);
                    }
                    else
                    {
                        updates.Remove(parent);
                    }
                }
                return updates.ToArray(typeof(Update)) as Update[]; 
            }
        }


        public Update[] CoreqUpdates { get { return coreqUpdates; } }
        /// <summary>
        /// Guards the recursion below: when coreqs refer back to each other, a nested read of the
        /// same detector returns the stored flag instead of looping.
        /// </summary>
        private bool checkingDependence = false;
        public bool DetectDependence 
        {
            get 
            {
                if (CoreqUpdates != null && CoreqUpdates.Length != 0 && !checkingDependence)
                {
                    checkingDependence = true;
                    for (int i = 0; i < CoreqUpdates.Length; i++)
                    {
                        // Combined with the stored flag by AND, so once false it stays false; a
                        // coreq passes when it is installed or its own dependencies pass, and the
                        // first failure stops the scan.
                        detectDependence = detectDependence && (
                            CoreqUpdates[i].Detector.DetectInstalled ||
                            CoreqUpdates[i].Detector.DetectDependence
                            );
                        if (!detectDependence) break;
                    }
                    checkingDependence = false;
                }
                return detectDependence;
            } 
        }
        public bool DetectInstalled { get { return detectInstalled; } }
        public bool DetectCriticalVersion { get { return detectCriticalVersion; } }

        /// <summary>
        /// Starts from the package severity and switches to the SeverityOverride type only when
        /// GUR2 reports that the override applies; isInboxDriver is passed through for GUR2 to set.
        /// Exceptions are logged and keep the value reached so far, and the warning is logged only
        /// when an override happened.
        /// </summary>
        private SeverityType CalculateUpdateSeverityOverride(ref bool isInboxDriver)
        {
            SeverityType originalType = update.Package.Severity.Type;
            SeverityType updated = originalType;

            bool overrideOccurred = false;
            try
            {
                FileInfo fixFile = new FileInfo(update.LocalPath);

                if (gur.EvaluateSeverityOverride(ref isInboxDriver))
                {
                    overrideOccurred = true;
                    updated = update.Package.SeverityOverride.Type;
                }
            }
            catch (Exception ex)
            {
                tvsuLog.Logger.Log(Level.ERROR, "Problem processing update. " + update.Id, ex);
            }
            finally
            {
                if (overrideOccurred)
                {
                    tvsuLog.Logger.Log(Level.WARN, "Severity override changed severity. Update: " + update.Package.Name +
                            " id: " + update.Id + " original severity: " + EnumName.Of(originalType) + " new severity: " + EnumName.Of(updated));
                }
            }
            return updated;
        }

        /// <summary>
        /// Creates a fresh GUR2 and writes the resulting severity back into the package, so a
        /// repeated call starts from the already overridden value.
        /// </summary>
        public void LoadSeverityOverride()
        {
            gur = GUR2.CreateGur(update);
            bool isInboxDriver = false;
            update.Package.Severity.Type = CalculateUpdateSeverityOverride(ref isInboxDriver);
        }
        /// <summary>
        /// False creates the GUR2 through the two-argument CreateGur overload; true behaves like
        /// the parameterless version.
        /// </summary>
        public void LoadSeverityOverride(bool bFullegather)
        {
            if (!bFullegather) gur = GUR2.CreateGur(update, false);
            else gur = GUR2.CreateGur(update);
            bool isInboxDriver = false;
            update.Package.Severity.Type = CalculateUpdateSeverityOverride(ref isInboxDriver);
        }

        /// <summary>
        /// Clears coreqs from any earlier run; they are set again only when the update is not
        /// installed and its dependencies pass.
        /// </summary>
        public void LoadCoreqDependency()
        {
            coreqUpdates = null;
            String curDir = System.Environment.CurrentDirectory;
            if (EnvironmentManager.BEServiceMode)
            {
                // In BE service mode the update title is published as the current search step
                // before evaluation starts.
                EnvironmentManager.Instance.SearchStepReportToEService = "Begin to validate update:" + update.Title;
            }
            try
            {
                // Relative paths resolve against the update folder during evaluation, and
                // Update.Substitute expands %PACKAGEPATH% to it; finally restores the previous
                // directory on every exit, including the early returns.
                System.Environment.CurrentDirectory = update.LocalPath;
                // get gur object
                gur = GUR2.CreateGur(update);
                #region Installed Check


                // check if installed if so we won't bother with severity override, coreq or dependence check
                detectInstalled = gur.EvaluateDetectInstall();
                // An installed update skips dependency, coreq, severity and version work.
                if (!detectInstalled)
                {
                    detectDependence = gur.EvaluateDependencies(true);

                    if (detectDependence)
                    {
                        bool isInboxDriver = false;
                        coreqUpdates = gur.CoreqUpdates;
                        update.Package.Severity.Type = CalculateUpdateSeverityOverride(ref isInboxDriver);


                        // exceptionRead starts true and is passed by reference; InstalledVersion
                        // is updated only if it is still true and the version is non-empty.
                        bool exceptionRead = true;
                        string installdetectVersion = gur.GetInstalledVersion(ref exceptionRead);

                        // Uses the severity after any override: a critical update needs
                        // EvaluateDetectVersion to pass, while any other severity counts as
                        // passing.
                        if (SeverityType.CRITICAL == update.Package.Severity.Type)  
                            detectCriticalVersion = gur.EvaluateDetectVersion(installdetectVersion);
                        else detectCriticalVersion = true;
                        
                        if (exceptionRead && string.Empty != installdetectVersion) update.Package.InstalledVersion = installdetectVersion;
                        
                        // For an inbox driver the installed version set just above is cleared
                        // again.
                        if (isInboxDriver)
                        {
                            update.Package.InstalledVersion = string.Empty;
                            return;
                        }
                    }
                    else
                    {
                        // Dependencies fail: an update waiting for install after reboot is marked
                        // INSTALL_FAILED with DetectDependence forced true and recorded as
                        // InstallFailed; any other update is recorded as NotApplicable.
                        if (update.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                        {
                            detectDependence = true;
                            update.Status = UpdateStatus.INSTALL_FAILED;
                            new UpdateHistoryManager().SaveUpdateHistory(update, "InstallFailed", "");
                            return;
                        }
                        new UpdateHistoryManager().SaveUpdateHistory(update, "NotApplicable", "");
                        return;
                    }
                }
                else
                {
                    // Installed: coreqUpdates stays null and detectDependence keeps its earlier
                    // value.
                    new UpdateHistoryManager().SaveUpdateHistory(update, "AlreadyInstalled", "");
                }
                #endregion
            }
            finally
            {
                System.Environment.CurrentDirectory = curDir;
            }
        }

        /// <summary>
        /// Loads coreqs straight from GUR2 without install, dependency or severity checks.
        /// </summary>
        public void LoadCoreqs()
        {
            coreqUpdates = GUR2.GetUpdateCoreqs(update);
        }

        /// <summary>
        /// Drops coreqs whose detector reports installed, walking backwards so RemoveAt does not
        /// skip entries; coreqs without a detector are kept, and a null list stays null.
        /// </summary>
        public void RemovedInstalledCoreqs()
        {
            if (coreqUpdates != null)
            {
                ArrayList coreqs = new ArrayList(coreqUpdates);
                for (int i = coreqs.Count - 1; i >= 0; i--)
                {
                    if ( ((Update)coreqs[i]).Detector != null && ((Update)coreqs[i]).Detector.DetectInstalled)
                    {
                        coreqs.RemoveAt(i);
                    }
                }
                coreqUpdates = coreqs.ToArray(typeof(Update)) as Update[];
            }
        }

    }
}
