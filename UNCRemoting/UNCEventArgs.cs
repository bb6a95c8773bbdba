/*
 * Defines the actions a Connector can raise, and the immutable event arguments that pair an action
 * with its payload object.
 */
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

        /// <summary>
        /// None is 13, not 0, so default(UNCAction) is Connect, while UNCEventArgs sets None
        /// explicitly as its initial value.
        /// </summary>
        None,
        OpenFile,
        OpenSilentFile,
        BrowserRedirect,
        ChangeUrl,
        ExecuteExplorer,
        /// <summary>
        /// These aliases reuse existing values: DOWNLOAD equals DownloadBean (1), and both URL
        /// aliases equal LaunchIE (10), so a switch treats them as the same case.
        /// </summary>
        DOWNLOAD = DownloadBean,
        WEB_LAUNCH_URL = LaunchIE,
        LENMETRICS_OPEN_URL = LaunchIE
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
        /// <summary>
        /// Both values are fixed here, and the properties have no setters.
        /// </summary>
        public UNCEventArgs(UNCAction action,object obj)
        {
            this.eventObject = obj;
            this.currentAction = action;
        }
    }


}
