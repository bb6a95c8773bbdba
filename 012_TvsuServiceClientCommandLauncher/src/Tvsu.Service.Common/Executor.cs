using System;

namespace Tvsu.Service.Common.CommandExecutor
{
    /// <summary>
    /// A command line for the service to run ("/execute exe /arguments ... /directory ... /type ..."),
    /// the base of the launcher's ClientExecutor.
    /// </summary>
    public abstract class Executor
    {
        private readonly string command;

        protected Executor(string command)
        {
            this.command = command;
        }

        public override string ToString()
        {
            return (command == null ? String.Empty : command);
        }
    }
}
