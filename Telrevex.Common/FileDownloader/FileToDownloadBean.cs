using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Beans of information to be downloaded.
	/// </summary>
	[System.Serializable]
	public class FileToDownloadBean
	{
		private string serverPath;
		private string localPath;
		private DownloadStatus status;
		private string crc;
		private long size;
		private string idName;

		//Location of the repository the file comes from.
		private string repositoryLocation = String.Empty;

		public FileToDownloadBean()
		{

		}

		/// <summary>
		/// Get or sets the server path for this file. 
		/// </summary>
		public string ServerPath
		{
			get
			{
				return serverPath;
			}
			set
			{
				serverPath = value;
			}
		}

		/// <summary>
		/// Get or sets the id name of the download file
		/// </summary>
		public string IdName
		{
			get
			{
				return idName;
			}
			set
			{
				idName = value;
			}
		}

		/// <summary>
		/// Get or sets the local and absolute directory for the file to download. 
		/// </summary>
		public string LocalPath
		{
			get
			{
				return localPath;
			}
			set
			{
				localPath = value;
			}
		}

		public string TempLocalPath
		{
			get
			{
				string commonPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
				if (!System.IO.Directory.Exists(commonPath))
					Telrevex.Util.DiskUtilities.CreateFolderAsUser(commonPath);

				//Package name is the folder by convention.
				string package = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(localPath));
				package = System.IO.Path.Combine(commonPath, package);
				if (!System.IO.Directory.Exists(package))
					Telrevex.Util.DiskUtilities.CreateFolderAsUser(package);

				string packageFile = System.IO.Path.GetFileName(localPath);

				return System.IO.Path.Combine(package, packageFile);
			}
		}

		/// <summary>
		/// Get or sets the status of this package. 
		/// </summary>
		public DownloadStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		/// <summary>
		/// Get or sets the crc of the package to be downloaded. 
		/// </summary>
		public String CRC
		{
			get
			{
				return crc;
			}
			set
			{
				crc = value;
			}
		}

		/// <summary>
		/// Get or sets the size of the content to download. 
		/// </summary>
		public long Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public String RepositoryLocation
		{
			set
			{
				repositoryLocation = value;
			}
			get
			{
				return repositoryLocation;
			}
		}

		public override string ToString()
		{
			return "URL: " + ServerPath + " , Local destination: " + LocalPath + " , Size: " + Size + " , CRC: " + CRC + " , Status: " + Telrevex.Util.EnumName.Of(Status);
		}
	}
}
