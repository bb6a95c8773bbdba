// Stands in for System.Management.ManagementScope; every scope reads the same instance file.
namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }
}
