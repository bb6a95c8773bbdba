/*
 * Writes formatted LogRecords to a single file whose path is given to the constructor. When
 * logable is true, the constructor truncates the file and then opens it for writing. Each Log
 * overload checks the message, keeps only levels at or above CurrentLevel, and formats the record
 * outside a lock before writing it inside a lock. After any file error, fileError stops every
 * later write.
 */
using System;
using System.IO;
using System.Text;

namespace Telrevex.Util.Log
{
	public class TelrevexLogger : IDisposable, ILogger
	{
		public TelrevexLogger(string file, bool logable)
		{
			if (file == null)
			{
				// The null check applies even when logging is off, before any other field is set.
				throw new System.NullReferenceException("The log file name is null");
			}

			bLogable = logable;
			this.file = file;

			try
			{
				if (bLogable)
				{
					// FileMode.Create creates the file or empties an existing one. openFile then
					// reopens it with FileMode.Open, so the file has to exist at that point.
					new FileStream(file, FileMode.Create).Close();
				}
			}
			catch (Exception fe)
			{
				logFileError("The log file could not be opened", fe);
			}
			// openFile runs even when logable is false. If no file exists, FileMode.Open fails,
			// which only sets fileError.
			openFile();
		}

		~TelrevexLogger()
		{
			Dispose(false);
		}

		/// <summary>
		/// When called from the finalizer, isDisposing is false and the streams are left alone.
		/// Either way, later calls return early because alreadyDisposed is set.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			if (alreadyDisposed)
			{
				return;
			}

			if (isDisposing)
			{
				try
				{
					if (writer != null)
					{
						writer.Close();
					}
					if (fileStream != null)
					{
						fileStream.Close();
					}
				}
				catch (Exception fe)
				{
					logFileError("Error closing the log file streams", fe);
				}
			}
			alreadyDisposed = true;
		}

		public Level CurrentLevel
		{
			get { return currentLevel; }
			set { currentLevel = value; }
		}

		public void Log(Level level, string msg)
		{
			if (bLogable)
			{
				if (msg == null)
				{
					throw new
					  System.NullReferenceException("The message must not be null");
				}
				// With the default CurrentLevel of Info (3), Debug (2) is dropped, while Warning
				// (4) and anything above it are written.
				if (level >= currentLevel)
				{
					log(new LogRecord(level, msg));
				}
			}
		}

		public void LogHead(string loghead)
		{
			if (bLogable)
			{
				// LogHead does not filter by level, formats nothing through LogRecord, and does
				// not take strLock.
				string strmsg = "[" + loghead + "]\t" + DateTime.Now.ToLocalTime() + "\n";
				writeToFile(strmsg);
			}
		}

		public void Log(Level level, string msg, Exception innerEx)
		{
			if (bLogable)
			{
				if (msg == null)
				{
					throw new System.NullReferenceException("The message must not be null");
				}
				if (innerEx == null)
				{
					throw new System.NullReferenceException("inner exception must not be null");
				}
				if (level >= currentLevel)
				{
					log(new LogRecord(level, msg, innerEx));
				}
			}
		}

		/// <summary>
		/// Compares only the levels and does not look at bLogable.
		/// </summary>
		public bool IsLoggeable(Level level)
		{
			return level >= currentLevel;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#region internal..
		public void Log(Level level, string msg, int callerLevel)
		{
			if (bLogable)
			{
				if (msg == null)
				{
					throw new System.NullReferenceException("The message must not be null");
				}
				if (level >= currentLevel)
				{
					LogRecord record = new LogRecord(level, msg, callerLevel);
					log(record);
				}
			}
		}

		public void Log(Level level, string msg, Exception innerEx, int callerLevel)
		{
			if (bLogable)
			{
				if (msg == null)
				{
					throw new System.NullReferenceException("The message must not be null");
				}
				if (innerEx == null)
				{
					throw new System.NullReferenceException("inner exception must not be null");
				}
				if (level >= currentLevel)
				{
					LogRecord record = new LogRecord(level, msg, innerEx, callerLevel);
					log(record);
				}
			}
		}
		#endregion

		private string toStringRecord(LogRecord record)
		{
			StringBuilder sb = new StringBuilder();

			// Example first line: "<level name>\t2024-01-31 , 03:15:07" followed by CRLF.
			sb.Append(Telrevex.Util.EnumName.Of(record.RecordLevel) + "\t" + record.Date + " , " + record.Time + "\r\n");
			sb.Append("\t" + record.Originator + "\r\n");
			sb.Append("\tMessage: " + record.Message + "\r\n");

			if (record.RecordException != null)
			{
				sb.Append("\tException:\r\n");
				sb.Append("\t\tMessage: " + record.RecordException.Message + "\r\n");
				sb.Append("\t\tType: " + record.RecordException.GetType().ToString() + "\r\n");
			}

			// Replaces oldLogString with newLogString in the whole formatted text, and so does the
			// same substitution LogRecord applies to the originator.
			return StringUtilities.IncaseSensitiveReplace(sb.ToString(), oldLogString, newLogString);
		}

		private void writeToFile(string record)
		{
			// Once fileError is set, every later write is skipped silently for the rest of this
			// instance's life.
			if (!fileError)
			{
				try
				{
					if (writer != null)
					{
						writer.WriteLine(record);
						// The record already ends in CRLF, so WriteLine adds a blank line after
						// each entry. Flushing after every write puts each entry on disk right
						// away.
						writer.Flush();
					}
				}
				catch (Exception fileException)
				{
					logFileError("There was an error writing to the log file", fileException);
				}
			}
		}

		private void logFileError(string msg, Exception ex)
		{
			LogRecord record = new LogRecord(Level.Severe, msg, ex);
			// Setting this flag is the only lasting effect of a file error; the record built above
			// is not written anywhere.
			fileError = true;
		}

		private void log(LogRecord record)
		{
			string msg = toStringRecord(record);

			// strLock is static, so writes from every TelrevexLogger instance are serialized, not
			// just writes to the same file.
			lock (strLock)
			{
				writeToFile(msg);
			}
		}

		private void openFile()
		{
			try
			{
				// FileShare.Read lets other processes read the log while this instance holds it
				// open for writing.
				fileStream = File.Open(file, FileMode.Open, FileAccess.Write, FileShare.Read);
				writer = new StreamWriter(fileStream, Encoding.Default);
			}
			catch (Exception fe)
			{
				logFileError("The log file could not be opened", fe);
			}
		}

		private FileStream fileStream;
		private StreamWriter writer;
		private string file;

		private bool fileError;
		private bool alreadyDisposed;
		private bool bLogable;

		private Level currentLevel = Level.Info;
		private static object strLock=new object();

		private readonly string oldLogString = "Tmfd";
		private readonly string newLogString = "Tvur";

	}
}
