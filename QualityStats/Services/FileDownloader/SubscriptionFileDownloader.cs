namespace QualityStats.Services.FileDownloader
{
    using System;
    using System.Net;
    using System.Xml;
    using Evritra.CertificateValidation;
    using Evritra.Tools.InternetAccess;
    using Evritra.Tools.Logging;
    using IO = System.IO;

    /// <summary>
    /// Class used to retrieve a subscription file from serve, validate it, etc.
    /// </summary>
    public sealed class SubscriptionFileDownloader
    {
        private static readonly string QualityStatsRegKey = @"HKEY_LOCAL_MACHINE\Software\Evritra\QualityStats";
        private static readonly string QualityStatsTestValue = "QSTest";

        /// <summary>
        /// Returns True if we've attempted to download file within minDaysBetweenFileDownload
        /// </summary>
        /// <param name="MinDaysBetweenFileDownloads">The minimum days between file downloads.</param>
        /// <param name="lastAttempt">The last attempt.</param>
        /// <returns>
        /// Return true if attempted within MinDaysBetweenFileDownload, otherwise false.
        /// </returns>
        public static bool HaveWeAttemptedToDownloadTheFile(uint MinDaysBetweenFileDownloads, ref DateTime lastAttempt)
        {
            bool result = true;
            if ((uint)(DateTime.Now.Date - lastAttempt.Date).Days > MinDaysBetweenFileDownloads)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Checks to see if the file is trusted
        /// </summary>
        /// <param name="subscriptionFile">File to check</param>
        /// <param name="missingFileIsTrusted">If the file does not exist, return true if missingFileIsTrusted
        ///  is true otherwise return false</param>
        /// <returns>True if file is trusted</returns>
        public static bool IsFileTrusted(string subscriptionFile, bool missingFileIsTrusted)
        {
            bool trusted = missingFileIsTrusted;
            if (IO.File.Exists(subscriptionFile))
            {
                trusted = (new XMLFileValidator().GetTrustStatus(subscriptionFile) == TrustStatus.Valid);
            }

            return trusted;
        }

        /// <summary>
        /// Checks to see if the XML file is trusted
        /// </summary>
        /// <param name="subscriptionFile">File to check</param>
        /// <returns>True if file is trusted</returns>
        public static bool IsFileTrusted(XmlDocument subscriptionFile)
        {
            bool trusted = false;

            try
            {
                trusted = (new XMLFileValidator().GetTrustStatus(subscriptionFile) == TrustStatus.Valid);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.IsFileTrusted:", e.Message);
            }

            return trusted;
        }

        /// <summary>
        /// 1. Is there internet access?
        /// 2. Download the file from url
        /// 3. Check that it is trusted and save it to the subscription folder
        /// </summary>
        /// <param name="subscriptionFileUrl">string URL for XML subscription file</param>
        /// <param name="subscriptionFolder">The subscription folder.</param>
        /// <param name="xmlFileName">Name of the XML file.</param>
        /// <param name="lastModifiedDate">Contains the last modified date reported by the calling code, and will get the new last
        /// modified date from the subscription XML file.</param>
        /// <param name="notFoundOK">If true, a 404 error will be handled as though it were successful download. </param>
        /// <returns>Status of Request</returns>
        public static DownloadSubscriptionFileResult DownloadFile(string subscriptionFileUrl, string subscriptionFolder, string xmlFileName, ref DateTime lastModifiedDate, bool notFoundOK = false)
        {
            DownloadSubscriptionFileResult result = DownloadSubscriptionFileResult.Success;

            try
            {
                if (ToolsInet.IsInternetAvailable())
                {
                    Uri uri = null;
                    FileDownloadHttp fileDownReq = new FileDownloadHttp(null);
                    FileDownloadInfoHttp fileDownResp = null;

                    DateTime lastModifiedDateTemp = lastModifiedDate;
                    uri = new Uri(subscriptionFileUrl);

                    Logger.Log(Logger.LogSeverity.Information, "Subscription File information: Uri = {0}, Last Modified Date = {1}", uri, lastModifiedDateTemp);
                    XmlDocument downloadedDocument;
                    fileDownResp = fileDownReq.DownloadFile(uri, lastModifiedDateTemp, out downloadedDocument, notFoundOK);
                    if (fileDownResp.HttpStatus == HttpStatusCode.OK)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "XML File downloaded");
                        if (IsFileTrusted(downloadedDocument))
                        {
                            Logger.Log(Logger.LogSeverity.Information, "XML File trusted");
                            lastModifiedDate = fileDownResp.DateLastModified.Value;
                            result = WriteNewSubscriptionFile(downloadedDocument, subscriptionFolder, xmlFileName);
                        }
                        else
                        {
                            Logger.Log(Logger.LogSeverity.Information, "Downloaded File {0} not trusted", subscriptionFileUrl);
                            result = DownloadSubscriptionFileResult.Untrusted;
                        }
                    }
                    else if (fileDownResp.HttpStatus == HttpStatusCode.NotModified)
                    {
                        result = DownloadSubscriptionFileResult.NotModified;
                    }
                    else if (fileDownResp.HttpStatus == HttpStatusCode.NotFound)
                    {
                        result = DownloadSubscriptionFileResult.NotFound;
                    }
                    else
                    {
                        string status = "null";

                        if (fileDownResp.HttpStatus.HasValue)
                        {
                            status = fileDownResp.HttpStatus.ToString();
                            result = DownloadSubscriptionFileResult.Failed;
                        }
                        else
                        {
                            result = DownloadSubscriptionFileResult.ServerCannotBeFound;
                        }

                        Logger.Log(Logger.LogSeverity.Information, "Http Status was {0}", status);
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Internet not available");
                    result = DownloadSubscriptionFileResult.ServerCannotBeFound;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.DownloadSubscriptionFile:", e.Message);
                result = DownloadSubscriptionFileResult.Failed;
            }

            return result;
        }

        /// <summary>
        /// Writes a new subscription file to disk
        /// </summary>
        /// <param name="xmlDoc">XML Document to write</param>
        /// <param name="subscriptionFolder">The subscription folder.</param>
        /// <param name="xmlFileName">Name of the XML file.</param>
        /// <returns>Status of the write</returns>
        private static DownloadSubscriptionFileResult WriteNewSubscriptionFile(XmlDocument xmlDoc, string subscriptionFolder, string xmlFileName)
        {
            DownloadSubscriptionFileResult result = DownloadSubscriptionFileResult.Success;

            try
            {
                string subscriptionFile = IO.Path.Combine(subscriptionFolder, xmlFileName);

                // remove existing hidden file; otherwise the new value will overwrite but will retain the existing file attribute(i.e. - hidden)
                try
                {
                    if (IO.File.Exists(subscriptionFile))
                    {
                        IO.File.Delete(subscriptionFile);
                    }
                }
                catch
                {
                    // normal delete will fail for read-only files
                    IO.FileAttributes origAttributes = IO.File.GetAttributes(subscriptionFile);

                    // clear hidden and read-only attributes
                    IO.File.SetAttributes(subscriptionFile, RemoveAttribute(RemoveAttribute(origAttributes, IO.FileAttributes.Hidden), IO.FileAttributes.ReadOnly));

                    // retry delete
                    IO.File.Delete(subscriptionFile);
                }

                // persist downloaded data as a new local file now
                xmlDoc.Save(subscriptionFile);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.WriteNewSubscriptionFile:", e.Message);
                result = DownloadSubscriptionFileResult.Failed;
            }

            return result;
        }

        /// <summary>
        /// Removes the attribute.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="attributesToRemove">The attributes to remove.</param>
        /// <returns>return the new file attributes after removing the attribute.</returns>
        private static IO.FileAttributes RemoveAttribute(IO.FileAttributes attributes, IO.FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        public static bool UseDevelopmentServer()
        {
            bool useDevelopment = false;
            object testValue = Microsoft.Win32.Registry.GetValue(QualityStatsRegKey, QualityStatsTestValue, 0);
            if (testValue != null)
            {
                int? testSetting = testValue as int?;
                if (testSetting.HasValue && testSetting.Value == 1)
                {
                    useDevelopment = true;
                }
            }

            return useDevelopment;
        }
    }
}
