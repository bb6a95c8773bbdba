/*
 * Provides one shared logger whose file name, level and on/off switch come from values under a
 * machine-wide registry key. The first read of Instance runs the private constructor. It resolves
 * a logs folder under the common application data directory, reads the file-name and level values,
 * and stamps the file name with the start time. It then opens the underlying logger, writes a
 * header with the build date and version, and deletes old files from the folder. The shorthand
 * methods write only while the static switch set by the constructor is on. Close disposes the
 * underlying logger.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Telrevex.Util.Log;

namespace Tvsu.Util.Log
{
    public class TvsuLogger
    {
        /// <summary>
        /// Created once in the constructor; the shorthand methods and Close cast it back to
        /// TelrevexLogger, so it must stay that concrete type.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Ends with a backslash, so the constructor can append the file name with plain
        /// concatenation instead of Path.Combine.
        /// </summary>
        private string logDir;

        #region "Variables which contain values from registry"
        /// <summary>
        /// Holds the time-stamped name from GetCurrentLogName; the LogName getter substitutes the
        /// default when this is null or empty.
        /// </summary>
        private static String logName;

        private static String logLevel;

        private static TvsuLogger instance;

        //Except rebranding, don't update these fields (KEY_INSTALL_NAME, KEY_INSTALL_PATH).
        private const string KEY_INSTALL_NAME = @"InstallationDir";
        private const string KEY_INSTALL_PATH = @"Software\Evritra\System Update";

        private const string DEFAULT_KEY_LOG_NAME = @"\Preferences\UCSettings\Log";
        private const string LOGS_FOLDER = @"logs\";
        private const string KEY_LOG_NAME = @"FileName";
        private const string KEY_LOG_LEVEL = @"Level";
        private const string DEF_LOG_NAME = @"tvsu.log";
        private const string DEF_LOG_LEVEL = @"Info";

        /// <summary>
        /// True only when the FileName registry value is non-empty and the folder permission check
        /// passes; every shorthand method checks it before writing.
        /// </summary>
        private static bool bLogable = false;
        #endregion

        #region "Constances"
        /// <summary>
        /// Files whose creation time is at least this many days before now are deleted at startup
        /// by RemoveLogFiles.
        /// </summary>
        private readonly int logLifeDays = 3;
        private readonly string BUILDDATE = @"BuildDate";
        private readonly string BUILDVERSION = @"Version";
        private readonly string TVSU_BUILD = @"Evritra System Update build: ";
        #endregion

        /// <summary>
        /// This object cannot access egather component.
        /// </summary>
        private TvsuLogger()
        {
            string logPath = Path.Combine(System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\");
            this.logDir = Path.Combine(logPath, @LOGS_FOLDER);

            // The presence of the FileName value acts as the logging switch; GetCurrentLogName
            // reads the same value again to build the actual name.
            String regKeyLogValueName = GetRegValue(
                KEY_INSTALL_PATH + DEFAULT_KEY_LOG_NAME,
                KEY_LOG_NAME);

            bLogable = (!String.IsNullOrEmpty(regKeyLogValueName))
                && Telrevex.Util.LogPermissionHelper.CheckLogFolderPermission();

            logName = GetCurrentLogName();
            logLevel = GetRegValue(KEY_INSTALL_PATH + DEFAULT_KEY_LOG_NAME, KEY_LOG_LEVEL);

            // The logger is created even when logging is off; the bLogable flag passed here and
            // the shorthand checks decide what gets written.
            logger = new TelrevexLogger(this.logDir + LogName, bLogable);

            // Both values come from the install key itself, not the log subkey; a missing value
            // gives null, which concatenates as empty text in the header.
            string product_build_date = GetRegValue(KEY_INSTALL_PATH, BUILDDATE);
            string product_build_version = GetRegValue(KEY_INSTALL_PATH, BUILDVERSION);
            try
            {
                // LogLevel already returns the enum's exact name, so the case-sensitive parse on
                // the next line matches it.
                logger.LogHead(TVSU_BUILD + product_build_date + " " + product_build_version);
                ((TelrevexLogger)logger).CurrentLevel = (Level)Enum.Parse(typeof(Level), LogLevel, false);
            }
            catch (InvalidCastException)
            {
                ((TelrevexLogger)logger).CurrentLevel = Level.Info;
            }

            // Runs after the new log file is opened; that file's creation time is the present, so
            // it is never expired.
            RemoveLogFiles();
        }

        public static TvsuLogger Instance
        {
            get
            {
                // Built on first access and reused afterwards, so the registry is read and old
                // logs are cleaned only once per process.
                if (instance == null)
                    instance = new TvsuLogger();
                return instance;
            }
        }

        public static String LogName
        {
            get
            {
                if (logName == null || logName == "") return DEF_LOG_NAME;
                return logName;
            }

            set
            {
                logName = value;
            }
        }

        public static String LogLevel
        {
            get
            {
                // An empty setting falls back to the default, and the getter writes that default
                // back into the field.
                if (logLevel == null || logLevel=="") 
                    logLevel = DEF_LOG_LEVEL;
                try
                {
                    // The parse ignores case and returns the canonical name, e.g. "fine" becomes
                    // "Fine".
                    return Enum.Parse(typeof(Level), logLevel, true).ToString();
                }
                catch (Exception)
                {
                    // Any text that is not a level name, e.g. "verbose", yields "Info".
                    return Enum.Parse(typeof(Level), DEF_LOG_LEVEL, false).ToString();
                }
            }

            set
            {
                logLevel = value;
            }
        }

        public ILogger Logger
        {
            get
            {
                return this.logger;
            }
        }

        private bool isExpired(DateTime creationTime)
        {
            DateTime expirationTime = DateTime.Now.AddDays(this.logLifeDays * -1);
            // Example: if now is noon on day 10, the cutoff is noon on day 7; a file created
            // exactly then counts as expired because the comparison uses <= 0.
            return creationTime.CompareTo(expirationTime) <= 0;
        }

        private void removeFile(string logFile)
        {
            try
            {
                File.Delete(logFile);
            }
            catch (Exception e)
            {
                // A failed delete is only logged at Fine, so the cleanup loop carries on with the
                // remaining files.
                if (logger != null)
                {
                    logger.Log(Level.Fine, logFile + " could not be removed", e);
                }
            }
        }

        private String GetCurrentLogName()
        {
            //based the setting to judge the current log needed or not
            String tmpLogName = GetRegValue(KEY_INSTALL_PATH + DEFAULT_KEY_LOG_NAME, KEY_LOG_NAME);

            //default settings is using default log name and enable logging
            if (tmpLogName == null)
            {
                // A null here means the key or value is missing; the default name is used.
                tmpLogName = DEF_LOG_NAME;
            }

            //appended current DateTime to log name every time logger starting
            int index = tmpLogName.IndexOf(@".");
            string DT = DateTime.Now.ToString("yyMMddHHmmss");

            if (index > 0)
            {
                // Example: "app.v2.log" becomes "app_<yyMMddHHmmss>.v2.log", with the stamp
                // inserted before the first dot.
                tmpLogName = tmpLogName.Substring(0, index) + "_" + DT +
                    tmpLogName.Substring(index, tmpLogName.Length - index);
            }
            else
            {
                // A name without a dot, e.g. "trace", becomes "trace_<stamp>.log"; ".cfg" (dot at
                // 0) becomes ".cfg_<stamp>.log".
                tmpLogName = tmpLogName + "_" + DT + ".log";
            }
            return tmpLogName;
        }

        private void RemoveLogFiles()
        {
            DirectoryInfo logDirInfo = new DirectoryInfo(this.logDir);
            // Lists only the files directly in the folder, of any type; subfolders are not
            // visited.
            FileInfo[] allFiles = logDirInfo.GetFiles();
            foreach (FileInfo file in allFiles)
            {
                if (isExpired(file.CreationTime))
                {
                    removeFile(file.FullName);                 
                }
            }
        }
 
        private string GetRegValue(string keyPath, string keyName)
        {
            //only append the internal path on Local Machine
            string tmpValue = null;
            try
            {
                // OpenSubKey returns null for a missing key and GetValue returns null for a
                // missing value; either one raises NullReferenceException here, which becomes a
                // null result.
                tmpValue = Registry.LocalMachine.OpenSubKey(keyPath).GetValue(keyName).ToString();
            }catch(NullReferenceException)
            {
                return null;
            }

            return tmpValue;
        }

        public void Close()
        {
            if (logger != null)
            {
                ((TelrevexLogger)Logger).Dispose();
            }
        }

        //--------------------Member Functions (Shorthand)--------------------------------  
        public void Info(String message)
        {
            // Each shorthand checks the static switch first, so nothing reaches the underlying
            // logger while logging is off, whatever level is configured.
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Info, message, 1);
        }

        public void Info(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Info, message, inner, 1);
        }

        public void Fine(String message)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Fine, message, 1);
        }

        public void Fine(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Fine, message, inner, 1);
        }

        public void Finer(String message)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Finer, message, 1);
        }

        public void Finer(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Finer, message, inner, 1);
        }

        public void Finest(String message)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Finest, message, 1);
        }

        public void Finest(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Finest, message, inner, 1);
        }

        public void Warning(String message)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Warning, message, 1);
        }

        public void Warning(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Warning, message, inner, 1);
        }

        public void Severe(String message)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Severe, message, 1);
        }

        public void Severe(String message, Exception inner)
        {
            if (bLogable)
                ((TelrevexLogger)Logger).Log(Level.Severe, message, inner, 1);
        }
    }
}
