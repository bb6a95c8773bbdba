/*
 * Search progress reporting: a struct with the search status, the current step and a percentage,
 * passed by value to pluginsearchprogressDelegate.
 */
using System.Windows;
using Tvsukernel.Logic;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Tvsukernel.Logic
{
    public enum SEARCH_STATUS_TYPE
    {
        Searching = 0,
        SearchComplete
    }
    public enum CURRENT_STEP_TYPE
    {
        SearchAgentPackage = 0,
        DownloadPackageInfo,
        ProcessPackageInfo
    }

    public struct SEARCH_PROGRESS_INFO      
    {
        public SEARCH_STATUS_TYPE SearchStatus;
        public CURRENT_STEP_TYPE CurrentStep;
        public int Percentage;
    }

    public delegate void pluginsearchprogressDelegate(SEARCH_PROGRESS_INFO msg_info);
}
