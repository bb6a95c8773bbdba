// Stands in for System.Management.ManagementBaseObject (a WMI object's class name and properties).
namespace System.Management
{
    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className)
        {
            ClassName = className;
            Properties = new PropertyDataCollection();
        }

        internal string ClassName { get; set; }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }

        internal void CopyFrom(ManagementBaseObject other)
        {
            ClassName = other.ClassName;
            Properties = other.Properties;
        }
    }
}
