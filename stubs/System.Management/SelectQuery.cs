// Stands in for System.Management.SelectQuery (a WQL SELECT text).
namespace System.Management
{
    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string query) : base(query)
        {
        }
    }
}
