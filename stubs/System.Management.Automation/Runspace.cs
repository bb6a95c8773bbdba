// Stands in for PowerShell's Runspace: the host in which pipelines run; it must be open to create one.
namespace System.Management.Automation.Runspaces
{
    public class Runspace
    {
        private readonly RunspaceConfiguration configuration;
        private bool opened;

        internal Runspace(RunspaceConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void Open()
        {
            opened = true;
        }

        public void Close()
        {
            opened = false;
        }

        public Pipeline CreatePipeline()
        {
            if (!opened)
                throw new InvalidOperationException("The runspace is not open.");
            return new Pipeline();
        }
    }
}
