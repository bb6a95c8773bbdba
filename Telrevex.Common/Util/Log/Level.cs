/*
 * Log severities from Finest (1) to Severe (6); every other name is an alias for one of these six
 * values, e.g. DEBUG equals Fine and FATAL equals Severe.
 */
namespace Telrevex.Util.Log
{
    public enum Level
    {
        Severe=6,
        Warning=5,
        Info=4,
        Fine=3,
        Finer=2,
        Finest=1,
        SEVERE = Severe,
        FATAL = Severe,
        ERROR = Severe,
        EXCEPTION = Severe,
        TELREVEX_ERROR = Severe,
        TELREVEX_SEVERE = Severe,
        WARNING = Warning,
        WARN = Warning,
        INFO = Info,
        INFORM = Info,
        TELREVEX_INFO = Info,
        CONFIG = Fine,
        FINE = Fine,
        DEBUG = Fine,
        TELREVEX_TRACE = Finest
    }
}
