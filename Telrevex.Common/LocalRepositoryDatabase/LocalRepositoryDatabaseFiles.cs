using System;
using System.IO;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using UNCRemoting;

namespace Telrevex.LocalRepositoryDatabase
{
    /// <summary>
    /// Access to the database files of a repository folder: through the UNC server
    /// when the share was connected with it, directly otherwise.
    /// </summary>
    public partial class LocalRepositoryDatabaseManager
    {
        private static bool ViaConnector
        {
            get { return UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv; }
        }

        private static bool IsFileExist(string file)
        {
            if (!ViaConnector)
            {
                return File.Exists(file);
            }
            Connector connector = UNCAuthenticator.UNCConnector;
            connector.DoEvent(UNCAction.IsFileExist, file);
            return ((GeneralStatus)connector.Current).IsSuccess;
        }

        /// <summary>
        /// Copies a file of the repository to a local file.
        /// Through the UNC server, the server copies it into the session folder and answers the copy's path.
        /// </summary>
        private static void DownloadDataBaseFile(string source, string destination)
        {
            string directory = Path.GetDirectoryName(destination);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (!ViaConnector)
            {
                File.Copy(source, destination, true);
                return;
            }
            Connector connector = UNCAuthenticator.UNCConnector;
            connector.DoEvent(UNCAction.DownloadFile, source);
            GeneralStatus status = (GeneralStatus)connector.Current;
            if (!status.IsSuccess)
            {
                throw new IOException("The UNC server could not copy " + source);
            }
            File.Copy(status.Path, destination, true);
            DiskUtilities.DelteFileAsUser(status.Path);
        }
    }
}
