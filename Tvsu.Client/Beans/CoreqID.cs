using System;
using Telrevex.Util;
using Tvsu.Beans;

namespace Tvsu.Beans
{
	/// <summary>
	/// Summary description for CoreqID.
	/// </summary>
	[Serializable()]
	public class CoreqID
	{
		public CoreqID()
		{}
	} // end of class
}
