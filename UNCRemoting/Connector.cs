/*
 * Connector is a remotable object that turns each DoEvent call into an UNCEvent raise, wrapping
 * the action and its payload in a new UNCEventArgs so subscribers can switch on CurrentAction. It
 * also holds one Current object that any client of the same instance can set and read. Because it
 * derives from MarshalByRefObject, remote callers work on this instance through a proxy, and the
 * null lease below keeps it alive for as long as its app domain runs.
 */
using System;
using System.Security.Permissions;

namespace UNCRemoting
{
    [Serializable]
    public class Connector : MarshalByRefObject
    {
        public delegate void UNCEventHandler(object sender, UNCEventArgs e);
        public event UNCEventHandler UNCEvent;
        /// <summary>
        /// Shared slot with no logic attached: the last value set is what every reader of Current
        /// sees.
        /// </summary>
        private object current = null;
        public object Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
            }
        }
        /// <summary>
        /// The LinkDemand requires the immediate caller to hold the RemotingConfiguration
        /// permission before it can call this override.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, RemotingConfiguration = true)]
        public override Object InitializeLifetimeService()
        {
            // A null lifetime service gives the remoted object an infinite lease, so it is not
            // disconnected after the default lease timeout.
            return null;
        }

        /// <summary>
        /// Example: DoEvent(UNCAction.DeleteFile, path) raises UNCEvent with CurrentAction
        /// DeleteFile and CurrentEventObject path, and the payload is passed through unchanged.
        /// </summary>
        public void DoEvent(UNCAction action ,object eventObj)
        {
            switch (action)
            {
                case UNCAction.Connect:
                    UNCEvent(this, new UNCEventArgs(UNCAction.Connect,eventObj));
                    break;
                case UNCAction.DownloadBean:
                    UNCEvent(this, new UNCEventArgs(UNCAction.DownloadBean, eventObj));
                    break;
                case UNCAction.DownloadFile:
                    UNCEvent(this, new UNCEventArgs(UNCAction.DownloadFile, eventObj));
                    break;
                case UNCAction.IsFileExist:
                    UNCEvent(this, new UNCEventArgs(UNCAction.IsFileExist, eventObj));
                    break;
                case UNCAction.IsFolderExist:
                    UNCEvent(this, new UNCEventArgs(UNCAction.IsFolderExist, eventObj));
                    break;
                case UNCAction.DeleteFile:
                    UNCEvent(this, new UNCEventArgs(UNCAction.DeleteFile, eventObj));
                    break;
                case UNCAction.DeleteFolder:
                    UNCEvent(this, new UNCEventArgs(UNCAction.DeleteFolder, eventObj));
                    break;
                case UNCAction.GetFilesInFolder:
                    UNCEvent(this, new UNCEventArgs(UNCAction.GetFilesInFolder, eventObj));
                    break;
                case UNCAction.GetSubFolder:
                    UNCEvent(this, new UNCEventArgs(UNCAction.GetSubFolder, eventObj));
                    break;
                case UNCAction.QueryFile:
                    UNCEvent(this, new UNCEventArgs(UNCAction.QueryFile, eventObj));
                    break;
                case UNCAction.LaunchIE:
                    UNCEvent(this, new UNCEventArgs(UNCAction.LaunchIE, eventObj));
                    break;
                case UNCAction.LaunchHelp:
                    UNCEvent(this, new UNCEventArgs(UNCAction.LaunchHelp, eventObj));
                    break;
                case UNCAction.LaunchOSCLicense:
                    UNCEvent(this, new UNCEventArgs(UNCAction.LaunchOSCLicense, eventObj));
                    break;
                // These grouped cases forward the incoming action itself, which gives the same
                // result as the explicit cases above.
                case UNCAction.OpenFile:
                case UNCAction.OpenSilentFile:
                case UNCAction.BrowserRedirect:
                case UNCAction.ChangeUrl:
                case UNCAction.ExecuteExplorer:
                    UNCEvent(this, new UNCEventArgs(action, eventObj));
                    break;
                // UNCAction.None, and any integer cast to UNCAction that matches no case, raises
                // no event at all.
                default:
                    break;
            }
        }
    }
}
