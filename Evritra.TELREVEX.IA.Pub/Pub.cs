/*
 * Shared constants for node names, list-view column titles and system types, plus static helpers
 * for paths, timestamped names, text padding and an ordering lookup in XML. The date and time
 * parsers expect a file name whose last two underscore-separated parts begin with yyyyMMdd and
 * HHmmss; they have no try, so a malformed name throws. GetOrderByItemNames reads the file named
 * by the "OrderByItemFileName" app setting. It calls GetResource first, which sets both cultures
 * of the current thread from the "Culture" setting, so the formats used later on that thread
 * depend on that call.
 */
using System;
using System.Xml;
using System.Resources;
using System.Threading;
using System.Reflection;
using System.Configuration;
using System.Text;
using System.Collections;
using Microsoft.Win32;

namespace Evritra.TELREVEX.IA.Pub
{
	/// <summary>
	/// Determine system display language
	/// </summary>
	public class Public
	{
		public const string METADATA_NODE_NAME_META = "META";
		public const string METADATA_NODE_NAME_SECTION = "SECTION";
		public const string METADATA_NODE_NAME_TABLE = "TABLE";
		public const string METADATA_NODE_NAME_ITEM = "ITEM";
		public const string METADATA_NODE_NAME_CHK = "CHK";
		public const string METADATA_NODE_NAME_ROW = "ROW";

		public const string PRINT_NODE_NAME_SECTION = "Section";
		public const string PRINT_NODE_NAME_TABLE = "Table";
		public const string PRINT_NODE_NAME_ITEM = "Item";
		public const string PRINT_NODE_NAME_ROW = "Row";

		public const string LEVEL_NODE_NAME_LEVEL = "LEVEL";
		public const string LEVEL_NODE_NAME_SECTION = "SECTION";

		public const string CCD_NODE_NAME_CCD_NAME = "CCD_NAME";
		public const string CCD_NODE_NAME_FILE = "FILE";

		public const string OUTPUT_FILE_ROOT_NODE_NAME = "GATHERED_DATA";

		public const string LISTVIEW_COLUMN_TITLE_FIRST_COLUMN = "";
		public const string LISTVIEW_COLUMN_TITLE_NAME = "Name";
		public const string LISTVIEW_COLUMN_TITLE_VALUE = "Value";
		public const string LISTVIEW_COLUMN_TITLE_BASELINE_VALUE = "Baseline Value";

		public const string SYSTEM_TYPE_THINK = "Think";
		public const string SYSTEM_TYPE_TURIN = "Turin";

		public const string CULTURE_NAME_ZH_CN = "zh-CN";

		/// <summary>
		/// 获取当前Culture名称
		/// </summary>
		/// <returns></returns>
		public static string GetCultureName()
		{
			// The result is a fixed string and does not depend on the thread's culture.
			return "EN_US";
		}

		/// <summary>
		/// 获取文件名
		/// </summary>
		/// <returns></returns>
		public static string GetFileNameFromPath(string strPath)
		{
			string[] strArray;

			// Both separator kinds are handled. A path with no separator is returned whole, and a
			// trailing separator gives "".
			strPath = strPath.Replace("\\", "/");
			strArray = strPath.Split('/');

			return strArray[strArray.Length - 1];
		}

		/// <summary>
		/// 从文件名中获取日期
		/// </summary>
		/// <returns></returns>
		public static string GetDateFromPath(string strPath)
		{
			string[] strArray;
			string strFileName;

			int year;
			int mouth;
			int day;

			strFileName = GetFileNameFromPath(strPath);

			strArray = strFileName.Split('_');

			// Each part is parsed as a number and rebuilt as "year-month-day", so zero padding is
			// dropped. The parse and the short-date output both follow the current thread culture.
			year = Convert.ToInt32(strArray[strArray.Length-2].Substring(0, 4));
			mouth = Convert.ToInt32(strArray[strArray.Length-2].Substring(4, 2));
			day = Convert.ToInt32(strArray[strArray.Length-2].Substring(6, 2));

			return (Convert.ToDateTime(year + "-" + mouth + "-" + day)).ToShortDateString();
		}

		/// <summary>
		/// 从文件名中获取时间
		/// </summary>
		/// <param name="strPath"></param>
		/// <returns></returns>
		public static string GetTimeFromPath(string strPath)
		{
			string[] strArray;
			string strFileName;

			string hour;
			string minute;
			string second;

			strFileName = GetFileNameFromPath(strPath);
			strArray = strFileName.Split('_');

			// Only the first six characters of the last part are used, so an extension is ignored:
			// "093005.xml" gives "09:30:05".
			hour = strArray[strArray.Length-1].Substring(0, 2);
			minute = strArray[strArray.Length-1].Substring(2, 2);
			second = strArray[strArray.Length-1].Substring(4, 2);

			return hour+":"+minute+":"+second;
		}

		/// <summary>
		/// Show help information to user.
		/// </summary>
		public static void ShowHelp()
		{
		}

		/// <summary>
		/// Builds yyMMddHHmmss followed by "-" and two random digits. Each digit is the first
		/// character of NextDouble()*10, which is below 10, giving a value from 0 to 9.
		/// </summary>
		public static string GetFileName()
		{
			StringBuilder strBuilder = new StringBuilder();
			DateTime dateTime = DateTime.Now;

			strBuilder.Append(dateTime.Year.ToString().Substring(2,2));
			strBuilder.Append(GetTwoDigitString(dateTime.Month));
			strBuilder.Append(GetTwoDigitString(dateTime.Day));

			strBuilder.Append(GetTwoDigitString(dateTime.Hour));
			strBuilder.Append(GetTwoDigitString(dateTime.Minute));
			strBuilder.Append(GetTwoDigitString(dateTime.Second));

			strBuilder.Append("-");	

			Random random =new Random();
			double digit1=random.NextDouble()*10;
			double digit2=random.NextDouble()*10;
			string digitText1=digit1.ToString().Substring(0,1);
			string digitText2=digit2.ToString().Substring(0,1);
			string randomDigits=digitText1+digitText2;

			strBuilder.Append(randomDigits);

			return strBuilder.ToString();
		}

		/// <summary>
		/// Values below 10 get a leading zero: 7 gives "07", 12 gives "12".
		/// </summary>
		public static string GetTwoDigitString(int intNumber)
		{
			if (intNumber < 10)
				return "0" + intNumber.ToString();
			return intNumber.ToString();
		}

		public static string ReplaceName(string name)
		{
			string strTempName;

			// Spaces, hyphens, slashes and both parentheses each become '_': "CPU (x-1)" gives
			// "CPU__x_1_".
			strTempName = name.Replace(' ', '_').Replace('-', '_').Replace('/', '_');
			strTempName = strTempName.Replace('(', '_').Replace(')', '_');

			return strTempName;
		}

		/// <summary>
		/// Two spaces per level: 3 gives six spaces, and zero or a negative number gives "".
		/// </summary>
		public static string GetBlanks(int intLength)
		{
			string strBlank = "";
			for (int i = 0; i < intLength; i++)
			{
				strBlank += "  ";
			}

			return strBlank;
		}

		/// <summary>
		/// Fills a name out to 39 characters: a name of length 30 gets 9 dots, and one of 39 or
		/// more gets "".
		/// </summary>
		public static string GetDots(string strName)
		{
			string strDot = "";

			for (int i = 0; i < 39 - strName.Length; i++)
			{
				strDot += ".";
			}

			return strDot;
		}

		/// <summary>
		/// 可列项目名称默认排序
		/// </summary>
		/// <param name="strSectionNAME"></param>
		/// <param name="strTableName"></param>
		/// <returns></returns>
		public static string GetOrderByItemNames(string strSectionName, string strTableName)
		{
			// Streams the XML and finds a SECTION whose first attribute equals strSectionName,
			// ignoring case. Below it, it finds a direct-child TABLE matching strTableName, then
			// returns the first direct-child ITEM with a non-empty first attribute. It returns ""
			// when nothing matches, and also on an error after printing a message.
			XmlTextReader reader = null;

			ArrayList aryOrderByItemNames = new ArrayList();

			int intSectionDepth = 0;
			int intTableDepth = 0;
			string strNodeName = "";
			string strEndNodeName = "";
			string strItemName = "";
			int intNodeDepth = 0;

			XmlNodeType xmlNodeType = XmlNodeType.None;

			// This runs outside the try, so a failure to load the resources or set the culture
			// reaches the caller.
			ResourceManager resManager = GetResource();

			try
			{
				reader = new XmlTextReader(ConfigurationSettings.AppSettings["OrderByItemFileName"]);
				reader.XmlResolver = null;

				// The first node is consumed without being checked.
				reader.Read();
				while (reader.Read())
				{
					xmlNodeType = reader.NodeType;

					if (xmlNodeType != XmlNodeType.Element && xmlNodeType != XmlNodeType.Text && xmlNodeType != XmlNodeType.EndElement)
						continue;

					if (xmlNodeType == XmlNodeType.Element)
					{
						strNodeName = reader.Name.Trim();
						// strNodeName and strItemName persist across Text and EndElement nodes and
						// across elements with no attributes, so later checks can see values left
						// by an earlier element.
						if (reader.MoveToFirstAttribute())
						{
							strItemName = reader.GetAttribute(0).Trim();
						}
					}
					else if (xmlNodeType == XmlNodeType.Text)
					{
					}
					else if (xmlNodeType == XmlNodeType.EndElement)
					{
						strEndNodeName = reader.Name;
					}

					intNodeDepth = reader.Depth;

					// First phase: no section is matched yet.
					if (intSectionDepth == 0)
					{
						if (strNodeName.ToUpper() == "SECTION" && strItemName.ToLower() == strSectionName.ToLower())
						{
							intSectionDepth = intNodeDepth;
						}
						else if (strNodeName.ToUpper() == "SECTION" && xmlNodeType == XmlNodeType.Element)
						{
							// Skip jumps over the whole subtree of a section that does not match.
							reader.Skip();
						}
					}
					else if (intTableDepth == 0 && intSectionDepth > 0)
					{
						// Once a section is matched, the closing of any SECTION element ends the
						// search.
						if (strEndNodeName.ToUpper() == "SECTION" && xmlNodeType == XmlNodeType.EndElement)
						{
							reader.Close();
							break;
						}

						// Depth must be exactly one below the section, so only direct child tables
						// count.
						if (strNodeName.ToUpper() == Public.METADATA_NODE_NAME_TABLE && strItemName.ToLower() == strTableName.Trim().ToLower() && intNodeDepth == intSectionDepth + 1)
						{
							intTableDepth = intNodeDepth;
						}
						else if (strNodeName.ToUpper() == Public.METADATA_NODE_NAME_TABLE && xmlNodeType == XmlNodeType.Element)
						{
							reader.Skip();
						}
					}
					else if (intTableDepth > 0 && intSectionDepth > 0)
					{
						if (strEndNodeName.ToUpper() == "SECTION" && xmlNodeType == XmlNodeType.EndElement)
						{
							reader.Close();
							break;
						}

						// The first qualifying item wins. Returning here still runs the finally,
						// which closes the reader.
						if (strNodeName.ToUpper() == Public.METADATA_NODE_NAME_ITEM && intNodeDepth == intTableDepth + 1 && strItemName != "")
						{
							return strItemName.Trim();
						}
					}
				}

				reader.Close();

				return "";
			}
			catch (Exception ex)
			{
				// Prints the localized MSG_040 text followed by the exception message to the
				// console.
				Console.WriteLine(resManager.GetString("MSG_040") + ex.Message);
				return "";
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		private static ResourceManager GetResource()
		{
			// Sets the UI culture and the formatting culture of the current thread, so this also
			// changes how later dates on this thread are parsed and shown.
			string strCulture = ConfigurationSettings.AppSettings["Culture"];

			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(strCulture);
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCulture);

			// Resource.dll is found by a relative path, and "Resource.Strings" is the base name of
			// the resources inside it.
			Assembly asmResource = Assembly.LoadFrom("Resource.dll");
			return new ResourceManager("Resource.Strings", asmResource);
		}
	}
}
