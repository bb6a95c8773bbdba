using System;
using System.Globalization;
using System.IO;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using UNCRemoting;

namespace Telrevex.Helpcenter.LocalRepository
{
	/// <summary>
	/// Folder access of the repository search: through the UNC server when the
	/// share was connected with it, directly otherwise.
	/// </summary>
	public partial class RepositoryFolderSearch
	{
		private static bool ViaConnector
		{
			get { return UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv; }
		}

		/// <summary>
		/// Returns the package folders directly under the repository folder.
		/// </summary>
		public static string[] GetDirectoryFromShareFolder(string shareName)
		{
			if (!ViaConnector)
			{
				return Directory.GetDirectories(shareName);
			}
			Connector connector = UNCAuthenticator.UNCConnector;
			connector.DoEvent(UNCAction.GetSubFolder, shareName);
			return ((FileOrFolderStatus)connector.Current).Folders;
		}

		/// <summary>
		/// Adds a descriptor to the file list for each .xml file of a package folder; its Url is the file's path
		/// in the repository (\folder\file.xml), as a repository database gives it.
		/// </summary>
		private static void FindFile(string directory, string shareName)
		{
			CurrentSearchingFolder = directory;
			if (sfolderDelegate != null)
				sfolderDelegate(directory);
			if (!ViaConnector)
			{
				foreach (Descriptor descriptor in GetFiles(directory))
				{
					descriptor.Url = PathInRepository(directory, descriptor.FileName);
					FileList.Add(descriptor);
				}
				return;
			}
			Connector connector = UNCAuthenticator.UNCConnector;
			connector.DoEvent(UNCAction.GetFilesInFolder, directory);
			foreach (string file in ((FileOrFolderStatus)connector.Current).Files)
			{
				if (string.Compare(Path.GetExtension(file), XML_EXTENSION, true, CultureInfo.InvariantCulture) != 0)
					continue;
				connector.DoEvent(UNCAction.QueryFile, file);
				FileStatus status = (FileStatus)connector.Current;
				Descriptor temp = new Descriptor();
				temp.Url = PathInRepository(directory, status.FileShortName.ToLower());
				temp.Size = (int)status.FileSize;
				temp.FileName = status.FileShortName.ToLower();
				FileList.Add(temp);
			}
		}

		private static string PathInRepository(string directory, string fileName)
		{
			return @"\" + Path.GetFileName(directory.TrimEnd('\\', '/')).ToLower() + @"\" + fileName;
		}
	}
}
