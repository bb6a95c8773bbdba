using System;
using System.IO;
using Telrevex.FileDownloader;

namespace Tvsu.FileDownloader
{
    /// <summary>
    /// State of one file download: the partial file (LocalPath + ".$tmp") and its info file (".$tmp.cfg"),
    /// which keeps the downloaded size so that a paused or cancelled download resumes where it stopped.
    /// </summary>
    public class FileDownloadInfo
    {
        private const string TEMP_EXTENSION = ".$tmp";
        private const string INFO_EXTENSION = ".$tmp.cfg";

        private FileToDownloadBean bean;
        private FileDownloadStatus dlStatus = FileDownloadStatus.NeedRetryAgain;
        private long downloadSize = 0;
        private long totalSize = 0;

        public FileDownloadInfo(FileToDownloadBean bean)
        {
            this.bean = bean;
            this.totalSize = bean.Size;
            this.downloadSize = ReadDownloadedSize();
        }

        public FileToDownloadBean Bean
        {
            get { return bean; }
        }

        public FileDownloadStatus DlStatus
        {
            get { return dlStatus; }
            set { dlStatus = value; }
        }

        public long DownloadSize
        {
            get { return downloadSize; }
            set { downloadSize = value; }
        }

        public long TotalSize
        {
            get { return totalSize; }
        }

        public string TempFilePath
        {
            get { return bean.LocalPath + TEMP_EXTENSION; }
        }

        public string InfoFilePath
        {
            get { return bean.LocalPath + INFO_EXTENSION; }
        }

        /// <summary>
        /// Marks the start of a transfer: creates the destination folder and records the source in the info file.
        /// </summary>
        public void Begin()
        {
            string directory = Path.GetDirectoryName(bean.LocalPath);
            if (directory != null && directory.Length > 0 && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (!File.Exists(TempFilePath))
            {
                downloadSize = 0;
            }
            else if (new FileInfo(TempFilePath).Length > downloadSize)
            {
                using (FileStream part = new FileStream(TempFilePath, FileMode.Open, FileAccess.Write))
                {
                    part.SetLength(downloadSize);
                }
            }
            dlStatus = FileDownloadStatus.BeginDownloaded;
            WriteInfo();
        }

        /// <summary>
        /// Ends a transfer: a finished file replaces LocalPath, a cancelled one keeps its part for resuming,
        /// a failed one is removed.
        /// </summary>
        public void End()
        {
            switch (dlStatus)
            {
                case FileDownloadStatus.DownLoadFinished:
                    if (File.Exists(TempFilePath))
                    {
                        if (File.Exists(bean.LocalPath))
                        {
                            File.Delete(bean.LocalPath);
                        }
                        File.Move(TempFilePath, bean.LocalPath);
                    }
                    DeleteInfo();
                    if (File.Exists(bean.LocalPath))
                    {
                        bean.Status = DownloadStatus.Downloaded;
                    }
                    break;
                case FileDownloadStatus.AlreadyDownloaded:
                    DeleteLogAndTempFiles();
                    bean.Status = DownloadStatus.AlreadyDownloaded;
                    break;
                case FileDownloadStatus.Cancel:
                case FileDownloadStatus.BeginDownloaded:
                    if (File.Exists(TempFilePath))
                    {
                        WriteInfo();
                    }
                    else
                    {
                        DeleteInfo();
                    }
                    break;
                case FileDownloadStatus.NeedRetryAgain:
                    break;
                default:
                    DeleteLogAndTempFiles();
                    bean.Status = DownloadStatus.Failed;
                    break;
            }
        }

        public void DeleteLogAndTempFiles()
        {
            if (File.Exists(TempFilePath))
            {
                File.Delete(TempFilePath);
            }
            DeleteInfo();
            downloadSize = 0;
        }

        private void DeleteInfo()
        {
            if (File.Exists(InfoFilePath))
            {
                File.Delete(InfoFilePath);
            }
        }

        private void WriteInfo()
        {
            File.WriteAllLines(InfoFilePath, new string[] { bean.ServerPath, downloadSize.ToString() });
        }

        // The size already in the partial file, when the info file names the same source.
        private long ReadDownloadedSize()
        {
            try
            {
                if (File.Exists(TempFilePath) && File.Exists(InfoFilePath))
                {
                    string[] lines = File.ReadAllLines(InfoFilePath);
                    long size;
                    if (lines.Length >= 2 && lines[0] == bean.ServerPath && long.TryParse(lines[1], out size)
                        && size <= new FileInfo(TempFilePath).Length)
                    {
                        return size;
                    }
                }
            }
            catch (IOException)
            {
            }
            return 0;
        }
    }
}
