// Stands in for System.Management.ManagementClass (a WMI class, used to list its instances).
namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        private readonly string className;

        public ManagementClass(string path) : base(path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(WmiRepository.Query("SELECT * FROM " + className));
        }
    }
}
