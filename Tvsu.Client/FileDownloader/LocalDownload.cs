/*
 * Copies one update file from a repository into a local temp file, either by streaming it block by
 * block or by handing the copy to a UNC connector and moving the result into place. StartDownload
 * picks the route from the UNCAuthenticator flags. The stream route first runs Init, which checks
 * a CRC-validated local copy, connects through the injected authenticator when the repository
 * folder is not reachable, confirms the source exists and reads the configured block size. Cancel
 * only raises a flag that both routes poll between steps. Both routes call fileInfo.End and return
 * to IDLE when they finish, and on error they mark the file Failed, unless it is already
 * NotFoundAlready, and rethrow.
 */
using System;
using Tvsu.Util.Log;
using System.IO;
using Tvsu.Environment;
using Tvsu.Util;
using Telrevex.Util;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using UNCRemoting;
namespace Tvsu.FileDownloader
{
    public class LocalDownload : IFileDownloadBase 
    {
        /// <summary>
        /// Cancel request flag. Each download resets it to false under the lock, Cancel sets it,
        /// and IsCancel reads it between copy steps.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// Guards Cancel: a request is recorded only while a download is in progress.
        /// </summary>
        private DOWNLOADING_STATES downloadingstates;
        /// <summary>
        /// Shared environment settings; Init reads LocalRepositoryBlockSize from it.
        /// </summary>
        protected static EnvironmentManager em = EnvironmentManager.Instance;

        public Tvsu.Util.Log.TvsuLogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        private TvsuLogger logger = TvsuLogger.Instance;

        public int BlockSize { get { return blockSize; } set { blockSize = value; } }

        /// <summary>
        /// Default bytes per read. Init replaces it with a positive configured value; a zero or
        /// negative setting keeps the current size.
        /// </summary>
        private int blockSize = 8192;

        // Unc handler

        private static IUncAuthenticator unc = null;

        /// <summary>
        /// Constructor 
        /// </summary>
        public LocalDownload(IUncAuthenticator uncHandler)
        {
            downloadingstates = DOWNLOADING_STATES.IDLE;
            // The handler is stored in a static field, so the handler from the most recently
            // constructed instance is the one every instance uses.
            unc = uncHandler;
        }

        /// <summary>
        /// Cancel the download
        /// </summary>
        public void Cancel()
        {
            // Uses the same lock as the download methods' state changes. A call made while IDLE is
            // dropped, and each download resets the flag before it starts anyway.
            lock(this)
                if (downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
                {
                    cancel = true;
                }
        }

        /// <summary>
        /// Copies the file: through the UNC server when it made the connection, else directly.
        /// </summary>
        public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            // Uses the connector route only when the connector made the connection and no mapped
            // drive did; every other combination copies directly.
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
                UNCDownload(fileInfo, downDelegate);
            else
                GeneralDownload(fileInfo, downDelegate);
        }

        /// <summary>
        /// Initiate the download infomation.
        /// </summary>
        /// <param name="fileInfo"> the file information. </param>
        /// <param name="downDelegate"> </param>
        private void Init(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            try
            {
                // If a CRC-valid local copy exists, skip connecting and checking. GeneralDownload
                // repeats this check and reports completion.
                if (IsAlreadyDownload(fileInfo))
                {
                    return ;
                }

                //if PackagePath or RepositoryLocation is null or empty， connect uri
                string directory = System.IO.Path.GetDirectoryName(fileInfo.Bean.ServerPath);
                // Takes the parent of the file's folder, e.g. \\srv\repo\pkg\a.exe gives
                // \\srv\repo\pkg and then \\srv\repo. A non-empty RepositoryLocation replaces it.
                directory = Path.GetDirectoryName(directory);

                if (fileInfo.Bean.RepositoryLocation != String.Empty)
                {
                    directory = fileInfo.Bean.RepositoryLocation;
                }

                // Connects only when the folder cannot be seen; any existing connection is dropped
                // first so the new one takes its place.
                if (!System.IO.Directory.Exists(directory))
                {
                    // Change user account befor do the download
                    try
                    {
                        if (unc != null)
                        {
                            unc.Disconnect();

                            logger.Info("Starting to connect to: " + directory);
                            unc.Connect(directory);
                        }
                    }
                    catch (Exception)
                    {
                        // Marks the file NotFoundAlready and reports the bytes so far before
                        // throwing. GeneralDownload's catch sees that status and does not
                        // overwrite it with Failed.
                        logger.Info("Failed to connect to Repository: " + directory);
                        fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                        if (downDelegate != null && !cancel)
                        {
                            downDelegate(fileInfo.DownloadSize);
                        }
                        throw new ConnectException("Failed to connect to Local Repository.");
                    }

                }

                // The same not-found handling applies when the repository is reachable but the
                // file itself is missing.
                if (!System.IO.File.Exists(fileInfo.Bean.ServerPath))
                {
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    if (downDelegate != null && !cancel)
                    {
                        downDelegate(fileInfo.DownloadSize);
                    }
                    logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
                    throw new Exception("the file does not exist int the server path");
                }
                // Begin runs before the cancel check. GeneralDownload's finally calls End on every
                // path.
                fileInfo.Begin();
                if (IsCancel(fileInfo))
                {
                    return;
                }
                if (em.LocalRepositoryBlockSize != null && em.LocalRepositoryBlockSize != String.Empty)
                {
                    // A non-numeric setting throws here and is rethrown by the catch below, so the
                    // download fails instead of falling back to the default.
                    int size = int.Parse(em.LocalRepositoryBlockSize);
                    if (size > 0)
                    {
                        this.BlockSize = size;
                    }
                }

                return;
            }
            catch (Exception e)
            {
                logger.Info("some error were found in LocalDownload.Init function", e);
                throw e;
            }


        }

        /// <summary>
        /// check if the thread is cancel or not.
        /// </summary>
        /// <param name="info"> same as the same param name in CheckFileExist  </param>
        /// <returns> true if the thread is cancel </returns>
        private bool IsCancel(FileDownloadInfo fileInfo)
        {
            // Besides answering, this marks the file Cancel, so every early return in the copy
            // loops leaves that status behind.
            if (this.cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caching the files,check whether the file is already downloaded.
        /// </summary> 
        /// <param name="info"></param>
        private void CacheFiles(FileDownloadInfo info)
        {
            {
                // Without a CRC a local file is never trusted as cached, and the method leaves it
                // untouched.
                if (info.Bean.CRC == null || info.Bean.CRC == "")
                {
                    return ;
                }

                if (System.IO.File.Exists(info.Bean.LocalPath))
                {
                    // On a CRC match, both the bean and the download info are marked
                    // AlreadyDownloaded, and IsAlreadyDownload relies on that.
                    if (CrcGenerator.ValidateCrc(info.Bean.LocalPath, info.Bean.CRC, true))
                    {
                        info.Bean.Status = Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded;
                        info.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                        return;
                    }
                    else
                    {
                        // A local file that fails the CRC check is deleted so it is fetched again.
                        System.IO.File.Delete(info.Bean.LocalPath);
                    }
                }
                else
                {
                    return;
                }

            }
        }

        /// <summary>
        /// check if the file downloaded or not ,if it is not exyst on the local disk ,check if the file can be fined on the server. 
        /// </summary>
        /// <param name="info"> a FileDownloadInfo object </param>
        /// <returns> true if the file exist </returns>
        private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            // The answer comes from the status CacheFiles leaves behind. A status already set to
            // AlreadyDownloaded stays true even if CacheFiles changes nothing.
            this.CacheFiles(fileInfo);
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// general download directly provide the file from the server repository or the central repository.
        /// </summary>
        /// <param name="fileInfo">the downloading file info</param>
        /// <param name="downDelegate">invoke progress</param>
        private void GeneralDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            FileStream downLoadToFileStream = null;
            FileStream fileStream = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;

            lock (this)
            {
                // Resetting the flag and entering DOWNLOADING together means Cancel calls from
                // this point on are recorded.
                cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {
                //the fileInfo.isAlreadyDownload are set in this method.
                this.Init(fileInfo, downDelegate);
                // Init returns early on a cached file without saying so; this check catches that
                // case and reports the full size.
                if (IsAlreadyDownload(fileInfo))
                {
                    if (downDelegate != null && !cancel)
                    {
                        downDelegate(fileInfo.DownloadSize);
                    }
                    return;
                }

                //the cancel flag may changed during the Init progress.check it again.
                if (IsCancel(fileInfo))
                {
                    return;
                }

                // When resuming, report the bytes already copied before reading more.
                if (fileInfo.DownloadSize > 0)
                {
                    if (downDelegate != null && !cancel)
                    {
                        downDelegate(fileInfo.DownloadSize);
                    }
                }

                fileStream = new FileStream(fileInfo.Bean.ServerPath, FileMode.Open, FileAccess.Read);
                // Source and temp file are both positioned at DownloadSize. With 16384 bytes done
                // and 8192-byte blocks, copying starts at the third block and writes at offset
                // 16384. OpenOrCreate keeps the earlier bytes.
                fileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                reader = new BinaryReader(fileStream); //BinaryReader reads little endian by default

                if (IsCancel(fileInfo))
                {
                    return;
                }

                downLoadToFileStream = new FileStream(fileInfo.TempFilePath, System.IO.FileMode.OpenOrCreate, FileAccess.Write);
                downLoadToFileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                writer = new BinaryWriter(downLoadToFileStream);

                if (IsCancel(fileInfo))
                {
                    return;
                }

                byte[] downLoadData = reader.ReadBytes(this.BlockSize);
                if (IsCancel(fileInfo))
                {
                    return;
                }

                // ReadBytes returns a short final block and then an empty array at end of file.
                // For a 20000-byte file with 8192-byte blocks, the reads are 8192, 8192, 3616 and
                // then 0, which ends the loop.
                while (downLoadData.Length != 0)
                {
                    if (IsCancel(fileInfo))
                    {
                        return ;
                    }

                    writer.Write(downLoadData);
                    // DownloadSize is the absolute byte count, so the delegate gets a running
                    // total and a later resume knows where to seek.
                    fileInfo.DownloadSize += downLoadData.Length;

                    if (downDelegate != null && !cancel)
                    {
                        downDelegate(fileInfo.DownloadSize);
                    }

                    if (IsCancel(fileInfo))
                    {
                        return;
                    }

                    downLoadData = reader.ReadBytes(this.BlockSize);

                    if (IsCancel(fileInfo))
                    {
                        return;
                    }

                }

                // The status is set to finished only when the loop drains. A cancel return leaves
                // Cancel and a partial temp file that a later call resumes.
                fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                return;
            }
            catch (Exception e)
            {

                // NotFoundAlready set by Init is kept; every other error becomes Failed and is
                // rethrown to the caller.
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    logger.Info("the file did not download, some error were found", e);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw e;
            }
            finally
            {
                // release IO resource
                if (writer != null)
                {
                    writer.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (downLoadToFileStream != null)
                {
                    downLoadToFileStream.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }

                // Runs after every outcome, including early returns, so End and IDLE always follow
                // a started download.
                if (fileInfo != null)
                {
                    fileInfo.End();
                }

                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }

            }
        }

        //UNC download means to use SUClient.exe to copy files on its own. Using UNC is a way to copy files, not copy represented by SeriveInstaller or ShellInstaller here.
        private void UNCDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            FileStream downLoadToFileStream = null;
            FileStream fileStream = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;

            lock (this)
            {
                cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {
                //the cancel flag may changed during the Init progress.check it again.
                if (IsCancel(fileInfo))
                {
                    return;
                }

                if (IsCancel(fileInfo))
                {
                    return;
                }
                Telrevex.FileDownloader.FileToDownloadBean bean = new Telrevex.FileDownloader.FileToDownloadBean();
                bean = fileInfo.Bean;

                // The connector writes under the local folder, so the folder is created first if
                // it is missing.
                string directory = System.IO.Path.GetDirectoryName(bean.LocalPath);
                logger.Info("file download directory is:" + directory);

                if (!System.IO.Directory.Exists(directory))
                {
                    logger.Info(directory + "not exist, create");
                    System.IO.Directory.CreateDirectory(directory);
                }

                Connector connector = UNCAuthenticator.UNCConnector;
                UNCAction action = UNCRemoting.UNCAction.DOWNLOAD;
                // One retry: reconnect to RepositoryLocation and repeat the request. A second
                // failure goes to the outer catch and marks the file Failed.
                try
                {
                    connector.DoEvent(action, bean);
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, String.Format("When try to download by unc from {0} got exception:{1}", bean.RepositoryLocation, e.Message));
                    unc.Connect(bean.RepositoryLocation);
                    connector.DoEvent(action, bean);
                }
                // The connector's Current holds the transfer result; its DownloadSize is what the
                // delegate receives.
                UNCRemoting.DownloadStatus status = (UNCRemoting.DownloadStatus)connector.Current;

                // Removes the stream route's resume files, then overwrites LocalPath with the
                // connector's TempLocalPath copy and deletes that temp file as the user.
                File.Delete(fileInfo.InfoFilePath);
                File.Delete(fileInfo.TempFilePath);
                File.Copy(fileInfo.Bean.TempLocalPath, fileInfo.Bean.LocalPath, true);
                if (File.Exists(fileInfo.Bean.TempLocalPath))
                {
                    DiskUtilities.DelteFileAsUser(fileInfo.Bean.TempLocalPath);
                }
                if (File.Exists(fileInfo.Bean.LocalPath))
                {
                    fileInfo.Bean.Status = Telrevex.FileDownloader.DownloadStatus.DownloadSuccess;
                }

                // By this point the file is already in place; a cancel now only skips the progress
                // report and leaves status Cancel.
                if (IsCancel(fileInfo))
                {
                    return;
                }


                if (downDelegate != null && !cancel)
                {
                    downDelegate(status.DownloadSize);
                }
                if (IsCancel(fileInfo))
                {
                    return;
                }

                fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                return;
            }
            catch (Exception e)
            {

                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    logger.Info("the file did not download, some error were found", e);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw e;
            }
            finally
            {
                // release IO resource
                if (writer != null)
                {
                    writer.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (downLoadToFileStream != null)
                {
                    downLoadToFileStream.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }

                if (fileInfo != null)
                {
                    fileInfo.End();
                }

                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }

            }
        }
    }
}
