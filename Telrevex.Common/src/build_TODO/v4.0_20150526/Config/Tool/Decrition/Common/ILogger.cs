/*
 * Defines the Level scale, whose numeric order the loggers compare, and the ILogger contract that
 * TelrevexLogger and NullLogger implement.
 */
using System;

namespace Telrevex.Util.Log
{
	public enum Level
	{
		All = 0,
		Trace = 1,
		Debug = 2,
		Info = 3,
		Warning = 4,
		Error = 5,
		Severe = 6,
		Fatal = 7,
		No = 8
	}

	public interface ILogger
	{
        void LogHead(string loghead);
		void Log(Level level, string msg);
		void Log(Level level, string msg, Exception inner);
		bool IsLoggeable(Level level);
	}
}
