// Stands in for PowerShell's Command: a cmdlet name with its parameters.
namespace System.Management.Automation.Runspaces
{
    public class Command
    {
        private readonly string commandText;
        private readonly CommandParameterCollection parameters = new CommandParameterCollection();

        public Command(string command)
        {
            commandText = command;
        }

        public string CommandText
        {
            get { return commandText; }
        }

        public CommandParameterCollection Parameters
        {
            get { return parameters; }
        }
    }
}
