using Telrevex.Util.Log;

namespace Tvsu.Util.Log
{
    /// <summary>
    /// The log levels under the names the catalog processes write them with.
    /// </summary>
    public static class LogLevel
    {
        public const Level TELREVEX_INFO = Level.Info;
        public const Level TELREVEX_SEVERE = Level.Severe;
    }
}
