// Stands in for the vendor library Evritra.Tools.InternetAccess: tells whether a network connection is up.
using System.Net.NetworkInformation;

namespace Evritra.Tools.InternetAccess
{
    public static class ToolsInet
    {
        public static bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
