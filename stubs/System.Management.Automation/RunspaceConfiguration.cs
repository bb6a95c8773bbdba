// Stands in for PowerShell's RunspaceConfiguration: the default configuration of a runspace.
namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }
    }
}
