// Stands in for the vendor's SocksSSLConnector: progress callback of SocksConnector.SocksWebResponse.
namespace SocksSSLConnector
{
    public delegate void socksDownloadingDelegate(long downloadedSize);
}
