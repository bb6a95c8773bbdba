using System;
using System.IO;
using Telrevex.Util.Log;

namespace Tvsu.Service.Common
{
    /// <summary>
    /// Log of the service's command launcher, with the calls of Tvsu.Util.Log.TvsuLogger,
    /// written through Telrevex's logger to Tvsu.Service.Client.log in the temporary folder.
    /// </summary>
    public sealed class ServiceLogger
    {
        private const string LOG_NAME = "Tvsu.Service.Client.log";

        private static ServiceLogger instance;

        private readonly TelrevexLogger logger;

        private ServiceLogger()
        {
            logger = new TelrevexLogger(Path.Combine(Path.GetTempPath(), LOG_NAME), true);
        }

        public static ServiceLogger Instance
        {
            get
            {
                if (instance == null)
                    instance = new ServiceLogger();
                return instance;
            }
        }

        public void Info(String message)
        {
            logger.Log(Level.Info, message, 1);
        }

        public void Severe(String message)
        {
            logger.Log(Level.Severe, message, 1);
        }

        public void Severe(String message, Exception inner)
        {
            logger.Log(Level.Severe, message, inner, 1);
        }
    }
}
