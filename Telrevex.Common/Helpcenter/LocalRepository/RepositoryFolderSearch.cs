using System;
using System.Collections;
using System.IO;

using Telrevex.Util.Log;
using Telrevex.Helpcenter.Quest;
using System.Globalization;

namespace Telrevex.Helpcenter.LocalRepository
{
	public partial class RepositoryFolderSearch
	{
		/// <summary>
		/// Logger instance.
		/// </summary>
		static private ILogger logger = null;
		
		/// <summary>
		/// XML extension.
		/// </summary>
		private const string XML_EXTENSION = ".xml";

      /// <summary>
      /// The file list.
      /// </summary>
		static private ArrayList FileList;
		
		/// <summary>
		/// The actual folder to search.
		/// </summary>
		static public string CurrentSearchingFolder;
		
		/// <summary>
		/// Delegate to the folder that is being searched.
		/// </summary>
		static public searchingFolderDelegate sfolderDelegate;
		
		/// <summary>
		/// Getter/setter for the logger instance.
		/// </summary>
		static public ILogger Logger
		{
			set
			{
				logger = value;
			}
			get
			{
				return logger;
			}
		}
		
		/// <summary>
		/// Returns the .xml packages available in a repository folder
		/// </summary>
		/// <param name="shareName"></param>
		/// <returns></returns>
		public static Descriptor[] GetPackagesFromFolder(string shareName)
		{
			string[] directories;
			directories=GetDirectoryFromShareFolder(shareName);
			FileList=new ArrayList();
			if (directories.Length == 0)
			{
				logger.Log(Level.Severe, "The local repository folder is empty, an exception is going to be thrown");
				return null;
			}
			for( int i=0; i<directories.Length; i++)
			{
				try
				{
					FindFile(directories[i],shareName);
				}
				catch (Exception ex)
				{
					logger.Log(Level.Severe,"An error ocurred while accesing a directory under "+shareName+" for the directory "+directories[i]);
					Console.WriteLine("An error ocurred while accesing the repository contents. Message->"+ex.Message);
				}
			}

			return FileList.ToArray(typeof(Descriptor)) as Descriptor[] ;
		}

		/// <summary>
		/// Returns the .xml packages available directly inside a directory
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		private static ArrayList GetFiles(string folder)
		{
			ArrayList filelist=new ArrayList();
			Descriptor temp=new Descriptor();
			DirectoryInfo directoryInfo=new System.IO.DirectoryInfo(folder);
			ArrayList fileinDirectory=new ArrayList(directoryInfo.GetFiles());
			foreach (FileInfo file in fileinDirectory)
			{
				if ( string.Compare(file.Extension, XML_EXTENSION, true, CultureInfo.InvariantCulture) == 0 )
				{
					temp=new Descriptor();
					temp.Url=file.FullName.ToLower();
					temp.Size=(int)file.Length;
					temp.FileName=file.Name.ToLower();
					filelist.Add(temp);
				}
			}
			
			return filelist;
		}

		/// <summary>
		/// Returns the .xml packages available in a folder and its subdirectories recursively
		/// </summary>
		/// <param name="shareName"></param>
		/// <param name="descriptorList"></param>
		/// <returns></returns>
		public static ArrayList GetPackagesFromSubfolder(string shareName, ArrayList descriptorList)
		{
			string[] directories;
			directories=Directory.GetDirectories(shareName);
			descriptorList.AddRange(GetFiles(shareName));
			foreach (string directory in directories)
			{
				descriptorList=GetPackagesFromSubfolder(directory,descriptorList);
			}
			return descriptorList;
		}

		/// <summary>
		/// Returns the .xml packages available in a folder and its subdirectories recursively according to
		/// the option
		/// </summary>
		/// <param name="shareName"></param>
		/// <param name="searchPackageInSubfolder"></param>
		/// <returns></returns>
		public static Descriptor[] GetPackages(string shareName, bool searchPackageInSubfolder)
		{
			ArrayList descriptorList=new ArrayList();

			if (!searchPackageInSubfolder)
			{
				descriptorList=GetFiles(shareName);
			}
			else
			{
				descriptorList=GetPackagesFromSubfolder(shareName,new ArrayList());
			}
			return descriptorList.ToArray(typeof (Descriptor)) as Descriptor[];	
		}
	}
}
