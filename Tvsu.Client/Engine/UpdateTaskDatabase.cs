/*
 * Persists one batch of updates (a stage, a creation time and a status per package ID) as XML in
 * UpdateTaskList.xml under the sessionSE application data folder. The single instance loads that
 * file on first access, then reconciles statuses by running each package's detect-install check
 * against SecondaryDataBase data. Before a scheduled search, a list is created in the checking
 * stage. Before download and install, it gets pendingdownload items and the downloading stage. It
 * becomes idle once nothing is pending, and an idle list is deleted at the next creation; most
 * failures are only logged, not thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.Environment;
using Tvsu.Installer;
using Tvsu.Engine;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util;

namespace Tvsu.Engine
{
    /// <summary>
    /// The root element name is spelled as given here, so a saved file must use exactly that name
    /// to load.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "UpateTaskListInfo", Namespace = null)]
    public sealed class UpateTaskListInfo
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Stage")]
        public string Stage { get; set; }


        [System.Xml.Serialization.XmlAttribute(AttributeName = "CreateTime")]
        public string CreateTime { get; set; }

        /// <summary>
        /// Written as an UpdateStatusList element with one Item child per package; it stays null
        /// until a download-and-install list is built.
        /// </summary>
        [System.Xml.Serialization.XmlArray("UpdateStatusList")]
        [System.Xml.Serialization.XmlArrayItem("Item")]
        public UpdateStatusItem[] UpdateStatusList { get; set; }

        public UpateTaskListInfo()
        {
            Stage = String.Empty;
            CreateTime = String.Empty;
            UpdateStatusList = null;
        }
    }

    /// <summary>
    /// Status holds an UpdateTaskStatus name as text, such as "pendingdownload", which is also the
    /// default for a new item.
    /// </summary>
    public sealed class UpdateStatusItem
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "PackageId")]
        public string PackageID { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Status")]
        public string Status { get; set; }

        public UpdateStatusItem()
        {
            PackageID = String.Empty;
            Status = UpdateTaskStatus.pendingdownload.ToString();
        }
    }

    public class UpdateTaskListDataBase
    {
        private static UpdateTaskListDataBase instance;

        private UpateTaskListInfo _UpdateTaskListInfo;

        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary>
        /// Uses the same sessionSE folder as SecondaryDataBase.
        /// </summary>
        private string UpdateTaskListXmlPath = EnvironmentManager.GetAppDataFolder() + @"sessionSE\UpdateTaskList.xml";

        private UpdateTaskListDataBase()
        {

        }

        public static UpdateTaskListDataBase Instance
        {
            get
            {
                // The first read builds the instance, loads the XML file and immediately
                // reconciles statuses, so that first access may run install detection for every
                // listed package.
                if (instance == null)
                {
                    instance = new UpdateTaskListDataBase();
                    instance.InitUpdateTaskListDataBase();
                    instance.ChangeStatusByDetectInstall();
                }

                return instance;
            }
        }

        /// <summary>
        /// A missing file leaves _UpdateTaskListInfo null, which every other method treats as
        /// having no task list. A load or parse failure is logged and gives the same result.
        /// </summary>
        private void InitUpdateTaskListDataBase()
        {
            try
            {
                tvsuLogger.Info("InitUpdateTaskListDataBase from file: " + UpdateTaskListXmlPath);

                if (File.Exists(UpdateTaskListXmlPath))
                {
                    XDocument xmlDoc = XDocument.Load(UpdateTaskListXmlPath);
                    _UpdateTaskListInfo = Tvsu.Util.Serializer.Deserialize<UpateTaskListInfo>(xmlDoc.ToString());
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("InitUpdateTaskListDataBase exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a stored status name to its response form by adding hyphens, e.g. "downloadfailed"
        /// becomes "download-failed". Names without a word break pass through unchanged. Any
        /// unknown value, including case variants and null, gives an empty string.
        /// </summary>
        public static string GetStatusStringForResponse(string status)
        {
            string retValue = String.Empty;
            switch (status)
            {
                case ("pendingdownload"):
                    retValue = "pending-download";
                    break;
                case ("downloading"):
                    retValue = "downloading";
                    break;
                case ("downloaded"):
                    retValue = "downloaded";
                    break;
                case ("downloadfailed"):
                    retValue = "download-failed";
                    break;
                case ("pendinginstall"):
                    retValue = "pending-install";
                    break;
                case ("installing"):
                    retValue = "installing";
                    break;
                case ("installed"):
                    retValue = "installed";
                    break;
                case ("installfailed"):
                    retValue = "install-failed";
                    break;
                case ("IgnoredDueToACNotPlugged"):
                    retValue = "IgnoredDueToACNotPlugged";
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Anything other than the four final statuses (downloadfailed, installed, installfailed,
        /// IgnoredDueToACNotPlugged) counts as pending, including unknown text, empty strings and
        /// null. So pendingdownload or installing, for example, count as pending.
        /// </summary>
        public bool IsPendingStatus(string status)
        {
            if (!((status == UpdateTaskStatus.downloadfailed.ToString())
                || (status == UpdateTaskStatus.installed.ToString())
                || (status == UpdateTaskStatus.installfailed.ToString())
                || (status == UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString())))
                return true;

            return false;
        }
        // Correct error status
        private void ChangeStatusByDetectInstall()
        {
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    ArrayList installedUpdateList = new ArrayList();
                    ArrayList pendingUpdateList = new ArrayList();

                    Dictionary<String, Update> AvailableupdateList = new Dictionary<String, Update>();
                    Dictionary<Update, String> AvailableupdateListBackup = new Dictionary<Update, String>();

                    // If the secondary database fails to load, the exception reaches this method
                    // and ends the whole check; the catch below logs it.
                    SecondaryDataBase.Instance.GetDataBase(ref AvailableupdateList, ref AvailableupdateListBackup);

                    foreach (UpdateStatusItem item in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (UpdateTaskStatus.installed.ToString() == item.Status)
                        {
                            if (AvailableupdateList.ContainsKey(item.PackageID))
                            {
                                installedUpdateList.Add(AvailableupdateList[item.PackageID]);
                            }
                        }
                        else if (IsPendingStatus(item.Status))
                        {
                            if (AvailableupdateList.ContainsKey(item.PackageID))
                            {
                                pendingUpdateList.Add(AvailableupdateList[item.PackageID]);
                            }
                            else
                            {
                                ChangeUpdateTaskStatus(item.PackageID, UpdateTaskStatus.installfailed);
                            }
                        }
                    }

                    if (installedUpdateList.Count > 0 || pendingUpdateList.Count > 0)
                    {
                        Tvsu.Gur.GUR2 gur = new Gur.GUR2();
                        Tvsu.Egather.EgatherParser gp = Egather.EgatherManager.Egather;

                        foreach (Update u in installedUpdateList)
                        {
                            // The process-wide current directory is switched to the update's
                            // LocalPath for the detect-install test and set back afterwards.
                            string tmpDir = System.Environment.CurrentDirectory;
                            System.Environment.CurrentDirectory = u.LocalPath;
                            gur.SetXmlDescriptor(u);
                            gur.EGatherParser = gp;
                            if (!gur.EvaluateDetectInstall())
                            {
                                // make the install status false
                                ChangeUpdateTaskStatus(u.Package.Id, UpdateTaskStatus.installfailed);
                            }

                            System.Environment.CurrentDirectory = tmpDir;
                        }

                        foreach (Update u in pendingUpdateList)
                        {
                            string tmpDir = System.Environment.CurrentDirectory;
                            System.Environment.CurrentDirectory = u.LocalPath;
                            gur.SetXmlDescriptor(u);
                            gur.EGatherParser = gp;
                            // A move from a pending status to installed passes IsCanChangeStatus.
                            if (gur.EvaluateDetectInstall())
                            {
                                ChangeUpdateTaskStatus(u.Package.Id, UpdateTaskStatus.installed);
                            }
                            System.Environment.CurrentDirectory = tmpDir;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("ChangeStatusByDetectInstall exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing while no list is loaded. Otherwise it overwrites the file with the
        /// in-memory list, logging rather than throwing on failure.
        /// </summary>
        public void SaveUpdteTaskListDatabase()
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    XDocument tmpXmlDoc = XDocument.Parse(Tvsu.Util.Serializer.Serialize<UpateTaskListInfo>(_UpdateTaskListInfo));
                    tmpXmlDoc.Save(UpdateTaskListXmlPath);
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("SaveUpdteTaskListDatabase exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Updates the first item whose PackageID matches exactly (ordinal, case-sensitive), unless
        /// IsCanChangeStatus refuses the move; an unknown ID changes no item. Either way the stage
        /// is recomputed and the file saved. Example: with items installed and downloading, setting
        /// the second to installfailed leaves nothing pending, so Stage becomes idle.
        /// </summary>
        public void ChangeUpdateTaskStatus(String PackageId, UpdateTaskStatus Status)
        {
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem item in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (item.PackageID.Equals(PackageId))
                        {
                            if (!IsCanChangeStatus(item.Status, Status.ToString()))
                            {
                                break;
                            }
                            item.Status = Status.ToString();
                            break;
                        }
                    }

                    // The stage only ever moves to idle here; a pending item does not set it back
                    // to anything else.
                    bool isAllPassed = true;
                    foreach (UpdateStatusItem item in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(item.Status))
                        {
                            isAllPassed = false;
                            break;
                        }
                    }

                    if (isAllPassed)
                    {
                        _UpdateTaskListInfo.Stage = UpdateTaskStage.idle.ToString();
                    }

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("ChangeUpdateTaskStatus exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// A pending status may change to anything, but a final status may only change to another
        /// final one. Example: installed to installfailed is allowed, while installed to
        /// downloading is refused.
        /// </summary>
        public bool IsCanChangeStatus(String preStatus, String curStatus)
        {
            if (IsPendingStatus(preStatus))
            {
                return true;
            }
            if (!IsPendingStatus(preStatus) && !IsPendingStatus(curStatus))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An idle list is dropped first, and a list still in progress is kept unchanged. So only
        /// when no list remains does one get a new creation time and the checking stage.
        /// </summary>
        public void CreatUpateTaskListBeforeSchedulerSearch()
        {
            try
            {
                tvsuLogger.Info("CreatUpateTaskListBeforeSchedulerSearch()");

                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    _UpdateTaskListInfo.Stage = UpdateTaskStage.checking.ToString();
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("CreatUpateTaskListBeforeSchedulerSearch exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// The stage is set to downloading in every case, but items are built from updatelist only
        /// when no status list exists yet. An existing list keeps its items and updatelist is
        /// ignored. Each new item starts as pendingdownload under the update's Id.
        /// </summary>
        public void CreateUpdateTaskListBeforeDownloadAndInstall(Update[] updatelist)
        {
            try
            {
                tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall");

                DeleteUpdateTaskListIfIsIdle();
                if (_UpdateTaskListInfo == null)
                {
                    tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall Init update list");
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                }

                _UpdateTaskListInfo.Stage = UpdateTaskStage.downloading.ToString();

                if (_UpdateTaskListInfo.UpdateStatusList == null)
                {
                    ArrayList UpdateStatusItemArrayList = new ArrayList();
                    foreach (Update u in updatelist)
                    {
                        tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall Add " + u.Id + "to list");

                        UpdateStatusItem item = new UpdateStatusItem();
                        item.PackageID = u.Id;
                        item.Status = UpdateTaskStatus.pendingdownload.ToString();
                        UpdateStatusItemArrayList.Add(item);
                    }
                    _UpdateTaskListInfo.UpdateStatusList = (UpdateStatusItem[])UpdateStatusItemArrayList.ToArray(typeof(UpdateStatusItem));
                }

                SaveUpdteTaskListDatabase();
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("CreateUpdateTaskListBeforeDownloadAndInstall exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the list's creation time is more than three days old, and restarts the
        /// clock by saving the current time. A list created 4 days ago gives TotalDays of about 4,
        /// so true; one created 2 days ago gives false. No list, an empty time, or a time
        /// DateTime.Parse cannot read all give false.
        /// </summary>
        public bool NeedToRefreshUpdateList()
        {
            bool retValue = false;
            try
            {
                string sCreateTime = GetCreateTimeString();
                if (!String.IsNullOrEmpty(sCreateTime))
                {
                    DateTime currenttime = System.DateTime.Now;
                    if ((currenttime - DateTime.Parse(sCreateTime)).TotalDays > 3)
                    {
                        tvsuLogger.Info(String.Format("Task pending too long, Task list need to refresh"));

                        // force update cache
                        retValue = true;
                        // Writing the time back means later calls return false until another three
                        // days pass.
                        _UpdateTaskListInfo.CreateTime = currenttime.ToString();
                        SaveUpdteTaskListDatabase();
                    }
                }
            }
            catch(Exception ex)
            {
                tvsuLogger.Info("NeedToRefreshUpdateList exception!" + ex.ToString());
            }
            return retValue;
        }

        public string GetCreateTimeString()
        {
            string retValue = string.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    retValue = _UpdateTaskListInfo.CreateTime;
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetCreateTimeString exception!" + ex.ToString());
            }
            return retValue;
        }

        public void SetUpdateTaskStage(UpdateTaskStage stage)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.Stage = stage.ToString();
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("SetUpdateTaskStage exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// With no list loaded, this reports idle rather than an empty string.
        /// </summary>
        public string GetUpdateTaskStage()
        {
            string retValue = string.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    retValue = _UpdateTaskListInfo.Stage;
                }
                else
                {
                    retValue = UpdateTaskStage.idle.ToString();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetUpdateTaskStage exception!" + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Returns the package IDs whose status still counts as pending, in list order, or an empty
        /// array when there is no list.
        /// </summary>
        public string[] GetTaskPendingUpdateList()
        {
            ArrayList retList = new ArrayList();
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem item in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(item.Status))
                        {
                            retList.Add(item.PackageID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetTaskPendingUpdateList exception!" + ex.ToString());
            }
            return (string[])retList.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns the stored array itself, so changing an item's Status through it alters the
        /// in-memory list without saving. The result is null when no list exists.
        /// </summary>
        public UpdateStatusItem[] GetUpdateStatusList()
        {
            UpdateStatusItem[] retValue = null;
            try
            {
                if (_UpdateTaskListInfo != null && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    retValue = _UpdateTaskListInfo.UpdateStatusList;
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("GetUpdateStatusList exception!" + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Clears only the in-memory list; the XML file is left as it is.
        /// </summary>
        public void InitUpdateTaskList()
        {
            if (_UpdateTaskListInfo != null)
            {
                _UpdateTaskListInfo.Stage = String.Empty;
                _UpdateTaskListInfo.CreateTime = string.Empty;
                _UpdateTaskListInfo.UpdateStatusList = null;
                _UpdateTaskListInfo = null;
            }
        }

        /// <summary>
        /// When the file exists, memory and file are cleared only if the loaded stage is idle. When
        /// the file is missing, memory is cleared regardless so it matches the absent file.
        /// </summary>
        public void DeleteUpdateTaskListIfIsIdle()
        {
            try
            {
                if (File.Exists(UpdateTaskListXmlPath))
                {
                    if (UpdateTaskStage.idle.ToString() == _UpdateTaskListInfo.Stage)
                    {
                        InitUpdateTaskList();
                        File.Delete(UpdateTaskListXmlPath);
                    }
                }
                else
                {
                    InitUpdateTaskList();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("DeleteUpdateTaskListWhenComplete exception!" + ex.ToString());
            }
        }

        /// <summary>
        /// Clears memory and removes the file whatever the stage.
        /// </summary>
        public void DeleteUpdateTaskList()
        {
            try
            {
                if (File.Exists(UpdateTaskListXmlPath))
                {
                    InitUpdateTaskList();
                    File.Delete(UpdateTaskListXmlPath);
                }
                else
                {
                    InitUpdateTaskList();
                }
            }
            catch (Exception ex)
            {
                tvsuLogger.Info("DeleteUpdateTaskList exception!" + ex.ToString());
            }
        }
    }
}
