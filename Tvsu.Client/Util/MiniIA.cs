/*
 * Reports facts about the local Windows machine through static properties: a model string, a
 * machine type cut from it, an OS name and the OS language in several encodings. Each property
 * getter calls a private Get method that runs a WMI query against root\CIMV2 and stores the answer
 * in a static field. Values are therefore re-queried on each read, except MT, which reuses the
 * cached model once one is set. The three language-code properties share GetOSLanguageID and
 * differ only in which private enum's names they search. Query failures are written to the console
 * and turned into a fallback such as Invalid, -1 or 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Management;
using System.Globalization;

namespace Tvsu.Util
{
	public class MiniIA
	{
		/// <summary>
		/// Only the names of these members are used. The language getters search them for the
		/// decimal OS language ID and return the text before the first underscore, so the number
		/// suffix is the key and the prefix the answer. Members get implicit values in declaration
		/// order, and Enum.GetNames returns them by value, so the first matching name listed wins.
		/// Here many IDs map to EN; for example, ID 1026 matches EN_BGR_1026 and yields EN.
		/// </summary>
		private enum LPSLanguageList
		{
			EN_BGR_1026,	// Bulgaria
			EN_ROM_1048,	// Romania
			EN_SKY_1051,	// Slovakia
			EN_THA_1054,	// Thailand
			EN_UKR_1058,	// Ukraine
			EN_SLV_1060,	// Slovenia
			EN_ETI_1061,	// Estonia
			EN_LVI_1062,	// Latvia
			EN_LTH_1063,	// Lithuania
			EN_SRL_2074,	// Serbia
			EN_HRB_4122,	// Croatia
			EN_SVE_1053,	// Sweden
			CHT_CHT_1028,
			CHT_CHT_3076,
			CHS_CHS_2052,
			PTG_PTG_2070,
			PTB_PTB_1046,
			AR_ARA_1025,	// Arabic (Saudi Arabia)
			DA_DAN_1030,
			DE_DEU_1031,
			EN_ENU_1033,
			FI_FIN_1035,
			FR_FRA_1036,
			IT_ITA_1040,
			JP_JPN_1041,
			KO_KOR_1042,
			NL_NLD_1043,
			NO_NOR_1044,	// Norway
			ES_ESN_3082,	// Spanish (Modern Sort)
			CS_CSY_1029,	// Czech
			EL_ELL_1032,	// Greek
			HE_HEB_1037,	// Hebrew
			HU_HUN_1038,	// Hungarian
			PL_PLK_1045,	// Polish
			RU_RUS_1049,	// Russian
			TR_TRK_1055,	// Turkish
		}

		/// <summary>
		/// Uses the same naming scheme as LPSLanguageList with different prefixes. For example,
		/// 1032 yields EN here but EL in the LPS list, and 1046 yields PT here but PTB there.
		/// </summary>
		private enum NLSLanguageList
		{
			EN_BGR_1026,	// Bulgaria
			EN_ELL_1032,	// Greek
			EN_HEB_1037,	// Hebrew
			EN_HUN_1038,	// Hungarian
			EN_PLK_1045,	// Polish
			EN_ROM_1048,	// Romania
			EN_SKY_1051,	// Slovakia
			EN_THA_1054,	// Thailand
			EN_TRK_1055,	// Turkish
			EN_UKR_1058,	// Ukraine
			EN_SLV_1060,	// Slovenia
			EN_ETI_1061,	// Estonia
			EN_LVI_1062,	// Latvia
			EN_LTH_1063,	// Lithuania
			EN_SRL_2074,	// Serbia
			EN_HRB_4122,	// Croatia
			EN_CSY_1029,
			EN_SVE_1053,	// Sweden
			EN_RUS_1049,	// Russian
			CHT_CHT_1028,
			CHT_CHT_3076,
			CHS_CHS_2052,
			PT_PTG_2070,
			PT_PTB_1046,
			AR_ARA_1025,	// Arabic (Saudi Arabia)
			DA_DAN_1030,
			DE_DEU_1031,
			EN_ENU_1033,
			FI_FIN_1035,
			FR_FRA_1036,
			IT_ITA_1040,
			JP_JPN_1041,
			KO_KOR_1042,
			NL_NLD_1043,
			NO_NOR_1044,	// Norway
			ES_ESN_3082,	// Spanish (Modern Sort)
		}

		/// <summary>
		/// Uses the same scheme again; it differs from NLSLanguageList by mapping 1049 to RU rather
		/// than EN.
		/// </summary>
		private enum QuestLanguageList
		{
			EN_BGR_1026,	// Bulgaria
			EN_ELL_1032,	// Greek
			EN_HEB_1037,	// Hebrew
			EN_HUN_1038,	// Hungarian
			EN_PLK_1045,	// Polish
			EN_ROM_1048,	// Romania
			EN_SKY_1051,	// Slovakia
			EN_THA_1054,	// Thailand
			EN_TRK_1055,	// Turkish
			EN_UKR_1058,	// Ukraine
			EN_SLV_1060,	// Slovenia
			EN_ETI_1061,	// Estonia
			EN_LVI_1062,	// Latvia
			EN_LTH_1063,	// Lithuania
			EN_SRL_2074,	// Serbia
			EN_HRB_4122,	// Croatia
			EN_CSY_1029,
			EN_SVE_1053,	// Sweden
			CHT_CHT_1028,
			CHT_CHT_3076,
			CHS_CHS_2052,
			PT_PTG_2070,
			PT_PTB_1046,
			AR_ARA_1025,	// Arabic (Saudi Arabia)
			DA_DAN_1030,
			DE_DEU_1031,
			EN_ENU_1033,
			FI_FIN_1035,
			FR_FRA_1036,
			IT_ITA_1040,
			JP_JPN_1041,
			KO_KOR_1042,
			NL_NLD_1043,
			NO_NOR_1044,	// Norway
			ES_ESN_3082,	// Spanish (Modern Sort)
			RU_RUS_1049,	// Russian
		}

		/// <summary>
		/// These are the values GetOS stores in os. INVALID is also the failure value for the
		/// machine type and the language lookups.
		/// </summary>
		static private string WIN2K    = "Windows 2000";
		static private string WIN2003  = "Windows 2003";
		static private string WINXP    = "Windows XP";
		static private string WINVISTA = "Windows Vista";
		static private string WIN2008  = "Windows 2008";
		static private string WIN7     = "Windows 7";
		static private string WIN8     = "Windows 8";
		static private string WIN81    = "Windows 8.1";
		static private string WIN10    = "Windows 10";
		static private string INVALID = "Invalid";

		/// <summary>
		/// These are compared with the ProductType read from Win32_OperatingSystem to tell
		/// workstation from server for versions 5.2 and 6.0.
		/// </summary>
		static private int WORKSTATION = 1;
		static private int SERVER = 3;

		static private string mtm;
		static private string mt;
		static private string os;
		static private string osLang;
		/// <summary>
		/// Set by GetProductDescription and read only by GetOS; it is 0 after a WMI failure.
		/// </summary>
		static private int productType;

		/// <summary>
		/// Machine Type &amp; Model - 4 character string e.g. 7670
		/// </summary>
		public static string MTM
		{
			get
			{
				// Always re-runs the WMI query, so each read reflects the current Model value.
				GetMTM();
				return mtm;
			}
		}

		/// <summary>
		/// Machine Type - 4 character string e.g. 7670
		/// </summary>
		public static string MT
		{
			get
			{
				// Queries only while the model is unset. After a failure mtm holds Invalid, so
				// later reads return the cached Invalid without retrying.
				if (mtm == null || mtm == string.Empty)
				{
					GetMTM();
				}
				return mt;
			}
		}

		/// <summary>
		/// System Operating System
		/// </summary>
		public static string OS
		{
			get
			{
				GetOS();
				return os;
			}
		}

		/// <summary>
		/// System Operating System Language
		/// </summary>
		public static string OSLanguage
		{
			get
			{
				GetOSLanguage();
				return osLang;
			}
		}

		public static string NLSLanguage
		{
			get
			{
				return GetNLSLanguage();
			}
		}

		public static string LPSLanguage
		{
			get
			{
				return GetLPSLanguage();
			}
		}

		public static string QuestLanguage
		{
			get
			{
				return GetQuestLanguage();
			}
		}

		/// <summary>
		/// Example: OS language ID 1031 matches DE_DEU_1031 and returns DE. An ID found in no name,
		/// or -1 from a failed query, gives Invalid.
		/// </summary>
		static string GetNLSLanguage()
		{
			int osLanguageID = GetOSLanguageID();

			if (osLanguageID == -1)
			{
				return INVALID;
			}
			
			string[] langs = Enum.GetNames(typeof(NLSLanguageList));

			foreach (string lang in langs)
			{
				if (lang.IndexOf(osLanguageID.ToString()) > -1)
				{
					return lang.Split('_')[0];
				}
			}
			return INVALID;
		}

		/// <summary>
		/// Given the value of OSLanguage, calculate the LPSLanguage
		/// </summary>
		/// <returns></returns>
		static string GetLPSLanguage()
		{
			int osLanguageID = GetOSLanguageID();

			if (osLanguageID == -1)
			{
				return INVALID;
			}
			
			// The loop and the result are the same as in GetNLSLanguage; only the enum searched
			// differs.
			string[] langs = Enum.GetNames(typeof(LPSLanguageList));

			foreach (string lang in langs)
			{
				if (lang.IndexOf(osLanguageID.ToString()) > -1)
				{
					return lang.Split('_')[0];
				}
			}
			return INVALID;
		}

		static string GetQuestLanguage()
		{
			int osLanguageID = GetOSLanguageID();

			if (osLanguageID == -1)
			{
				return INVALID;
			}
			
			string[] langs = Enum.GetNames(typeof(QuestLanguageList));

			foreach (string lang in langs)
			{
				if (lang.IndexOf(osLanguageID.ToString()) > -1)
				{
					return lang.Split('_')[0];
				}
			}
			return INVALID;
		}

		/// <summary>
		/// Takes Model from every Win32_ComputerSystem instance and keeps the last one. A
		/// five-character model is used whole as the type; any other length is cut to its first
		/// four characters, so a model of 7670AB1 gives 7670. A null Model, or one shorter than
		/// four characters, throws inside the try, and both fields become Invalid.
		/// </summary>
		static void GetMTM()
		{
			try
			{
				SelectQuery selectQuery = new SelectQuery(@"SELECT * FROM Win32_ComputerSystem");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", selectQuery.QueryString);

				foreach (ManagementObject obj in searcher.Get()) 
				{
					mtm = obj["Model"] as string;
					if (mtm.Length == 5)
					{
						mt = mtm;
					}
					else
					{
						mt = mtm.Substring(0, 4);
					}
				}
			}
			catch (Exception exp) 
			{
				Console.WriteLine("An error occurred while querying for MTM: " + exp.Message); 
				mtm = INVALID;
				mt = INVALID;
			}
		}

		/// <summary>
		/// GetProductDescription must run first because the 5.2 and 6.0 branches read productType.
		/// If productType is neither 1 nor 3 in those branches, or the version matches no branch,
		/// os keeps whatever it held before, which is null on the first call. Versions from 6.2 on
		/// are read through Tools.GetOSVersionMajor and Tools.GetOSVersionMinor instead of
		/// Environment.OSVersion.
		/// </summary>
		static void GetOS()
		{
			try
			{
				// Get the Version number
				GetProductDescription();

				// Convert the Version number to the string representing OS
				if (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 0)
				{
					os = WIN2K;
				}
				else if (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 1)
				{
					os = WINXP;
				}
				else if (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 2)
				{
					if (productType == WORKSTATION)
					{
						os = WINXP;
					}
					else if (productType == SERVER)
					{
						os = WIN2003;
					}
				}
				else if (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor == 0)
				{
					if (productType == WORKSTATION)
					{
						os = WINVISTA;
					}
					else if (productType == SERVER)
					{
						os = WIN2008;
					}
				}
				else if (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor == 1)
				{
					os = WIN7;
				}
				
				else if (Tools.GetOSVersionMajor() == 6 && Tools.GetOSVersionMinor() == 2)
				{
					os = WIN8;
				}
				else if (Tools.GetOSVersionMajor() == 6 && Tools.GetOSVersionMinor() == 3)
				{
					os = WIN81;
				}
				else if (Tools.GetOSVersionMajor() == 10 && Tools.GetOSVersionMinor() == 0)
				{
					os = WIN10;
				}
			}
			catch (Exception exp) { Console.WriteLine("An error occurred while querying for OS: " + exp.Message); os = INVALID; }
		}

		static void GetOSLanguage()
		{
			int osLanguageID = GetOSLanguageID();
			if ( osLanguageID == -1)
			{
				osLang = INVALID;
				return;
			}
			
			CultureInfo culture = new CultureInfo(osLanguageID);
			// Stores the Windows three-letter language name of the culture built from the numeric
			// ID, rather than the two-letter codes the other language getters return.
			osLang = culture.ThreeLetterWindowsLanguageName;
		}

		/// <summary>
		/// Returns the OSLanguage of the last Win32_OperatingSystem instance. If the query, the
		/// property read or the parse fails, it returns -1, the sentinel that every language getter
		/// checks.
		/// </summary>
		static int GetOSLanguageID()
		{
			int osLanguageID = -1;

			try
			{
				SelectQuery selectQuery = new SelectQuery(@"SELECT * FROM Win32_OperatingSystem");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", selectQuery.QueryString);

				foreach (ManagementObject obj in searcher.Get()) 
				{
					osLanguageID = Int32.Parse(obj["OSLanguage"].ToString());
				}
			}
			catch (Exception exp) { osLanguageID = -1; Console.WriteLine("An error occurred while querying for OS Language: " + exp.Message); }
			return osLanguageID;
		}


		/// <summary>
		/// Only ManagementException is caught here. A null ProductType or a parse error propagates
		/// to GetOS, whose catch sets os to Invalid.
		/// </summary>
		static void GetProductDescription()
		{
			try
			{
				SelectQuery selectQuery = new SelectQuery(@"SELECT * FROM Win32_OperatingSystem");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", selectQuery.QueryString);

				foreach (ManagementObject obj in searcher.Get()) 
				{
					productType = Int32.Parse(obj["ProductType"].ToString());
				}
			}
			catch (ManagementException exp) { Console.WriteLine("An error occurred while querying for WMI data: " + exp.Message); productType = 0;}
		}

		/// <summary>
		/// Generates a XML mapping interface based on WINTEL supported Culture.
		/// </summary>
		static void GenerateMappingInterface()
		{
			// Ordered List of Windows supported languages.            
			string[] orderList = {"EN",	"FR", "IT",	"DE", "ES", "NO", "SV", "FI", "DA", "NL", "PTB", "PTG", "AR", 
					"CS", "EL", "HE", "HU", "PL", "RU", "TR", "JP", "KO", "CHS", "CHT"};
			
			// Get all the supported .NET Cultures.
			CultureInfo[] supportedCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			ArrayList supportedLangs = new ArrayList();

			// Populate our language array list.
			supportedLangs.AddRange(orderList);

			// Writes a Languages document with one Language element per culture known to .NET,
			// through a StreamWriter on the manifest resource named Client.MappingInterface.xml.
			// The Close at the end also closes that resource stream.
			StreamWriter writer = new StreamWriter(Assembly.GetExecutingAssembly().GetManifestResourceStream("Client.MappingInterface.xml"));
			writer.WriteLine("<Languages>");
			
			foreach (CultureInfo culture in supportedCultures)
			{
				string TLA = culture.ThreeLetterWindowsLanguageName.ToUpper();
				// stripTLA is always two characters, so the three-letter entries of orderList
				// (PTB, PTG, CHS, CHT) can never match it. Those codes are reached only through
				// the LCID and TLA branches below. modTLA is computed the same way and always
				// equals stripTLA.
				string stripTLA = TLA.Substring(0, 2).ToUpper();
				string modTLA = TLA.Substring(0, 2).ToUpper();
				string LPS;
				int LCID = culture.LCID;

				// Check if TLA is also defining a supported language.
				if (supportedLangs.Contains(stripTLA))
				{
					// Example: TLA DEU strips to DE, which is in orderList, so LPS is DE.
					LPS = stripTLA;
					
				}
				else if (LCID == 0x0C04 || LCID == 0x1404 || LCID == 0x0404)
				{
					LPS = "CHT";
				}
				else if (LCID == 0x0804 || LCID == 0x1004)
				{
					LPS = "CHS";
				}
				else if (TLA == "PTB")
				{
					// Reached only when the two-letter prefix is not in orderList and the LCID
					// tests above failed. For example, TLA PTB strips to PT, which orderList
					// lacks, so a PTB culture with neither LCID set lands here.
					LPS = TLA;
				}
				else if (TLA == "PTG")
				{
					LPS = TLA;
				}
				else
				{
					// Any culture not matched above falls back to EN.
					LPS = "EN";
				}
				
				// Write all the elements for the current culture.
				writer.WriteLine("<Language>");
				writer.WriteLine("<EnglishName>" + culture.EnglishName +  "</EnglishName>");
				writer.WriteLine("<LCID>" + culture.LCID.ToString() +  "</LCID>");
				// The hex form has no leading zeros; for example, LCID 1031 is written as 0x407.
				writer.WriteLine("<LCIDHex>" + "0x" + culture.LCID.ToString("X") +  "</LCIDHex>");
				writer.WriteLine("<TLA>" + TLA +  "</TLA>");
				writer.WriteLine("<StrippedTLA>" + stripTLA +  "</StrippedTLA>");
				writer.WriteLine("<ModTLA>" + modTLA +  "</ModTLA>");
				writer.WriteLine("<LPS>" + LPS +  "</LPS>");
				writer.WriteLine("</Language>");
			}
				
			writer.WriteLine("</Languages>");
			writer.Flush();
			writer.Close();
				
		}
	}
}
