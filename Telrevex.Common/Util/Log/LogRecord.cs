/*
 * Captures one log entry: its level, message, optional exception, the local date and time it was
 * created, and the stack frame that issued it. Every constructor ends up in the (level, msg,
 * callerLevel) one, which stamps the time and then scans Environment.StackTrace for the
 * originator. TelrevexLogger reads the values back through the read-only properties when it
 * formats the entry.
 */
using System;
using Telrevex.Util.Log;

namespace Telrevex.Util.Log
{
	internal class LogRecord
	{
		public LogRecord(Level level, string msg, int callerLevel)
		{
			if (callerLevel < 0)
			{
				throw new ArgumentException("The caller level must be a positive integer number");
			}
			this.level = level;
			this.msg = msg;
			// Stored one higher, so callerLevel 0 picks the frame just below the first
			// TelrevexLogger.Log frame, which is the code that called Log.
			this.callerLevel = callerLevel+1;
			setDateAndTime();
			findOriginator();
		}

		/// <summary>
		/// This constructor assigns the exception after the chained constructor has already
		/// computed the originator, so the exception plays no part in that search.
		/// </summary>
		public LogRecord(Level level, string msg, Exception ex, int callerLevel) : this(level, msg, callerLevel)
		{
			this.ex = ex;
		}

		public LogRecord(Level level, string msg) : this(level, msg, 0)
		{
		}

		public LogRecord(Level level, string msg, Exception ex) : this(level, msg)
		{
			this.ex = ex;
		}

		public Level RecordLevel
		{
			get { return level; }
		}
		public string Originator
		{
			get { return originator; }
		}
		public string Date
		{
			get { return date; }
		}
		public string Time
		{
			get { return time; }
		}
		public string Message
		{
			get { return msg; }
		}
		public Exception RecordException
		{
			get { return ex; }
		}

		public int CallerLevel
		{
			get
			{
				return callerLevel;
			}
		}

		private void findOriginator()
		{
			// The trace lists the innermost frame first, so frames for LogRecord and
			// TelrevexLogger come before the frame of the code that called the logger.
			string[] strStackTrace = Environment.StackTrace.Split('\n');
			if (strStackTrace != null)
			{
				for (int i = 0; i < strStackTrace.Length; ++i)
				{
					if (strStackTrace[i].IndexOf("Telrevex.Util.Log.TelrevexLogger.Log") > -1)
					{
						// Example: if the Log frame is at index 4 and the stored callerLevel is 1,
						// index 5 is used; if the index would run past the end, the Log frame
						// itself is used.
						string originator_st = i + callerLevel < strStackTrace.Length ? strStackTrace[i + callerLevel] : strStackTrace[i];
						int ind = originator_st.IndexOf(")");
						// Keeps the text up to and including the first ')', so any text after the
						// method signature is dropped.
						originator = ind >= 0 && ind < originator_st.Length ? originator_st.Substring(0, originator_st.IndexOf(")") + 1).Trim() : originator_st.Trim();
						originator = StringUtilities.IncaseSensitiveReplace(originator, "Tmfd", "Tvur");
						return;
					}
				}
			}
			else
			{
				originator = "Unexpected error finding the originator.\r\n" + Environment.StackTrace;
			}
		}

		private void setDateAndTime()
		{
			DateTime dateTime = DateTime.Now;

			date = dateTime.ToString("yyyy-MM-dd");
			time = dateTime.ToString("hh:mm:ss");
		}

		private Level level;
		private string originator;
		private string time;
		private string date;
		private string msg;
		private Exception ex;

		private int callerLevel = 1;
	}
}
