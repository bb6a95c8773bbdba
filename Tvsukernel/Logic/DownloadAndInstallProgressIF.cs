/*
 * Data types for reporting download and install progress. A combined struct holds the current
 * action and one progress record for each phase. It is passed by value to
 * plugindownloadandinstallprogressDelegate, and ProgressScreen is the set of calls a screen
 * exposes to show that progress.
 */
using System;
using System.Windows;
using Tvsukernel.Logic;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Tvsukernel.Logic
{
    public enum CURRENT_ACTION_TYPE
    {
        Download = 0,
        Install
    }

    public enum DOWNLOAD_STATUS_TYPE
    {
        Downloading = 0,
        DownloadComplete
    }

    public enum INSTALL_STATUS_TYPE
    {
        Installing = 0,
        InstallComplete
    }

    public struct DOWNLOAD_PROGRESS_INFO
    {
        public DOWNLOAD_STATUS_TYPE DownloadStatus;
        /// <summary>
        /// DownloadSize and TotalSize are long, so sizes past the int range still fit.
        /// </summary>
        public long DownloadSize;
        public long TotalSize;
        public int Percentage;
    }

    public struct INSTALL_PROGRESS_INFO
    {
        public INSTALL_STATUS_TYPE InstallStatus;
        public string PackageID;
        public int DownloadNumber;
        public int TotalNumber;
        public int Percentage;
    }

    /// <summary>
    /// Both nested records are always present. CurrentActionType tells which of them the current
    /// phase fills.
    /// </summary>
    public struct DOWNLOAD_AND_INSTALL_PROGRESS_INFO
    {
        public CURRENT_ACTION_TYPE CurrentActionType;
        public DOWNLOAD_PROGRESS_INFO DownloadProgress;
        public INSTALL_PROGRESS_INFO InstallProgress;
    }

    public delegate void plugindownloadandinstallprogressDelegate(DOWNLOAD_AND_INSTALL_PROGRESS_INFO msg_info);

    /// <summary>
    /// Properties are write-only, so callers push values into the screen but cannot read them back.
    /// InvokeMethod takes an Action to run through the screen.
    /// </summary>
    public interface ProgressScreen
    {
        Logic.ProgressThread ProgressThread { set; }
        string InstallingUpdate { set; }
        int OverallProgress { set; }
        System.Windows.Controls.Image ProgressImage { set; }
        int Percentaje { set; }
        void SetBoldStep(int which, bool bold);
        void SetStepImage(int which, Tvsukernel.CustomControls.Step.StepImage image);
        void SetInstallNumber(int current, int total, int progress);

        void SetPercentaje(int val, string downloaded, string total, string remaining);
        void InvokeMethod(Action invoker);
        void Start();
        void Cancel();

    }
}
