// Stands in for PowerShell's RunspaceFactory.
namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration configuration)
        {
            return new Runspace(configuration);
        }
    }
}
