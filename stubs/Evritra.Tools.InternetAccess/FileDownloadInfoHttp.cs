// Stands in for the vendor library Evritra.Tools.InternetAccess: the outcome of an HTTP file download.
using System;
using System.Net;

namespace Evritra.Tools.InternetAccess
{
    public class FileDownloadInfoHttp
    {
        /// <summary>Status the server answered with; null when no server answered.</summary>
        public HttpStatusCode? HttpStatus { get; set; }

        /// <summary>The Last-Modified date of the downloaded file.</summary>
        public DateTime? DateLastModified { get; set; }
    }
}
