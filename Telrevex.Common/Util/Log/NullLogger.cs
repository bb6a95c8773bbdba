/*
 * An ILogger whose methods do nothing and whose IsLoggeable returns false for every level.
 */
using System;

namespace Telrevex.Util.Log
{
    public class NullLogger : ILogger
    {
        public void LogHead(string loghead)
        {
        }
        public void Log(Level level, string msg)
        {
        }

        public void Log(Level level, string msg, Exception inner)
        {
        }

        public bool IsLoggeable(Level level)
        {
            return false;
        }
    }
}
