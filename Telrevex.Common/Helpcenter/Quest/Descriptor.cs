using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Descriptor: one package entry of a catalog or local repository.
	/// </summary>
	public class Descriptor
	{
		private string url;
		private string serverUrl;
		private string fileName;
		private string fileDescription;
		private string version;
		private string releaseDate;
		private string mode;
		private string displayLicense;
		private string sha256;
		private int size;

		public Descriptor()
		{
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public string ServerUrl
		{
			get { return serverUrl; }
			set { serverUrl = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string FileDescription
		{
			get { return fileDescription; }
			set { fileDescription = value; }
		}

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public string ReleaseDate
		{
			get { return releaseDate; }
			set { releaseDate = value; }
		}

		public string Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public string DisplayLicense
		{
			get { return displayLicense; }
			set { displayLicense = value; }
		}

		public string SHA256
		{
			get { return sha256; }
			set { sha256 = value; }
		}

		public int Size
		{
			get { return size; }
			set { size = value; }
		}
	}
}
