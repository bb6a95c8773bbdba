namespace Evritra.TELREVEX.IA.XML
{
	/// <summary>
	/// Summary description for XMLCHK.
	/// </summary>
	public class XMLCHK
	{
		private string strSectionName;
		private string strTableName;
		private string strCHK;

		/// <summary>
		/// Fields start as empty strings rather than null, but the setters below store any value
		/// unchecked, null included.
		/// </summary>
		public XMLCHK()
		{
			strSectionName="";
			strTableName="";
			strCHK="";
		}

		/// <summary>
		/// 段的名称
		/// </summary>
		public string SectionName
		{
			get{return strSectionName;}
			set{strSectionName=value;}
		}

		/// <summary>
		/// 表的名称
		/// </summary>
		public string TableName
		{
			get{return strTableName;}
			set{strTableName=value;}
		}

		/// <summary>
		/// 此段落此表的CHK值
		/// </summary>
		public string CHK
		{
			get{return strCHK;}
			set{strCHK=value;}
		}
	}
}
