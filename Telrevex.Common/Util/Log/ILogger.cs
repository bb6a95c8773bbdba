/*
 * Logging contract: header line, leveled messages with optional exception, level check.
 */
using System;

namespace Telrevex.Util.Log
{
    public interface ILogger
    {
        void LogHead(String loghead);

        void Log(Level level, String msg);

        void Log(Level level, String msg, Exception ex);

        bool IsLoggeable(Level level);
    }
}
