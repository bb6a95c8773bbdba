using System;

namespace Tvsu.Service.Common.CommandExecutor
{
    /// <summary>
    /// A command line for the service to run ("/execute exe /arguments ... /directory ... /type ..."),
    /// the base of the launcher's ClientExecutor.
    /// </summary>
    public abstract class Executor
    {
        protected Executor(string command)
        {
        }
    }
}
