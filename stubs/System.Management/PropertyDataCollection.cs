// Stands in for System.Management.PropertyDataCollection (a WMI object's properties, names case-insensitive).
using System.Collections.Generic;

namespace System.Management
{
    public class PropertyDataCollection
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        internal void Add(string name, object value)
        {
            items.Add(new PropertyData(name, value));
        }

        internal List<PropertyData> Items
        {
            get { return items; }
        }

        public PropertyData this[string name]
        {
            get
            {
                foreach (PropertyData p in items)
                {
                    if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return p;
                    }
                }
                throw new ManagementException("Not found");
            }
        }
    }
}
