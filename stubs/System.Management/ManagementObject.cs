// Stands in for System.Management.ManagementObject (a WMI instance, or one bound by its path "Class.Key='v'").
namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        private readonly string path;

        internal ManagementObject() : base(null)
        {
        }

        public ManagementObject(string path) : base(null)
        {
            this.path = path;
        }

        public void Get()
        {
            CopyFrom(WmiRepository.GetByPath(path));
        }
    }
}
