// Stands in for System.Management.ManagementException (a failed WMI call).
namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
