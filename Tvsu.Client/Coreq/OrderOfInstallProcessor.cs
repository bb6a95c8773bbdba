using Telrevex.Util.Log; 
using Tvsu.Util.Log; 
using Tvsu.Beans;  

namespace  Tvsu.Coreq 
{
	/// <summary>
	/// Summary description for OrderOfInstallProcessor.
	/// </summary>
	public class OrderOfInstallProcessor : CoreqProcessor
	{
	
		/// <summary>
		/// Only delegates, so the resulting order is whatever CoreqProcessor produces.
		/// </summary>
		protected override Update[] ProcessUpdatesImplementation(
			Update[] updates)
		{
			return base.ProcessUpdatesImplementation(updates);
		} // end of method
	

		private static TvsuLogger tvsuLog = TvsuLogger.Instance;

	} // end of class
}
