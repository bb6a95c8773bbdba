using System;

namespace UNCRemoting
{
    public enum UNCAction
    {
        Connect,
        DownloadBean,
        DownloadFile,
        IsFileExist,
        IsFolderExist,
        DeleteFile,
        DeleteFolder,
        GetFilesInFolder,
        GetSubFolder,
        QueryFile,

        LaunchIE,
        LaunchHelp,
        LaunchOSCLicense,

        None,
        DOWNLOAD = DownloadBean,
        OpenFile = LaunchHelp,
        OpenSilentFile = LaunchHelp,
        WEB_LAUNCH_URL = LaunchIE,
        LENMETRICS_OPEN_URL = LaunchIE,
        BrowserRedirect = LaunchIE,
        ChangeUrl = LaunchIE,
        ExecuteExplorer = LaunchIE
    }

    [Serializable]
    public class UNCEventArgs : EventArgs
    {
        private UNCAction currentAction = UNCAction.None;
        private object eventObject;

        public UNCAction CurrentAction
        {
            get { return currentAction; }
        }

        public object CurrentEventObject
        {
            get { return eventObject; }
        }
        public UNCEventArgs(UNCAction action,object obj)
        {
            this.eventObject = obj;
            this.currentAction = action;
        }
    }


}
