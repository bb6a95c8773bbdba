/*
 * Downloader contract: Initialize once with settings, logger, package domains, transfer tuning
 * passed as strings and a UNC authenticator; then download file beans, optionally reporting
 * progress, until Stop.
 */
using System;
using Telrevex.DataTypes;
using Telrevex.ConnectionSettings;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;


namespace Telrevex.FileDownloader
{
    public interface IGeneralDownloader
    {

        bool Initialize(IConnectionSettings isetting, ILogger logger, String[] pkgDomains, String httpsBlockSize, String httpsRetryLimit, String httpsRetryWaitTime, String httpsAgent, String localBlockSize, IUncAuthenticator iunc);

        bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate);

        bool Download(FileToDownloadBean bean);

        void Stop();
    }
}
