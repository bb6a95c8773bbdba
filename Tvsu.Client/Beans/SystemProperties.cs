/*
 * Holds three strings, Os, OsLanguage and Mtm, as plain get/set properties with no checks; each is
 * null until set.
 */
namespace Tvsu.Beans
{
	/// <summary>
	/// Summary description for SystemProperties.
	/// </summary>
	public class SystemProperties
	{
		#region data members
		private string os,osLanguage, mtm;
		#endregion 
		
		public SystemProperties()
		{
		}

		#region Properties
		public string Os
		{
			get{return os;}
			set{os=value;}
		}

		public string OsLanguage
		{
			get{return osLanguage;}
			set{osLanguage=value;}
		}

		public string Mtm
		{
			get{return mtm;}
			set{mtm=value;}
		}
		#endregion
	}
}
