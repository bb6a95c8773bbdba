// Stands in for System.Management.ManagementObjectSearcher (runs a WQL query against the stand-in host).
namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query.QueryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiRepository.Query(query));
        }

        public void Dispose()
        {
        }
    }
}
