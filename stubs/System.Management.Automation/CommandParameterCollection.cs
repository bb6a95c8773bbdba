// Stands in for PowerShell's CommandParameterCollection: named parameters of a command.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public class CommandParameterCollection
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, object value)
        {
            parameters[name] = value;
        }

        internal object this[string name]
        {
            get
            {
                object value;
                return parameters.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
