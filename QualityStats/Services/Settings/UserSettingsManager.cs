/*
 * Keeps one user's opt-in choice and session details in an XML file in the given data folder.
 * Every property getter and setter first calls LoadSettings while the in-memory copy is null, and
 * every setter then calls SaveSettings, which rewrites the whole file. File reads and writes are
 * serialized across processes by a named mutex built from a fixed GUID and the app name. Before
 * deserializing, CleanedStream strips characters that XML forbids, and a failed load leaves a
 * default settings object in place.
 */
using Evritra.Tools.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;

namespace QualityStats.Services.Settings
{
    internal class UserSettingsManager : IUserSettingsManager
    {
        private const string SettingsFileName = "UserSettings.xml";
        private const string SettingsGuid = "D3D67351-3DA3-44B3-BF19-0C21908F827B";

        private readonly string _qualityStatsSettingsFile;
        private readonly string _qualityStatsSettingsFolder;
              
        /// <summary>
        /// Null until the first property access; LoadSettings never leaves it null, so property
        /// bodies can dereference it after their load check.
        /// </summary>
        private QualityStatsUserSettings _settings;
        
        private static Mutex _SettingsLock;

        public bool UserOptedIn
        {
            get
            {
                // Starts true so that a missing or empty stored value counts as opted in. A stored
                // value that Boolean.TryParse rejects sets this to false instead: "True" gives
                // true, "" gives true, "yes" gives false.
                Boolean userOptedIn = true;

                if (_settings == null)
                    LoadSettings();

                String userOptIn = _settings.UserOptedIn;
                if (!String.IsNullOrEmpty(userOptIn))
                    Boolean.TryParse(userOptIn, out userOptedIn);

                return userOptedIn;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.UserOptedIn = value.ToString();
                SaveSettings();
            }
        }
 
        public String SessionID
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                return _settings.SessionInformation.SessionID;

            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.SessionID = value;
                SaveSettings();
            }
        }

        public String SessionCreated
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                return _settings.SessionInformation.SessionCreated;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.SessionCreated = value;
                SaveSettings();
            }
        }

        public String LastEventLogged
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                return _settings.SessionInformation.LastEventLogged;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.LastEventLogged = value;
                SaveSettings();
            }
        }
        public UserSettingsManager(string appName, string qualityStatsDataFolder)
        {
            Boolean createdNew = false;
            MutexSecurity mSec = new MutexSecurity();
            // Grants the World SID full control so processes running under other accounts can open
            // and wait on the same named mutex.
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mSec.AddAccessRule(rule);
            _SettingsLock = new Mutex(false, SettingsGuid + "-" + appName, out createdNew, mSec);
            
            if (String.IsNullOrEmpty(qualityStatsDataFolder))
                throw new ArgumentNullException(qualityStatsDataFolder);
       
            _qualityStatsSettingsFolder = qualityStatsDataFolder;
            _qualityStatsSettingsFile = Path.Combine(qualityStatsDataFolder, SettingsFileName);
        }

        private Stream CleanedStream(Stream dirtyStream)
        {
            MemoryStream mStream = null;

            string cleanedContent = String.Empty;
            // Files of 10000 bytes or more are not cleaned and the method returns null, which
            // makes LoadSettings skip deserialization and keep the default settings while still
            // reporting success.
            if (dirtyStream.Length < 10000)
            {
                mStream = new MemoryStream();
                StreamWriter writer = new StreamWriter(mStream);
                using (var reader = new StreamReader(dirtyStream))
                {
                    string line;
                    // Lines are concatenated with no separator, so line breaks are dropped and
                    // text that spanned lines comes back joined.
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Keeps only characters that XmlConvert.IsXmlChar accepts, so control
                        // characters that would make XmlSerializer throw are removed.
                        char[] validChars = line.Where(ch => System.Xml.XmlConvert.IsXmlChar(ch)).ToArray();
                        cleanedContent += new string(validChars);                       
                    }
                }
                writer.Write(cleanedContent);
                writer.Flush();
                mStream.Position = 0;
            }

            return mStream;
        }

        // Load from XML.
        private Boolean LoadSettings()
        {
            Boolean success = false;
            // Assigned before anything can fail, so after any exception the properties still see
            // an object with default values.
            _settings = new QualityStatsUserSettings();          // In event of failure, don't allow null access.

            StreamReader reader = null;
            Boolean lockTaken = false;

            try
            {
                if(File.Exists(_qualityStatsSettingsFile))
                {
                    // Taken only when the file exists; WaitOne with no timeout blocks until no
                    // other holder of the same named mutex is in a load or save.
                    lockTaken = _SettingsLock.WaitOne();
                    var serializer = new XmlSerializer(typeof(QualityStatsUserSettings));
                    reader = new StreamReader(_qualityStatsSettingsFile);
                    Stream cleanedStream = CleanedStream(reader.BaseStream);
                    if (cleanedStream != null)
                    {
                        _settings = (QualityStatsUserSettings)serializer.Deserialize(cleanedStream);
                    }
                    success = true;
                    _SettingsLock.ReleaseMutex();
                    lockTaken = false;
                }

                // Covers a null result from the deserializer; an exception from Deserialize goes
                // to the catch instead, with the default object assigned at the start still in
                // place.
                if (_settings == null)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialize settings XML file, possible corruption");
                    _settings = new QualityStatsUserSettings();
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in LoadSettings: {0}", e.Message);
            }
           finally
            {
                reader?.Close();
                // Releases the mutex only when an exception escaped between WaitOne and the normal
                // release, because lockTaken is cleared right after that release.
                if (lockTaken)
                    _SettingsLock.ReleaseMutex();
            }

            return success;
        }

        // Save to XML.
        private Boolean SaveSettings()
        {
            Boolean success = false;
            Boolean lockTaken = false;

            try
            {
                if (_settings != null)
                {                   
                    lockTaken = _SettingsLock.WaitOne();
                    // CreateDirectory does nothing when the folder already exists, so the first
                    // save works even when the folder does not exist yet.
                    System.IO.Directory.CreateDirectory(_qualityStatsSettingsFolder);
                    var serializer = new XmlSerializer(typeof(QualityStatsUserSettings));
                    // Open the stream and serialize the object into the file.
                    using (TextWriter writer = new StreamWriter(_qualityStatsSettingsFile))
                    {
                        // The StreamWriter truncates the existing file, so every save replaces the
                        // whole document with the current in-memory settings, including values
                        // changed through other setters.
                        serializer.Serialize(writer, _settings);
                    }
                    _SettingsLock.ReleaseMutex();
                    lockTaken = false;
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "settings object null");
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Thrown: {0}", e.Message);
            }
            finally
            {
                if (lockTaken)
                    _SettingsLock.ReleaseMutex();
            }

            return success;
        }
    }
}
