// Stands in for PowerShell's CommandCollection: the commands of a pipeline.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class CommandCollection : Collection<Command>
    {
    }
}
