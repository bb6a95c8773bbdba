namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Helper class to help external classes with dl information.
	/// </summary>
	public class DownloadReporter
	{
		/// <summary>
		/// Protected so subclasses can assign the callback; it may stay null.
		/// </summary>
		protected downloadingDelegate downDelegate;
		
		public DownloadReporter()
		{
		}
		
		/// <summary>
		/// Invokes the callback related with the file size downloaded.
		/// </summary>
		/// <param name="size"></param>
		protected void ReturnDownloadedSize(long size)
		{
			// With no callback assigned, progress is silently dropped instead of throwing.
			if (downDelegate!=null)
				downDelegate(size);
		}
	}
}
