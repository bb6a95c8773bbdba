// Stands in for System.Management.ObjectQuery (a WQL query text).
namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }
}
