// Stands in for the vendor library Evritra.Tools.InternetAccess: conditional (If-Modified-Since) HTTP GET of an XML file.
using System;
using System.Net;
using System.Xml;
using Evritra.Tools.Logging;

namespace Evritra.Tools.InternetAccess
{
    public class FileDownloadHttp
    {
        private readonly IWebProxy _proxy;

        /// <param name="proxy">Proxy to go through; null connects directly.</param>
        public FileDownloadHttp(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        public FileDownloadInfoHttp DownloadFile(Uri uri, DateTime ifModifiedSince, out XmlDocument document, bool notFoundOK)
        {
            var info = new FileDownloadInfoHttp();
            document = null;
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = _proxy;
            if (ifModifiedSince > DateTime.MinValue)
                request.IfModifiedSince = ifModifiedSince;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    info.HttpStatus = response.StatusCode;
                    info.DateLastModified = response.LastModified;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                        document.Load(response.GetResponseStream());
                    }
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    info.HttpStatus = response.StatusCode;
                    response.Close();
                }
                if (info.HttpStatus != HttpStatusCode.NotModified && !(notFoundOK && info.HttpStatus == HttpStatusCode.NotFound))
                    Logger.Log(Logger.LogSeverity.Information, "Download of {0} failed: {1}", uri, e.Message);
            }
            return info;
        }
    }
}
