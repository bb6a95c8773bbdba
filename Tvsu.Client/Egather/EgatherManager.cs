/*
 * Caches the results of inventory runs made through one shared EgatherExecutor and hands them out
 * through three static properties. Each property calls GetEgatherParser under a single lock, so
 * only one run happens at a time and concurrent callers wait for it, then get the cached parser.
 * Complete and medium runs share one cached parser, while minimal runs keep their own.
 * InvalidateEgather clears both caches so the next request runs the executor again.
 */
using System;

using Tvsu.Util.Log;
using Telrevex.Util.Log;

namespace Tvsu.Egather
{
    public class EgatherManager
    {
        /// <summary>
        /// Created by the static constructor; GetEgatherParser creates it again if it is ever null.
        /// </summary>
        private static EgatherExecutor eExecutor = null;
        private static EgatherParser eParser = null;
        /// <summary>
        /// Cached apart from eParser, so a minimal run never replaces a complete or medium result.
        /// </summary>
        private static EgatherParser eParserMinimal = null;
        private static TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Guards every cache field and is held for the whole length of a run, not just the cache
        /// check.
        /// </summary>
        private static object completeLock = new object();
        /// <summary>
        /// Set after a complete run so a complete request can tell a full result in eParser from a
        /// medium one; InvalidateEgather does not clear it.
        /// </summary>
        private static bool bFullExecuted;

        private const string EGATHER_COMPLETE = "COMPLETE";
        private const string EGATHER_MEDIEM = "MEDIUM";
        private const string EGATHER_MINIMAL = "MINIMAL";
        static EgatherManager()
        {
            eExecutor = new EgatherExecutor();
            eParser = null;
            eParserMinimal = null;
        }

        public static EgatherParser Egather
        {
            get
            {
                return GetEgatherParser(EGATHER_COMPLETE);
            }
        }

        public static EgatherParser EgatherMedium
        {
            get
            {
                return GetEgatherParser(EGATHER_MEDIEM);
            }
        }

        public static EgatherParser EgatherMinimal
        {
            get
            {
                return GetEgatherParser(EGATHER_MINIMAL);
            }
        }

        /// <summary>
        /// Returns the cached parser for the type, or runs the executor and caches its result. An
        /// unknown type runs nothing and returns null. A failing run is logged and rethrown, and
        /// the cache keeps its old value.
        /// </summary>
        private static EgatherParser GetEgatherParser(string type)
        {
            EgatherParser egather = null;
            lock (completeLock)
            {
                if (eExecutor == null)
                {
                    eExecutor = new EgatherExecutor();
                }

                try
                {
                    switch (type)
                    {
                        case EGATHER_MINIMAL:
                            if (eParserMinimal != null)
                            {
                                return eParserMinimal;
                            }
                            logger.Logger.Log(Level.INFO, "Running egather minimal.....");
                            egather = eParserMinimal = eExecutor.ExecuteEgatherMinimal();
                            break;

                        case EGATHER_COMPLETE:
                            // A medium run fills eParser without setting bFullExecuted, so until a
                            // complete run has finished, a complete request runs again and
                            // replaces the medium result.
                            if (eParser != null && bFullExecuted)
                            {
                                return eParser;
                            }
                            logger.Logger.Log(Level.INFO, "Running egather complete.....");
                            egather = eParser = eExecutor.ExecuteEgatherComplete();
                            bFullExecuted = true;
                            break;
                        case EGATHER_MEDIEM:
                            // Any cached eParser satisfies a medium request, including one left by
                            // a complete run.
                            if (eParser != null)
                            {
                                return eParser;
                            }
                            logger.Logger.Log(Level.INFO, "Running egather medium.....");
                            egather = eParser = eExecutor.ExecuteEgatherMedium();
                            break;
                        default:
                            break;

                    }
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Level.ERROR, "Unable to execute egather");
                    // No cache field was assigned, so the next call for this type tries the run
                    // again.
                    throw e;
                }
            }
            return egather;

        }
        /// <summary>
        /// Sets the eGatherer to null
        /// </summary>
        public static void InvalidateEgather()
        {
            // Takes the same lock as GetEgatherParser, so it cannot clear the caches while a run
            // is storing its result.
            lock (completeLock)
            {
                if (eParser != null)
                {
                    eParser = null;
                }
                if (eParserMinimal != null)
                {
                    eParserMinimal = null;
                }
            }
        }
    }
}
