/*
 * Loads key/value settings from a subscription XML file into a static dictionary. InitSettings
 * first puts the file at a fixed app-data path, either by copying one found in the install
 * directory or by downloading it. It then parses the file, but only if XMLFileValidator reports it
 * as TRUSTED. GetSetting reads from the shared dictionary, so it returns empty strings until a
 * parse has succeeded. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tvsu.Environment;
using Telrevex;
using Evritra.CertificateValidation;
using Tvsu.Util.Log;
using Tvsu.FileDownloader;
using Telrevex.FileDownloader;
namespace Tvsu.Util
{
    public class SubscriptionFile
    {
        /// <summary>
        /// Changed only by ParseSubscription, which clears it only after a successful deserialize,
        /// so a failed or untrusted parse leaves the earlier settings in place.
        /// </summary>
        private static Dictionary<string, string> settings = new Dictionary<string, string>();
        private static string destinationSubscription = EnvironmentManager.GetAppDataFolder() + "sessionSE\\systemupdatesubscription.xml";
        private static TvsuLogger tvsuLogger = TvsuLogger.Instance;

        public static bool InitSettings()
        {
            bool result = false;
            try
            {
                result = DownloadSubscription();
                // Parsing is skipped when the copy or download failed, and result then stays
                // false.
                if (result && File.Exists(destinationSubscription))
                {
                    result = ParseSubscription(destinationSubscription);

                }
            }
            catch (Exception e)
            {
                tvsuLogger.Info("Init settings from subscription got exception:" + e.Message);
            }
            return result;
        }

        public static String GetSetting(String settingName)
        {
            string value = string.Empty;
            try
            {
                if (settings != null)
                {
                    // A missing or null key throws; the exception is caught and logged, and the
                    // caller gets an empty string.
                    value = settings[settingName];
                }
            }
            catch (System.Exception e)
            {
                tvsuLogger.Info(string.Format("got exception when try to get {0} setting, exception is {1}", settingName, e.Message));
            }
            return value;
        }

        private static bool DownloadSubscription()
        {
            bool downloadSucess = false;
            // The old copy is removed first, so the existence check in InitSettings reflects only
            // this run.
            File.Delete(destinationSubscription);
            string testSubscriptionPath = EnvironmentManager.InstallDirectory + "systemupdatesubscription.xml";
            // A file in the install directory takes the place of the download and is copied over
            // the destination.
            if (File.Exists(testSubscriptionPath))
            {
                tvsuLogger.Info("Found test subscription file" );
                System.IO.File.Copy(testSubscriptionPath, destinationSubscription, true);
                if (File.Exists(destinationSubscription))
                {
                    downloadSucess = true;
                }
            }
            else
            {
				
	            FileToDownloadBean f = new FileToDownloadBean();
                try
                {
                    f.ServerPath = "https://download.vendor.example/pccbbs/thinkvantage_en/metroapps/systemupdate/systemupdatesubscription.xml";
                    f.LocalPath = destinationSubscription;
                    if (System.IO.File.Exists(f.LocalPath))
                    {
                        System.IO.File.Delete(f.LocalPath);
                    }
                 
                    GeneralDownloader download = new GeneralDownloader();
                    download.Download(f);

                    // Success is judged only by the status not being Fail; any other status counts
                    // as downloaded.
                    if (f.Status != DownloadStatus.Fail)
                    {
                        tvsuLogger.Info("Download Subscription file successful");
                        downloadSucess = true;
                    }
                }
                catch (Exception e)
                {
                    tvsuLogger.Info("Download Subscription file fail, exception:" + e.Message);
                }
            }
            return downloadSucess;
        }

        private static bool ParseSubscription(string filePath)
        {
            bool parseSucess = false;
            try
            {
                // Any status other than TRUSTED is logged, and the method returns false without
                // reading the file.
                TrustStatus status = (new XMLFileValidator()).GetTrustStatus(filePath);
                if (status == TrustStatus.TRUSTED)
                {
                    XmlSerializer ser = new XmlSerializer(typeof(SystemUpdateSubscription));
                    FileStream sr = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    SystemUpdateSubscription result = (SystemUpdateSubscription)ser.Deserialize(sr);
                    if (result != null && result.settings != null)
                    {
                        settings.Clear();
                        foreach (Setting s in result.settings)
                        {
                            // Duplicate keys keep their first value; later entries with the same
                            // key are skipped.
                            if (!settings.Keys.Contains(s.Key))
                                settings.Add(s.Key, s.Value);
                        }
                        parseSucess = true;
                    }
                    sr.Close();
                }
                else
                {
                    tvsuLogger.Info("Validate subscription file failed, Status is:" + status.ToString());
                }
            }
            catch (Exception e)
            {
                tvsuLogger.Info("Parse subscription file exception:" + e.Message);
            }
            return parseSucess;
        }

    }
}
