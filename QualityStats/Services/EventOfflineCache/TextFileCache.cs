/*
 * Keeps event strings as lines in a per-transmitter text file until they are read back, guarded by
 * three named system mutexes shared by every process using the same app name. Single appends first
 * call UpdateCacheFile, which, when an index file exists, rewrites the cache down to the line
 * count stored there. Reads return lines up to that count, or all lines when there is no index.
 * Appends are refused once the file passes MaxCacheSize, and a file past MaxCacheSize plus
 * Overgrowth is deleted on read. CacheHasData follows whether the file is believed to exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Evritra.Tools.Logging;

namespace QualityStats.Services.EventOfflineCache
{
    /// <summary>
    /// Provides tempoary plain text cache storage for event data that need to be sent to cloud for processing. 
    /// </summary>
    internal sealed class TextFileCache : IEventCacheProvider
    {
        #region Constant

        /// <summary>
        /// Extra bytes a cache file may hold beyond MaxCacheSize before ReadEventsFromCache treats
        /// it as damaged and deletes it; with the default 10,000,000 limit, reads give up on files
        /// over 11,000,000 bytes.
        /// </summary>
        private const long Overgrowth = 1000000;
        private const long DefaultCacheSize = 10000000;

        #endregion

        #region Static Initializer

        /// <summary>
        /// Initialize the Sync Lock to avoid file corruption and collisions when multiple client processes
        /// are running.  All processes must respect this lock.
        /// </summary>
        private static Mutex CacheLock;
        /// <summary>
        /// IndexLock guards only the index file, and UpdateCacheLock covers the whole read, clear
        /// and rewrite cycle in UpdateCacheFile. These fields are static, and each constructor call
        /// replaces them with handles to the same named mutexes for its app name.
        /// </summary>
        private static Mutex IndexLock;
        private static Mutex UpdateCacheLock;
        /// <summary>
        /// Name prefixes for the three system-wide mutexes; appName is appended, so different apps
        /// lock independently while processes of the same app contend for one lock.
        /// </summary>
        private const string CacheLockGuid = "D51CCBA3-3047-4EC3-BE3C-BFAFB740E342";
        private const string IndexLockGuid = "2171F6A4-E4A0-4B5B-9DCD-E81600E70CFD";
        private const string UpdateCacheLockGuid = "30EDE8C2-AF3B-4D85-9911-41396970574C";

        #endregion

        #region Constants

        private const string REQUEST_XML_ROOT = "localdata";
        private const string CacheFileName = "unsent.txt";
        private const string CacheFileIndexName = "unsentIndex.txt";

        #endregion

        #region Init

        /// <summary>
        /// Stores plain text cache
        /// </summary>
        /// <param name="appName">The name of the consumer application to be included in the filename</param>
        /// <param name="rootFolder">Refer to QualityStats.GetCacheFileDirectory</param>
        /// <param name="maxCacheSize">Maximum cache file size in bytes</param>
        public TextFileCache(string appName, string rootFolder, string transmitterName, long maxCacheSize = DefaultCacheSize)
        {
            MaxCacheSize = maxCacheSize;
            // The transmitter name prefixes both file names, so each transmitter keeps its own
            // cache and index, but the locks below are keyed only by appName and are shared across
            // transmitters.
            _cacheFile = Path.Combine(rootFolder, transmitterName + CacheFileName);
            _indexFile = Path.Combine(rootFolder, transmitterName + CacheFileIndexName);

            // Ensure the mutex can be shared at user and admin level at that same time
            bool isCreatedNew = false;
            MutexSecurity security = new MutexSecurity();
            // Granting the everyone group full control lets a process running under another
            // account, such as an elevated one, open the same named mutex instead of being denied
            // access.
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), 
                MutexRights.FullControl, 
                AccessControlType.Allow);
            security.AddAccessRule(rule);
            // initiallyOwned is false, so constructing takes no lock; isCreatedNew is overwritten
            // by each call and not read.
            CacheLock = new Mutex(false, CacheLockGuid + "-" + appName, out isCreatedNew, security);
            IndexLock = new Mutex(false, IndexLockGuid + "-" + appName, out isCreatedNew, security);
            UpdateCacheLock = new Mutex(false, UpdateCacheLockGuid + "-" + appName, out isCreatedNew, security);
            
            // Only presence is checked, so an existing but empty file still sets CacheHasData.
            if (File.Exists(_cacheFile))
            {
                CacheHasData = true;
            }
        }
        #endregion

        #region Methods

        public long MaxCacheSize { get; set; }
        public bool CacheHasData { get; private set; }

        public void UpdateIndexFile(int index)
        {
            bool indexLocked = false;
            try
            {
                
                // File.CreateText truncates, so the index file always holds just the latest value
                // as a single line, which ReadEventsFromCache reads as the most lines to return.
                indexLocked = IndexLock.WaitOne();
                using (StreamWriter sw = File.CreateText(_indexFile))
                {
                    sw.WriteLine(index);
                }
                // Releasing and clearing the flag before returning keeps the finally block from
                // releasing a mutex this thread no longer owns; every method here uses the same
                // pattern.
                IndexLock.ReleaseMutex();
                indexLocked = false;
                return;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in UpdateIndexFile: {0}", e.Message);
                return;
            }
            finally
            {
                if (indexLocked)
                    IndexLock.ReleaseMutex();
            }
        }

        private void UpdateCacheFile()
        {
            bool updateLocked = false;
            try
            {
                updateLocked = UpdateCacheLock.WaitOne();
                // With an index file holding N, ReadEventsFromCache returns only the first N
                // lines, and ClearCache deletes both files, so the cache is rewritten as those N
                // lines with no index. Example: an index of 3 with five cached lines keeps lines
                // one to three; an unparsable index reads as 0 and leaves no cache file.
                if (File.Exists(_indexFile))
                {
                    var events = ReadEventsFromCache();
                    ClearCache();
                    AddEventsToCache(events);
                }
                UpdateCacheLock.ReleaseMutex();
                updateLocked = false;
                return;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in UpdateCacheFile: {0}", e.Message);
                return;
            }
            finally
            {
                if (updateLocked)
                    UpdateCacheLock.ReleaseMutex();
            }
        }
        /// <summary>
        /// Appends one event as a line and returns true; returns false when the data is null, the
        /// cache is full or an exception occurs. The cache lock is taken before UpdateCacheFile,
        /// which acquires it again through ReadEventsFromCache, ClearCache and AddEventsToCache; a
        /// Mutex lets its owning thread acquire it repeatedly as long as each acquire is released.
        /// </summary>
        public bool AddEventToCache(string eventData)
        {
            bool result = false;
            bool cacheLocked = false;
            try
            {
                if (eventData != null)
                {
                    cacheLocked = CacheLock.WaitOne();
                    UpdateCacheFile();
                    // The size check runs before writing, so one append can take the file past
                    // MaxCacheSize; CacheTooBig tolerates that overshoot up to Overgrowth.
                    if (CacheHasRoom())
                    {
                        using (StreamWriter sw = File.AppendText(_cacheFile))
                        {

                            sw.WriteLine(eventData);
                        }

                        CacheHasData = true;

                        result = true;
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Cache is full");
                    }
                    CacheLock.ReleaseMutex();
                    cacheLocked = false;
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Event Data is null in {0}", "AddEventToCache");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in {0}", "AddEventToCache: {1}", e.Message);
            }
            finally
            {
                if (cacheLocked)
                    CacheLock.ReleaseMutex();
            }

            return result;
        }

        /// <summary>
        /// Appends every string as its own line without calling UpdateCacheFile, which is what lets
        /// UpdateCacheFile use it for the rewrite; a null or empty list writes nothing and returns
        /// false.
        /// </summary>
        public bool AddEventsToCache(List<string> eventList)
        {
            bool result = false;
            bool cacheLocked = false;
            try
            {
                if (eventList != null && eventList.Any())
                {
                    cacheLocked = CacheLock.WaitOne();
                    if (CacheHasRoom())
                    {
                        using (StreamWriter sw = File.AppendText(_cacheFile))
                        {
                            foreach (string eventString in eventList)
                            {
                                // A failing line is logged and skipped so the remaining events are
                                // still written.
                                try
                                {
                                    sw.WriteLine(eventString);
                                }
                                catch (Exception)
                                {
                                    Logger.Log(Logger.LogSeverity.Information, "Exception occurred in {0}", "AddEventToCache");
                                }
                            }
                        }
                        CacheHasData = true;

                        result = true;
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Cache is full");
                    }
                    CacheLock.ReleaseMutex();
                    cacheLocked = false;
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Event Data is null in {0}", "AddEventToCache");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in {0}", "AddEventToCache: {1}", ex.Message);
            }
            finally
            {
                if (cacheLocked)
                    CacheLock.ReleaseMutex();
            }

            return result;
        }

        /// <summary>
        /// Returns the cached lines, capped at the index value when an index file exists, and an
        /// empty list when the file is missing or an exception occurs.
        /// </summary>
        public List<string> ReadEventsFromCache()
        {
            List<string> result = new List<string>();
            bool hasIndexFile = false;
            int maxReadLimit = 0;
            bool indexLocked = false;
            bool cacheLocked = false;
            try
            {
                if (File.Exists(_cacheFile))
                {
                    //make sure the file isn't corrupted 
                    if (!CacheTooBig())
                    {
                        // Within this method the index lock is released before the cache lock is
                        // acquired, so it is held only while the index value is read.
                        indexLocked = IndexLock.WaitOne();
                        if (File.Exists(_indexFile))
                        {
                            hasIndexFile = true;
                            using (StreamReader sr = new StreamReader(_indexFile))
                            {
                                // A missing or unparsable value leaves maxReadLimit at 0, so with
                                // an index file present no lines are returned.
                                int.TryParse(ReadLine(sr), out maxReadLimit);
                            }
                        }
                        IndexLock.ReleaseMutex();
                        indexLocked = false;
                        cacheLocked = CacheLock.WaitOne();
                        using (StreamReader sr = new StreamReader(_cacheFile))
                        {
                            string eventData;
                            var currentIndex = 0;
                            CacheHasData = true;
                            // Without an index file every line is read; with one, reading stops
                            // after maxReadLimit lines or at end of file, whichever comes first.
                            // The limit is tested before ReadLine, so no extra line is consumed.
                            while ((!hasIndexFile && (eventData = ReadLine(sr)) != null) || (hasIndexFile && currentIndex < maxReadLimit && (eventData = ReadLine(sr)) != null))
                            {
                                try
                                {
                                    result.Add(eventData);
                                    currentIndex++;
                                }
                                catch (Exception)
                                {
                                    Logger.Log(Logger.LogSeverity.Information, "Exception occured at line {0} while loading cache file, might be corrupted", currentIndex);
                                }
                            }
                        }
                        CacheLock.ReleaseMutex();
                        cacheLocked = false;
                    }
                    else
                    {
                        // An oversized file is taken as damaged: it and the index are deleted and
                        // an empty list is returned.
                        Logger.Log(Logger.LogSeverity.Information, "Cache file is larger than Evritra allows, possible corruption / tampering");
                        CacheHasData = false;
                        ClearCache();
                    }

                }
                else
                {
                    CacheHasData = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in {0}", "ReadEventsFromCache: {1}", ex.Message);
            }
            finally
            {
                if (indexLocked)
                    IndexLock.ReleaseMutex();


                if (cacheLocked)
                    CacheLock.ReleaseMutex();
            }

            return result;
        }

        /// <summary>
        /// Deletes both the cache and index files under the cache lock, not the index lock, and
        /// marks the cache empty.
        /// </summary>
        public void ClearCache()
        {
            bool cacheLocked = false;
            try
            {
                cacheLocked = CacheLock.WaitOne();
                if (File.Exists(_cacheFile))
                {
                    File.Delete(_cacheFile);
                }
                if (File.Exists(_indexFile))
                {
                    File.Delete(_indexFile);
                }
                CacheHasData = false;
                CacheLock.ReleaseMutex();
                cacheLocked = false;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception thrown while deleting cache file {0}: {1}", _cacheFile, e.Message);
            }
            finally
            {
                if (cacheLocked)
                    CacheLock.ReleaseMutex();
            }
        }
        #endregion

        #region Subroutine

        /// <summary>
        /// Returns an empty string for a null reader; otherwise it returns null at end of stream,
        /// which ends the read loop.
        /// </summary>
        private string ReadLine(StreamReader sr)
        {
            string eventData = string.Empty;
            if (sr != null)
            {
                eventData = sr.ReadLine();
            }
            return eventData;
        }
        /// <summary>
        /// True when the file is missing or no larger than MaxCacheSize, so a file of exactly
        /// MaxCacheSize bytes still accepts one more write.
        /// </summary>
        private bool CacheHasRoom()
        {
            bool result = true;
            if (File.Exists(_cacheFile))
            {
                FileInfo cacheInfo = new FileInfo(_cacheFile);
                if (cacheInfo.Length > MaxCacheSize)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Only reads use this check; the Overgrowth margin keeps a file that overshot MaxCacheSize
        /// by a final append readable.
        /// </summary>
        private bool CacheTooBig()
        {
            bool result = false;
            if (File.Exists(_cacheFile))
            {
                FileInfo cacheInfo = new FileInfo(_cacheFile);
                if (cacheInfo.Length > MaxCacheSize + Overgrowth)
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion

        #region Members

        /// <summary>
        /// The path to the cache file
        /// </summary>
        private readonly string _cacheFile;
        /// <summary>
        /// Holds the single integer line written by UpdateIndexFile that limits how many cache
        /// lines are read.
        /// </summary>
        private readonly string _indexFile;

        #endregion

    }
}
