using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Exception for a lack of disk space.
	/// </summary>
	public class NotEnoughDiskSpace : Exception
	{
		public NotEnoughDiskSpace () : base ()
		{
		}
		
		public NotEnoughDiskSpace(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Keep the underlying IO error as inner for diagnosis.
		/// </summary>
		public NotEnoughDiskSpace(string msg, Exception inner) : base(msg, inner)
		{
		}
	}
}
