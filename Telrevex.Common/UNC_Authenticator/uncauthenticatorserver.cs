using System;
using System.IO;
using UNCRemoting;

namespace Telrevex.UNC_Authenticator
{
    /// <summary>
    /// The UNC server half: share access through the user-session helper behind UNCConnector.
    /// </summary>
    public partial class UNCAuthenticator
    {
        /// <summary>
        /// Tells whether the folder can be reached: through the UNC server once connected with it, directly otherwise.
        /// </summary>
        private bool IsDirectoryExists(string path)
        {
            try
            {
                if (connectFromConnector && !connectFromMapDrv)
                {
                    Connector connector = UNCConnector;
                    connector.DoEvent(UNCAction.IsFolderExist, path);
                    return ((GeneralStatus)connector.Current).IsSuccess;
                }
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                logger.Log(Telrevex.Util.Log.Level.Severe, "Unable to check the folder " + path + ", Error -> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the UNC server to connect the share; on success the share is used through it.
        /// </summary>
        private bool ConnectWithUNCServer()
        {
            try
            {
                Connector connector = UNCConnector;
                connector.DoEvent(UNCAction.Connect, shareName);
                GeneralStatus status = (GeneralStatus)connector.Current;
                connectStatusTable[shareName] = status.IsSuccess;
                if (status.IsSuccess)
                {
                    connectFromConnector = true;
                    connectFromMapDrv = false;
                }
                logger.Log(Telrevex.Util.Log.Level.Info, "Connecting " + shareName + " through the UNC server, result: " + status.IsSuccess);
                return status.IsSuccess;
            }
            catch (Exception ex)
            {
                logger.Log(Telrevex.Util.Log.Level.Severe, "Unable to connect " + shareName + " through the UNC server, Error -> " + ex.Message);
                return false;
            }
        }
    }
}
