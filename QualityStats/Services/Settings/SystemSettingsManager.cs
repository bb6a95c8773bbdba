using Evritra.Tools.Logging;
using QualityStats.Services.Settings;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;

namespace QualityStats.Services.Settings
{
    internal sealed class SystemSettingsManager : ISystemSettingsManager
    {
        private const string SettingsFileName = "Settings.xml";
        private const string SettingsGuid = "4C979090-880A-4BE3-990A-375B6A8AC7B9";

        private readonly string _qualityStatsSettingsFile;
        private QualityStatsSystemSettings _settings;
        private static Mutex _SettingsLock;



        public SystemSettingsManager(string appName, string qualityStatsDataFolder)
        {
            Boolean createdNew = false;
            MutexSecurity mSec = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mSec.AddAccessRule(rule);
            _SettingsLock = new Mutex(false, SettingsGuid + "-" + appName, out createdNew, mSec);

            if (String.IsNullOrEmpty(qualityStatsDataFolder))
                throw new ArgumentNullException(qualityStatsDataFolder);

            _qualityStatsSettingsFile = Path.Combine(qualityStatsDataFolder, SettingsFileName);
        }

        public UInt32 NumberofDaysBetweenSubscriptionFileDownloads
        {
            // Sometimes our settings file is corrupted by other applications.  Main cause of this is the use of Services.  We can't use Mutex objects
            // when kernel session =0 in a service.  If Service and app running at same time corruption can occur.  Use this service to clean our the
            // illegal charaters.
            get
            {
                if (_settings == null)
                    LoadSettings();

                UInt32.TryParse(_settings.NumberofDaysBetweenSubscriptionFileDownloads, out UInt32 days);

                return days;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.NumberofDaysBetweenSubscriptionFileDownloads = value.ToString();
                SaveSettings();
            }
        }

        public DateTime SubscriptionFileLastModified
        {
            // Sometimes our settings file is corrupted by other applications.  Main cause of this is the use of Services.  We can't use Mutex objects
            // when kernel session =0 in a service.  If Service and app running at same time corruption can occur.  Use this service to clean our the
            // illegal charaters.
            get
            {
                DateTime date = DateTime.MinValue;

                if (_settings == null)
                    LoadSettings();

                DateTime.TryParse(_settings.SubscriptionFileLastModified, out date);

                return date;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();
                _settings.SubscriptionFileLastModified = value.ToString();
                SaveSettings();
            }
        }

        public DateTime SubscriptionFileLastChecked
        {
            // Sometimes our settings file is corrupted by other applications.  Main cause of this is the use of Services.  We can't use Mutex objects
            // when kernel session =0 in a service.  If Service and app running at same time corruption can occur.  Use this service to clean our the
            // illegal charaters.
            get
            {
                DateTime date = DateTime.MinValue;

                if (_settings == null)
                    LoadSettings();

                DateTime.TryParse(_settings.SubscriptionFileLastChecked, out date);

                return date;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();
                _settings.SubscriptionFileLastChecked = value.ToString();
                SaveSettings();
            }
        }

        private Stream CleanedStream(Stream dirtyStream)
        {
            MemoryStream mStream = null;

            string cleanedContent = String.Empty;
            if (dirtyStream.Length < 10000)
            {
                mStream = new MemoryStream();
                StreamWriter writer = new StreamWriter(mStream);
                using (var reader = new StreamReader(dirtyStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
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
            _settings = new QualityStatsSystemSettings();          // In event of failure, don't allow null access.

            StreamReader reader = null;
            Boolean locked = false;

            try
            {
                if (File.Exists(_qualityStatsSettingsFile))
                {
                    _SettingsLock.WaitOne();
                    locked = true;
                    var serializer = new XmlSerializer(typeof(QualityStatsSystemSettings));
                    reader = new StreamReader(_qualityStatsSettingsFile);
                    Stream cleanedStream = CleanedStream(reader.BaseStream);
                    if (cleanedStream != null)
                    {
                        _settings = (QualityStatsSystemSettings) serializer.Deserialize(cleanedStream);
                    }
                    success = true;
                    _SettingsLock.ReleaseMutex();
                    locked = false;
                }

                if (_settings == null)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialize settings XML file, possible corruption");
                    _settings = new QualityStatsSystemSettings();
                }
                    
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in LoadSettings: {0}", e.Message);
            }
            finally
            {
                reader?.Close();
                if (locked)
                    _SettingsLock.ReleaseMutex();
            }

            return success;
        }

        // Save to XML.
        private Boolean SaveSettings()
        {
            Boolean success = false;
            Boolean locked = false;

            try
            {
                if (_settings != null)
                {
                    _SettingsLock.WaitOne();
                    locked = true;
                    var serializer = new XmlSerializer(typeof(QualityStatsSystemSettings));
                    // Open the stream and serialize the object into the file.
                    using (TextWriter writer = new StreamWriter(_qualityStatsSettingsFile))
                    {
                        serializer.Serialize(writer, _settings);
                    }
                    _SettingsLock.ReleaseMutex();
                    locked = false;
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
                if (locked)
                    _SettingsLock.ReleaseMutex();
            }

            return success;
        }
    }
}
