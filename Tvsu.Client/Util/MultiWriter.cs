using System;
using System.IO;
using System.Text;

namespace Tvsu.Util
{
	/// <summary>
	/// Helper class for writing to multiple streams/files simultaneously.
	/// </summary>
	class MultiWriter : IDisposable
	{
		// Private Vars
		private FileStream[] streams;
		private string[] names;
		private int streamCount = 0;
		private bool disposed = false;
		private bool outputToConsole = false;

		#region Class Constructor
		/// <summary>
		/// Helper class for writing to multiple streams/files simultaneously.
		/// </summary>
		/// <param name="fileNames">File Names</param>
		public MultiWriter(string[] fileNames, bool outToConsole)
        {
            try
            {
                outputToConsole = outToConsole;

                names = (String[])fileNames.Clone();
                streamCount = fileNames.Length;

                streams = new FileStream [streamCount];

                for (int i = 0 ; i < streams.Length ; i++)
                {
                    streams[i] = new FileStream(names[i], FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.ToString());
                for (int i = 0 ; i < streams.Length ; i++)
                {
                    if (streams[i] != null)
                    {
                        streams[i].Close();
                    }
                }
                throw;
            }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Writes the specified string to the file.
		/// </summary>
		/// <param name="text">Text is what we are writing out</param>
		public void WriteLine(string text)
		{
			text += System.Environment.NewLine;
			Byte[] buffer = Encoding.UTF8.GetBytes(text);
			
			for (int i = 0 ; i < streams.Length ; i++)
			{
				streams[i].Write(buffer, 0, buffer.Length); 
			}
			
			// Output to console?
			if ( outputToConsole )
			{
				Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
				Console.Write(text);
			}
		}

		/// <summary>
		/// Close all the streams/files
		/// </summary>
		public void Close()
		{
			Dispose();
		}


		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose all the streams/files
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Dispose of resources that we are still holding on to
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			try
			{
				if (!disposed)
				{
					if (disposing)
					{
						for (int i = 0 ; i < streams.Length ; i++)
						{
							streams[i].Close();
						}
			
						disposed = true;
					}
				}
			}
			catch (IOException e)
			{
				Console.WriteLine(e);
			}
		}
		
		~MultiWriter()
		{
			Dispose(false);
		}

		#endregion
	}
}
