// Stands in for System.Management.ConnectionOptions; the stand-in host needs no credentials.
namespace System.Management
{
    public class ConnectionOptions
    {
    }
}
