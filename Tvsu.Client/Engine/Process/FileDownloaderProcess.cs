/*
 * Downloads the files behind a session's requested updates one at a time, tracking byte progress
 * and supporting pause, resume and cancel across threads. PreProcess drops installed updates,
 * builds the file list and totals its size against free disk space. Start walks that list, reuses
 * local files whose CRC matches, skips repositories that already refused a connection, and finally
 * marks each update task downloaded or downloadfailed. Pause and Cancel run on another thread and
 * meet Start through the paused and cancelled flags and two AutoResetEvents. In BEServiceMode a
 * polling thread writes a percentage through XmlHelp.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Tvsu.Beans;
using Tvsu.Sdk.Event;
using Tvsu.FileDownloader;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.XmlHelp;

namespace Tvsu.Engine.Process
{
    public class FileDownloaderProcess : AbstractDownloaderProcess
    {
        private const string PROCESS_NAME = "FileDownloaderProcess";

        IGeneralDownloader idownloader = null;
        /// <summary>
        /// The first holds the FileToDownloadBean items that Start walks in order; the second holds
        /// the Update objects gathered by GetUpdates.
        /// </summary>
        IList lstFileToDownloadBean = null, lstDownloadUpdates = null;

        /// <summary>
        /// Groups the download beans by IdName so an update task is judged failed if any of its
        /// files is still in DOWNLOAD status.
        /// </summary>
        Dictionary<string, ArrayList> dictUpdateBeans = new Dictionary<string, ArrayList>();

        Telrevex.FileDownloader.downloadingDelegate downDelegate;
        Telrevex.FileDownloader.downloadingDelegate downDelegate4GUI;

        /// <summary>
        /// TotalBytes is the sum of positive bean sizes; DownloadedBytes is the running total built
        /// from per-file reports in OnDownload, and LastDownloadedBytes is the last cumulative
        /// value seen for the current file.
        /// </summary>
        long TotalBytes = 0;
        long DownloadedBytes = 0;
        long LastDownloadedBytes = 0;

        bool cancelled = false;
        bool paused = false;

        /// <summary>
        /// True only while Start is between files or inside a download; Pause(true) acts only when
        /// it is set and Pause(false) only when it is clear.
        /// </summary>
        bool doingdownload = false;

        /// <summary>
        /// waitEvent releases a Start thread parked by a pause; returnEvent lets Pause block until
        /// Start reaches a checkpoint and signals back.
        /// </summary>
        AutoResetEvent waitEvent = new AutoResetEvent(false);
        AutoResetEvent returnEvent = new AutoResetEvent(false);

        /// <summary>
        /// Repositories that threw ConnectException during this Start run; later beans from them
        /// are not fetched.
        /// </summary>
        IList repositoryList = new ArrayList();

        bool needCheckCRC = true;

        /// <summary>
        /// Progress percentage is computed by rounding up, so any partial progress above a whole
        /// number shows as the next number.
        /// </summary>
        double preprogress = 0.0;

        public FileDownloaderProcess(bool checkCRC)
        {
            this.needCheckCRC = checkCRC;
        }

        public FileDownloaderProcess(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC)
        {
            this.downDelegate4GUI = downDelegate;
            this.needCheckCRC = checkCRC;
        }

        private Thread listprogressthread = null;

        /// <summary>
        /// Set false when the polling thread starts and true once it sees 100 percent or the end of
        /// the download loop, which ends its loop.
        /// </summary>
        bool processfinished = true;

        bool downloadended = false;

        /// <summary>
        /// Static, so the bytes of finished packages add up across every instance; the polling
        /// thread divides this plus the current package's bytes by DownloadTatalSizes.
        /// </summary>
        private static long totalDownloadSize = 0;
        public static long TotalDownloadSize
        {
            get { return totalDownloadSize; }
            set { totalDownloadSize = value; }
        }

        private long downloadTatalSize = 0;
        public long DownloadTatalSizes
        {
            get { return this.downloadTatalSize; }
            set { this.downloadTatalSize = value; }
        }

        Dictionary<string, string> progressList = new Dictionary<string, string>();
        Dictionary<string, string> propertyList = new Dictionary<string, string>();
        #region IProcess 接口实现
        public override IEvent progress
        {
            get
            {
                // Builds a fresh snapshot on each read. Example: 250 of 1000 bytes gives Progress
                // 25 and BytesRemainig 750; both values are clamped so an overshoot never reports
                // more than 100 or a negative remainder.
                DownloadProcessEvent evt = new DownloadProcessEvent();
                evt.BytesDownloaded = DownloadedBytes;
                evt.BytesRemainig = TotalBytes - DownloadedBytes;
                if (evt.BytesRemainig < 0) evt.BytesRemainig = 0;
                evt.ProcessName = this.processName;
                evt.GroupProcessName = this.GroupProcessName;
                evt.Progress = (int)(DownloadedBytes * 1d / TotalBytes * 100d);
                if (evt.Progress > 100) evt.Progress = 100;
                evt.TotalBytesToDownload = TotalBytes;
                return evt;
            }
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }
        #endregion

        #region IDownloaderProcess 方法
        public override void PreProcess()
        {
            // Works on a copy because removing items from the list being enumerated by foreach
            // would throw.
            ArrayList request = new ArrayList(session.UpdateRequest);
            foreach (Update upd in session.UpdateRequest)
            {
                if (upd.Status == UpdateStatus.INSTALL_SUCCESSFUL)
                {
                    request.Remove(upd);
                }
            }
            session.UpdateRequest = request;

            doingdownload = false;
            // OnDownload converts each file's cumulative byte reports into increments of
            // DownloadedBytes.
            downDelegate = new Telrevex.FileDownloader.downloadingDelegate(OnDownload);

            lstDownloadUpdates = GetUpdates();

            lstFileToDownloadBean = GetUpdatesList();
            if (lstFileToDownloadBean != null)
            {
                // CalcTotalSize throws NotEnoughDiskSpace when the total does not fit on the
                // target drive, which stops PreProcess here.
                TotalBytes = CalcTotalSize(lstFileToDownloadBean);
            }
        }

        public override void Start()
        {
            // Nothing happens, not even a status change, when there are no beans.
            if (lstFileToDownloadBean != null && Downloader != null && lstFileToDownloadBean.Count > 0)
            {
                SetStatusForUpdateList();
                ClearDisconnectedList();                
                int i = 0;
                doingdownload = true;
                logger.Info("****The FileDownloaderProcess Start begin-->Bean Count: " + lstFileToDownloadBean.Count);
                if (Tvsu.Environment.EnvironmentManager.BEServiceMode)
                {
                    // Only beans that really are FileToDownloadBean add to the size the polling
                    // thread divides by.
                    for (int j = 0; j < lstFileToDownloadBean.Count; j++)
                    {
                        FileToDownloadBean fBean = lstFileToDownloadBean[j] as FileToDownloadBean;
                        if (fBean != null)
                            this.DownloadTatalSizes += fBean.Size;
                    }
                    this.downloadended = false;
                    ThreadStart progressDelegate = new ThreadStart(DownloadProgress);
                    listprogressthread = new Thread(progressDelegate);
                    listprogressthread.Name = "CMDFileToDownloadThread";
                    listprogressthread.Start();
                }

                // Every grouped update task is marked downloading before the first file is
                // fetched.
                foreach (string key in dictUpdateBeans.Keys)
                {
                    UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(key, UpdateTaskStatus.downloading);
                }

                for (i = 0; i < lstFileToDownloadBean.Count; i++)
                {
                    Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector = false;
                    Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv = false;
                    int idx = i;
                    FileToDownloadBean fileBean = lstFileToDownloadBean[i] as FileToDownloadBean;
                    if (fileBean != null)
                    {
                        if (Tvsu.Environment.EnvironmentManager.BEServiceMode)
                        {
                            this.propertyList.Clear();
                            this.propertyList.Add("result", "Downloading");
                            XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "Download", "Package", "id", fileBean.IdName, this.propertyList, null);
                        }
                        logger.Info("FileDownloaderProcess Start download : " + fileBean.LocalPath + " Size:" + fileBean.Size);
                        if (!needCheckCRC)
                            fileBean.CRC = string.Empty;

                        // A pause requested between files parks this thread here until
                        // Pause(false) or Cancel sets waitEvent.
                        if (paused)
                        {
                            logger.Info("****************************** Pause: ");
                            doingdownload = false;
                            waitEvent.WaitOne();
                            doingdownload = true;
                            logger.Info("******************************Continue: ");
                        }

                        if (cancelled)
                        {
                            returnEvent.Set();
                            return;
                        }

                        try
                        {
                            // Signals a waiting Pause or resume call that this thread has passed
                            // its checkpoint and is about to download.
                            returnEvent.Set();

                            // A repository that failed earlier is not retried; its partial files
                            // are removed and the full size is fed to OnDownload so the byte
                            // progress still advances past this file.
                            if (IsDisconnected(fileBean.RepositoryLocation))
                            {
                                FileDownloadInfo info = new FileDownloadInfo(fileBean);
                                info.DeleteLogAndTempFiles();
                                downDelegate(fileBean.Size);
                            }
                            else
                            {
                                // A local file whose CRC matches counts as ALREADY_DOWNLOADED and
                                // skips the network entirely.
                                if (CacheFile(fileBean))
                                {
                                    fileBean.Status = DownloadStatus.ALREADY_DOWNLOADED;
                                }
                                else
                                {
                                    Downloader.Download(fileBean, downDelegate);
                                }
                                if (Tvsu.Environment.EnvironmentManager.BEServiceMode)
                                {
                                    // The finished package moves into the static total and the
                                    // current package counter restarts at 0, so the polling thread
                                    // does not count these bytes twice.
                                    TotalDownloadSize += fileBean.Size;
                                    HttpsDownload.CurPackageDownloadSize = 0;
                                    if (DownloadStatus.DOWNLOADED == fileBean.Status || DownloadStatus.ALREADY_DOWNLOADED == fileBean.Status)
                                    {
                                        this.propertyList.Clear();
                                        this.propertyList.Add("result", "Download_SUCCESSFUL");
                                    }
                                    else if (DownloadStatus.DOWNLOAD == fileBean.Status)
                                    {
                                        this.propertyList.Clear();
                                        this.propertyList.Add("result", "Download_FAIL");
                                    }
                                    XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "Download", "Package", "id", fileBean.IdName, this.propertyList, null);
                                }
                            }

                            returnEvent.Set();
                        }
                        catch (Exception e)
                        {
                            // Any exception is logged and the loop moves on to the next bean; only
                            // ConnectException blacklists the repository for the rest of this run.
                            if (e is ConnectException)
                            {
                                logger.Info("The Repository can not reach: " + fileBean.RepositoryLocation, e);
                                AddDisconnectedInList(fileBean.RepositoryLocation);
                            }
                            else
                            {
                                logger.Info("Something unexcepted happen in FileDownloaderProcess::Start()", e);
                            }
                        }

                        // Pause stops the downloader mid-file; after resuming, i is set back one
                        // step so the loop's increment retries the same bean. Example: paused on
                        // index 3, i becomes 2, then 3 again.
                        if (paused)
                        {
                            logger.Info("***************************** Pause: ");
                            doingdownload = false;
                            waitEvent.WaitOne();
                            doingdownload = true;
                            logger.Info("***************************** Continue: ");
                            i = idx - 1;
                            returnEvent.Set();
                        }
                    }
                    else
                    {
                        logger.Info("*************************bean is null: " + i.ToString());
                    }

                    // Checked after each bean so a Cancel that released the paused thread ends
                    // Start without reaching the final status update.
                    if (cancelled)
                    {
                        returnEvent.Set();
                        return;
                    }
                }

                // Signals the polling thread to stop on its next pass even if the byte ratio never
                // reached 100.
                this.downloadended = true;
                doingdownload = false;
                SetUpdateListStatusAfterDownload();
                returnEvent.Set();
                logger.Info("The FileDownloaderProcess Start End:  " + (i - 1));
            }
        }

        /// <summary>
        /// Beans with a null or empty IdName are left out of the grouping and so never affect a
        /// task status.
        /// </summary>
        private void SetStatusForUpdateList()
        {
            foreach (FileToDownloadBean fileBean in lstFileToDownloadBean)
            {
                if (fileBean.IdName != null && fileBean.IdName != string.Empty)
                {
                    if (!dictUpdateBeans.ContainsKey(fileBean.IdName))
                    {
                        ArrayList beans = new ArrayList();
                        beans.Add(fileBean);
                        dictUpdateBeans.Add(fileBean.IdName, beans);
                    }
                    else
                    {
                        dictUpdateBeans[fileBean.IdName].Add(fileBean);
                    }
                }
            }
        }

        private void SetUpdateListStatusAfterDownload()
        {
            foreach(string key in dictUpdateBeans.Keys)
            {
                ArrayList beans = dictUpdateBeans[key];
                bool download_failed = false;
                foreach (Object obj in beans)
                {
                    // DOWNLOAD means the bean was never moved to a downloaded state; one such bean
                    // marks the whole task downloadfailed.
                    if (((FileToDownloadBean)obj).Status == DownloadStatus.DOWNLOAD)
                    {
                        download_failed = true;
                        break;
                    }
                }

                if (download_failed)
                {
                    UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(key, UpdateTaskStatus.downloadfailed);
                }
                else
                {
                    UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(key, UpdateTaskStatus.downloaded);
                }
            }
        }

        /// <summary>
        /// Runs on its own thread, writing a percentage every 20 ms. Example: 300 bytes of the
        /// current package plus 1200 finished out of 6000 gives 25.0, written as 25; 25.01 would be
        /// written as 26.
        /// </summary>
        private void DownloadProgress()
        {
            try
            {
                int curProgress = 0;
                this.processfinished = false;
                while(!this.processfinished && !this.cancelled)
                {
                    Thread.Sleep(20);
                    // Read before the percentage is written, so the last pass still writes one
                    // final value before the loop stops.
                    bool ended = this.downloadended;
                    double readystap = ((double)(HttpsDownload.CurPackageDownloadSize + TotalDownloadSize) / this.DownloadTatalSizes) * 100.0;
                    curProgress = (int)Math.Ceiling(readystap);
                    this.progressList.Clear();
                    this.progressList.Add("Progress", curProgress.ToString());
                    XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "DownloadAndInstall", "Download", "Progress", null, this.progressList, null);

                    if(readystap >= 100 || ended)
                    {
                        this.processfinished = true;
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Info("DownloadProgress catch an error:" + ex.Message, ex);
            }
        }

        public override void PostProcess()
        {
            session.UpdateResponse = session.UpdateRequest;
        }

        /// <summary>
        /// Returns false when the request does not match the current state, such as pausing while
        /// no download is running. Both branches block until Start signals returnEvent.
        /// </summary>
        public override bool Pause(bool bPause)
        {
            bool isSuccessful = false;

            if (bPause)
            {
                if (doingdownload)
                {
                    paused = true;
                    // Stopping the downloader makes the running Download call return so Start can
                    // reach its pause check after the file.
                    Downloader.Stop();
                    returnEvent.WaitOne();
                    isSuccessful = true;
                }
            }
            else
            {
                if (!doingdownload)
                {
                    paused = false;
                    // Releases the Start thread parked on waitEvent; the following wait returns
                    // once that thread signals it has resumed.
                    waitEvent.Set();
                    returnEvent.WaitOne();
                    isSuccessful = true;
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// A paused Start thread is blocked on waitEvent, so the paused branch saves statuses and
        /// then sets the event to let that thread see cancelled and return. Otherwise stopping the
        /// downloader is enough for Start to reach its next cancelled check.
        /// </summary>
        public override void Cancel()
        {
            if (paused)
            {
                SaveDownloadingStatus();
                cancelled = true;
                paused = false;
                Downloader.Stop();
                waitEvent.Set();
            }
            else
            {
                cancelled = true;
                Downloader.Stop();
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Created on first use and then reused for every file.
        /// </summary>
        protected IGeneralDownloader Downloader
        {
            get
            {
                if(idownloader == null)
                {
                    idownloader = new Tvsu.FileDownloader.GeneralDownloader();
                }
                return idownloader;
            }
        }

        private bool CacheFile(FileToDownloadBean fileBean)
        {
            // check if this file should be used from the Local File System
            FileInfo fileInf = new FileInfo(fileBean.LocalPath);

            // With a CRC, an existing file is kept only if it matches; a mismatched file is
            // deleted and downloaded again.
            if (!string.IsNullOrEmpty(fileBean.CRC))
            {
                // This file have a CRC, we don't need to check against a killbit since the filename will no be the same
                if (fileInf.Exists)
                {
                    //verify this CRC against what we have on the machine before the download
                    logger.Info(fileBean.LocalPath + " is already in the local file system, we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC);
                    if (CrcGenerator.ValidateCrc(fileBean.LocalPath, fileBean.CRC, true))
                    {
                        logger.Info(fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
                        return true;
                    }
                    else
                    {
                        logger.Info(fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC, this file will be downloaded and the current file in the client system will be deleted.");
                        //remove the file that doesn't match the CRC we are looking for
                        File.Delete(fileBean.LocalPath);
                    }
                }
            }
            else
            {
                // Without a CRC any existing file is deleted, so beans whose CRC was cleared in
                // Start are always fetched fresh.
                if (File.Exists(fileBean.LocalPath))
                {
                    logger.Info(fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
                    File.Delete(fileBean.LocalPath);
                }
            }

            return false;
        }

        private long CalcTotalSize(IList beans)
        {
            // Adds into the TotalBytes field itself, skipping beans with zero or negative size.
            for (int i = 0; i < beans.Count; i++)
            {
                if (((FileToDownloadBean)beans[i]).Size > 0)
                {
                    TotalBytes += ((FileToDownloadBean)beans[i]).Size;
                }
            }

            // Validate if disk is full
            if (TotalBytes > 0 && beans.Count > 0)
            {
                // The drive is taken from the first bean's path only, up to and including the
                // volume separator. Example: "C:\\pkg\\a.exe" gives "C:".
                string installPath = ((FileToDownloadBean)beans[0]).LocalPath;
                string tDrive = installPath.Substring(0,
                    installPath.IndexOf(Path.VolumeSeparatorChar.ToString()) + 1);

                // An exact fit also counts as not enough space.
                if (TotalBytes >= DiskUtilities.AvailableDiskSpace(tDrive))
                {
                    throw new NotEnoughDiskSpace("Insufficient disk space");
                }
            }
            return TotalBytes;
        }

        public IList GetUpdates()
        {
            // Deferred updates are included only when a request list exists.
            ArrayList updates = new ArrayList(20);
            if (session.UpdateRequest != null)
            {
                updates.AddRange(session.UpdateRequest);
                if (session.DeferredUpdates != null)
                {
                    updates.AddRange(session.DeferredUpdates);
                }
            }

            updates.TrimToSize();
            foreach (Update upd in updates)
            {
                // Updates saved as paused or cancelled by SaveDownloadingStatus go back to
                // PICK_LIST so they are handled as ordinary picks again.
                if (upd.Status == UpdateStatus.INSTALL_PAUSE_CANCEL || upd.Status == UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED)
                {
                    upd.Status = UpdateStatus.PICK_LIST;
                }
            }

            return updates;
        }

        private void ReSetEvent()
        {
            cancelled = false;
            paused = false;
            waitEvent.Reset();
        }

        private void ClearDisconnectedList()
        {
            repositoryList.Clear();
        }

        private void AddDisconnectedInList(string repository)
        {
            if (!IsDisconnected(repository))
            {
                repositoryList.Add(repository);
            }
        }

        private bool IsDisconnected(string repository)
        {
            bool isDisconnect = false;
            // Comparison ignores case, so repository locations that differ only in letter case
            // count as the same repository.
            string repo = repository.ToLower();

            foreach (string url in repositoryList)
            {
                if (repo.Equals(url.ToLower()))
                {
                    isDisconnect = true;
                    break;
                }
            }
            return isDisconnect;
        }

        /// <summary>
        /// Receives cumulative bytes for the current file. Example: reports of 100 then 300 add 100
        /// and then 200. A report smaller than the last only resets the baseline to 0, so the
        /// following report counts from zero.
        /// </summary>
        private void OnDownload(long DownloadedSize)
        {
            // The value -999 withdraws the bytes credited since the baseline and clears the
            // baseline before passing the new total to the GUI delegate.
            if (-999 == DownloadedSize)
            {
                DownloadedBytes -= LastDownloadedBytes;
                DownloadedSize = 0;
                LastDownloadedBytes = 0;
                if (downDelegate4GUI != null)
                    downDelegate4GUI(DownloadedBytes);
                return;
            }

            // Other negative values and any report after cancellation are ignored.
            if ((DownloadedSize < 0) || cancelled)
            {
                return;
            }

            if (DownloadedSize >= LastDownloadedBytes)
            {
                DownloadedBytes += (DownloadedSize - LastDownloadedBytes);
                LastDownloadedBytes = DownloadedSize;

                if (downDelegate4GUI != null)
                    downDelegate4GUI(DownloadedBytes);
            }
            else
            {
                LastDownloadedBytes = 0;
            }
        }

        /// <summary>
        /// Runs only when a GUI delegate was supplied. Requests not declined, deferred or already
        /// paused become INSTALL_PAUSE_CANCEL; deferred updates become
        /// INSTALL_PAUSE_CANCEL_DEFERRED, which GetUpdates later turns back into PICK_LIST.
        /// </summary>
        public void SaveDownloadingStatus()
        {
            if (downDelegate4GUI != null)
            {
                DataBase db = DataBase.Instance;

                if (session.UpdateRequest != null)
                {
                    foreach (Update upd in session.UpdateRequest)
                    {
                        if (upd.Status != UpdateStatus.DECLINED && upd.Status != UpdateStatus.DEFERRED && upd.Status != UpdateStatus.INSTALL_PAUSE_CANCEL)
                        {
                            db.ChangeStatus(upd, UpdateStatus.INSTALL_PAUSE_CANCEL);
                        }

                        SaveDefferedCoreqUpdatePauseStatus(upd);
                    }
                }

                if (session.DeferredUpdates != null)
                {
                    foreach (Update upd in session.DeferredUpdates)
                    {
                        db.ChangeStatus(upd, UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a deferred update outside the session's deferred list, or a declined update, as
        /// INSTALL_PAUSE_CANCEL, then repeats the same checks for each of its corequisite updates.
        /// </summary>
        private void SaveDefferedCoreqUpdatePauseStatus(Update upd)
        {
            if (upd != null)
            {
                DataBase db = DataBase.Instance;

                if (upd.Status == UpdateStatus.DEFERRED && session.DeferredUpdates != null && !session.DeferredUpdates.Contains(upd))
                {
                    db.ChangeStatus(upd, UpdateStatus.INSTALL_PAUSE_CANCEL);
                }

                if (upd.Status == UpdateStatus.DECLINED)
                {
                    db.ChangeStatus(upd, UpdateStatus.INSTALL_PAUSE_CANCEL);
                }

                if (upd.Detector != null && upd.Detector.CoreqUpdates != null && upd.Detector.CoreqUpdates.Length > 0)
                {
                    foreach (Update coUpd in upd.Detector.CoreqUpdates)
                    {
                        SaveDefferedCoreqUpdatePauseStatus(coUpd);
                    }
                }
            }
        }
        #endregion
    }
}
