/*
 * Answers yes/no detection rules by checking caller-supplied patterns against facts about this
 * machine. Most facts come from the EgatherParser given to the constructor: product codes,
 * drivers, disk firmware, OS, vendor, CPU, PnP IDs and the embedded controller version. The BIOS
 * is read live through WMI, the Windows build from the registry, and language and MTM from
 * EnvironmentManager. Most list-taking Eval methods return true at the first matching pattern and
 * log inputs and result at DEBUG level, leaving pattern syntax to LevelVersionParser. Driver
 * checks compare dates first and consult the version pattern only when the dates tie or no date is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Management;
using System.Net.NetworkInformation;

using Tvsu.Egather;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Telrevex.Util;

namespace Tvsu.Gur
{
    /// <summary>
    /// Each instance wraps one parser and only reads from it, so the gathered data stays fixed for
    /// that instance's lifetime.
    /// </summary>
    public class EgatherDetectionMethods
    {
		/// <summary>
		/// Shared by all instances; every Eval method writes its inputs and result here at DEBUG
		/// level.
		/// </summary>
		private static TvsuLogger logger = TvsuLogger.Instance;
		/// <summary>
		/// Source of all gathered system data read by the Eval methods; set once in the
		/// constructor.
		/// </summary>
		private EgatherParser parser;
        /// <summary>
        /// FormatDate splits a timestamp on this character and expects exactly three pieces.
        /// </summary>
        private static readonly char[] DATE_SEPARATOR = { '/' };
        /// <summary>
        /// Culture used to lowercase PnP IDs, so case folding does not depend on the machine's
        /// current culture.
        /// </summary>
        private const string US_CULTURE = "en-US";


		#region Constructores	
		public EgatherDetectionMethods( EgatherParser parser)
		{
			this.parser = parser;
		}
		#endregion

		/// <summary>
		/// Builds a log-friendly text of an array. A null array gives "null", and null elements are
		/// skipped. Each remaining element is quoted and followed by ", " and a newline, so { "a",
		/// null, "b" } becomes {"a", &lt;newline&gt;"b", &lt;newline&gt;}.
		/// </summary>
		private static string ArrayToString( object [] array)
		{
			if( array == null)
			{
				return "null";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			for( int i = 0; i< array.Length; i++)
			{
				if( array[i] != null)
				{
					sb.Append("\"" + array[i].ToString() + "\", " + System.Environment.NewLine);
				}
			}
			sb.Append("}");
			return sb.ToString();
		}

        /// <summary>
        /// Returns true if any requested product ID is among the parser's Add/Remove Programs
        /// product codes. It stops at the first hit, and logs the full input arrays only after the
        /// loop. A null productIDs array throws before any lookup.
        /// </summary>
        public bool EvalAddRemovePrograms(string [] productIDs)
        {
            bool ret = false;

			// Read once and reused for every ID instead of being fetched from the parser per ID.
			string [] productCodes = parser.AddRemoveProgramsProductCodes;

			

			for(int i=0; i<productIDs.Length; i++)
			{
				ret = EvalAddRemovePrograms(productIDs[i], productCodes);

				if( ret)
				{
					break;
				}
			}

			logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG
				, "Product IDs to search: " + ArrayToString(productIDs) + " Product codes: " + ArrayToString(productCodes) );

			return ret;
        }

		/// <summary>
		/// Exact, case-insensitive, invariant-culture match of one ID against every code. With no
		/// codes (null array) every ID fails.
		/// </summary>
		private bool EvalAddRemovePrograms( string productID, string [] productCodes)
		{
			bool b = false;
			if( productCodes == null)
			{
				return false;
			}

			for(int j=0; j < productCodes.Length; j++)
			{
				// Whole-string equality ignoring case, so "{abc}" matches "{ABC}" but not
				// "{abc}x".
				b = string.Compare( productID, productCodes[j], true, CultureInfo.InvariantCulture) == 0;
				if( b)
				{
					break;
				}
			}

			logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG
				, "Product: " + productID + " partial result: " + b );

			return b;
		}


        /// <summary>
        /// True if any level pattern matches the BIOS version; the BIOS is queried again for every
        /// pattern tried.
        /// </summary>
        public bool EvalBiosByLevel(string[] levelPatterns)
        {
            bool ret = false;

            for (int i = 0; i < levelPatterns.Length; i++)
            {
                if( EvalBiosByLevel(levelPatterns[i]))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Result-> " + ret);

            return ret;
        }

        /// <summary>
        /// True if any version pattern matches the BIOS version, using LevelVersionParser's version
        /// syntax rather than the level syntax.
        /// </summary>
        public bool EvalBiosByVersion(string[] versionPatterns)
        {
            bool ret = false;

            for (int i = 0; i < versionPatterns.Length; i++)
            {
				if( EvalBiosByVersion( versionPatterns[i]))
				{
					ret = true;
					break;
				}
            }

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Result-> " + ret);

            return ret;
        }

        /// <summary>
        /// Reads the BIOS version through WMI on each call and lets LevelVersionParser decide
        /// whether it satisfies the level pattern.
        /// </summary>
        private bool EvalBiosByLevel(string levelPattern)
        {
            string EmbededBIOSVersion = Tools.GetBIOSVersionByWMI();

            bool ret = LevelVersionParser.parseLevel(levelPattern, EmbededBIOSVersion);

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Level pattern-> " + levelPattern + " Bios: " + EmbededBIOSVersion + "Partial result-> " + ret);

            return ret;
        }

        /// <summary>
        /// Same as the level check above, but uses parseVersion on the pattern.
        /// </summary>
        private bool EvalBiosByVersion(string versionPattern)
        {
            string EmbededBIOSVersion = Tools.GetBIOSVersionByWMI();

            bool ret = LevelVersionParser.parseVersion(versionPattern, EmbededBIOSVersion);

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Version pattern-> " + versionPattern + " Bios: " + EmbededBIOSVersion + "Partial result-> " + ret);

            return ret;
        }

        /// <summary>
        /// Plain, case-sensitive string equality against the WMI release date. No reformatting
        /// happens, so each entry must match the WMI text character for character.
        /// </summary>
        public bool EvalBiosDate(string[] dates)
        {

            string EmbededBIOSReleaseDate = Tools.GetBIOSReleaseDateByWMI();

            bool ret = false;
            for (int i = 0; i < dates.Length; i++)
            {
                if (EmbededBIOSReleaseDate == dates[i])
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Dates-> " + ArrayToString(dates) + " BiosDate-> " + EmbededBIOSReleaseDate + " Result: " + ret);
            
            return ret;
        }

        /// <summary>
        /// Rearranges a slash-separated date into hyphenated form: the first two pieces are padded
        /// to two digits and the third piece goes first. Example: "3/7/2015" splits to
        /// {"3","7","2015"} and returns "2015-03-07". Input longer than 10 characters, or without
        /// exactly three pieces, throws ArgumentException.
        /// </summary>
        private static string FormatDate(string date)
        {
			string [] pieces = date.Split(DATE_SEPARATOR);
            if (date.Length > 10 || pieces.Length != 3)
            {
                throw new ArgumentException("Invalid date format: " + date);
            }
            
            string day = pieces[0];
            string month = pieces[1];
            string year = pieces[2];
            
            // Only single-character pieces are padded; the third piece is used unchanged.
            day = day.Length == 1 ? "0" + day : day;
            month = month.Length == 1 ? "0" + month : month;
            
            return year + "-" + day + "-" + month;
        }

		/// <summary>
		/// Orders the system timestamp against the descriptor date as text after removing hyphens.
		/// Example: timestamp "2015-03-07" and date "2014-12-01" compare "20150307" with "20141201"
		/// and give a positive result. A null date or an empty timestamp gives 0, which callers
		/// treat as a tie and settle by version.
		/// </summary>
		private int CompareDriverDate(string date, string timeStampDate)
		{
			int ret = 0;
			if( date == null || timeStampDate == string.Empty)
			{
				ret = 0;
			}
			else
			{
				try
				{
					// Removing hyphens lets both sides compare as digit strings, provided both use
					// the same field order and padding.
					string ts = timeStampDate.Trim().Replace("-", "");
					string vd = date.Trim().Replace("-", "");

					ret = ts.CompareTo(vd);
				}
				catch( Exception e)
				{
					logger.Logger.Log( Telrevex.Util.Log.Level.ERROR, "Problem parsing date. Egather date: " + timeStampDate + " descriptor date: " + date + 
						" Problem: ", e);
				}
			}

			return ret;
		}

		/// <summary>
		/// Compares the first ten characters of the timestamp, reformatted by FormatDate, field by
		/// field as integers against a hyphenated date. A null date counts as a match. Parsing
		/// errors are logged and return false.
		/// </summary>
		private bool CompareDate(string date, string timeStampDate)
		{
			bool ret = false;
			if( date == null)
			{
				ret = true;
			}
			else
			{
				try
				{
					// Substring(0,10) needs at least ten characters; shorter input throws and is
					// caught below.
					string ts = FormatDate(timeStampDate.Substring(0,10));
					string vd = date;
				
					string [] ts_date = ts.Split('-');
					string [] vd_date = vd.Split('-');

					// Integer comparison ignores leading zeros, so "03" equals "3".
					ret = Convert.ToInt32(ts_date[0]) == Convert.ToInt32(vd_date[0])
						&& Convert.ToInt32(ts_date[1]) == Convert.ToInt32(vd_date[1])
						&& Convert.ToInt32(ts_date[2]) == Convert.ToInt32(vd_date[2]);
				}
				catch( Exception e)
				{
					logger.Logger.Log( Telrevex.Util.Log.Level.ERROR, "Problem parsing date. Egather date: " + timeStampDate + " descriptor date: " + date + 
						" Problem: ", e);
				}
			}

			return ret;
		}

        /// <summary>
        /// Finds the first driver whose service name matches, ignoring case, and decides using that
        /// entry's version and reformatted date. The loop stops after that entry even when the
        /// result is false, so later entries with the same name are never checked. No match returns
        /// false.
        /// </summary>
        public bool EvalDriverByServiceNameByVersion(string serviceName, string versionPattern, string date)
        {
            EgatherParser.DriverInformation[] driverInfo = parser.DriverInfo;
            bool ret = false;

            for (int i = 0; i < driverInfo.Length; i++)
            {
                if (string.Compare(serviceName, driverInfo[i].ServiceName, true, CultureInfo.InvariantCulture) == 0)
                {
                    // ServiceDate must have at least ten characters, and those must be in the
                    // slash form FormatDate accepts; otherwise the exception propagates to the
                    // caller.
                    string timeStampDate = FormatDate(driverInfo[i].ServiceDate.Substring(0, 10));
                    ret = CompareInfoByVersion(versionPattern, date, driverInfo[i].ServiceVersion, timeStampDate);

                    logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "(Service Name: "
                        + serviceName
                        + " version pattern: " + versionPattern
                        + " date: " + date + ") match (Service Name: "
                        + driverInfo[i].ServiceName + " version: "
                        + driverInfo[i].ServiceVersion + " date: "
                        + driverInfo[i].ServiceDate + ")");
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " result: " + ret);

            return ret;
        }

		/// <summary>
		/// Level-pattern counterpart of the service-name version check, with the same
		/// first-match-decides rule.
		/// </summary>
		public bool EvalDriverByServiceNameByLevel(string serviceName, string levelPattern, string date)
		{
			EgatherParser.DriverInformation[] driverInfo = parser.DriverInfo;
			bool ret = false;

			for( int i=0; i<driverInfo.Length; i++)
			{
				if( string.Compare(serviceName, driverInfo[i].ServiceName, true, CultureInfo.InvariantCulture) == 0)
				{
					// Same ten-character slash-date precondition as the version variant.
					string timeStampDate = FormatDate(driverInfo[i].ServiceDate.Substring(0, 10));
					ret = CompareInfoByLevel(levelPattern, date, driverInfo[i].ServiceVersion, timeStampDate);

					logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "(Service Name: " + serviceName
						+ " version pattern: " + levelPattern +
						" date: " + date + ") match (Service Name: "
						+ driverInfo[i].ServiceName + " version: "
						+ driverInfo[i].ServiceVersion + " date: " + driverInfo[i].ServiceDate + ")");
					break;
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " result: " + ret);

			return ret;
		}

        /// <summary>
        /// Expands the given path, then matches it against each driver's full path or against the
        /// file name after its last backslash. For example, "foo.sys" can match
        /// "C:\Windows\System32\drivers\foo.sys". Drivers whose path has no backslash are skipped,
        /// and the first matching driver decides the result.
        /// </summary>
        public bool EvalDriverByFileByVersion(string file, string versionPattern, string date)
        {
            file = PathExpander.getExpandedPath(file);
            EgatherParser.DriverInformation[] driverInfo = parser.DriverInfo;

            bool ret = false;

            for (int i = 0; i < driverInfo.Length; i++)
            {
                // The index marks where the bare file name starts; -1 means there is no directory
                // part to strip.
                int index = driverInfo[i].DriverPath.Trim().LastIndexOf('\\');
                if (index != -1)
                {
                    if (StringUtilities.Compare(file.Trim()
                        , driverInfo[i].DriverPath.Trim(), true)
                        || StringUtilities.Compare(file.Trim()
                        , driverInfo[i].DriverPath.Trim().Substring(index + 1), true))
                    {
                        string timeStampDate = FormatDate(driverInfo[i].ServiceDate.Substring(0, 10));
                        ret = CompareInfoByVersion(versionPattern, date, driverInfo[i].ServiceVersion, timeStampDate);

                        logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "(File: "
                            + file
                            + " version pattern: " + versionPattern
                            + " date: " + date + ") match (File: "
                            + driverInfo[i].DriverPath + " version: "
                            + driverInfo[i].ServiceVersion + " date: "
                            + driverInfo[i].ServiceDate + ")");
                        break;
                    }
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " result: " + ret);

            return ret;
        }

        /// <summary>
        /// Like the file/version check, but only the full expanded path is compared, so a bare file
        /// name matches only a driver path stored as that bare name.
        /// </summary>
        public bool EvalDriverByFileByLevel(string file, string levelPattern, string date)
        {
            file = PathExpander.getExpandedPath(file);
            EgatherParser.DriverInformation[] driverInfo = parser.DriverInfo;

			bool ret = false;

            for(int i = 0; i < driverInfo.Length; i++)
            {
                if (StringUtilities.Compare(file.Trim(), driverInfo[i].DriverPath.Trim(),true))
                {
                    string timeStampDate = FormatDate(driverInfo[i].ServiceDate.Substring(0, 10));
                    ret = CompareInfoByLevel(levelPattern, date, driverInfo[i].ServiceVersion, timeStampDate);

                    logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "(File: " + file
                        + " version pattern: " + levelPattern +
                        " date: " + date + ") match (File: "
                        + driverInfo[i].DriverPath + " version: "
                        + driverInfo[i].ServiceVersion + " date: "
                        + driverInfo[i].ServiceDate + ")");
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " result: " + ret);

            return ret;
        }
 
        /// <summary>
        /// Turns hexadecimal version parts into decimal text and keeps a caret in place. Examples:
        /// "^1A" becomes "^26", "1A^" becomes "26^", "1A^2B" becomes "26^43", and "FF" becomes
        /// "255". Null is treated as an empty string.
        /// </summary>
        public string HexVersionConverter(string version)
        {
            string caret = "^";
            version = version == null ? "" : version;
            if (version.StartsWith(caret))
            {
                // Removes every caret, not just the leading one, before parsing the remainder as
                // base 16.
                version = version.Replace("^", "");
                version = Convert.ToInt64(version, 16).ToString();
                version = "^" + version;
            }
            else if (version.EndsWith(caret))
            {
                version = version.Replace("^", "");
                version = Convert.ToInt64(version, 16).ToString();
                version = version + "^";
            }
            else if (version.Contains(caret))
            {
                // The split is at the first caret, so each side is converted separately.
                string subbios = Convert.ToInt64(version.Substring(0, version.IndexOf("^")), 16).ToString();

                string subFirm = version.Substring(version.IndexOf("^") + 1);
                subFirm = Convert.ToInt64(subFirm, 16).ToString();

                version = subbios + "^" + subFirm;
            }
            else
            {
                version = Convert.ToInt64(version, 16).ToString();
            }
            return version;
        }

		/// <summary>
		/// Turns the date ordering into a result. An older system date (-1) fails and a newer one
		/// (1) passes regardless of version. A tie, or a missing date, is settled by parseLevel on
		/// the version, and an empty version fails. Any other comparison value leaves the result
		/// false.
		/// </summary>
		public bool CompareInfoByLevel(string pattern, string date, string version, string timestampdate)
		{
			bool ret = false;
			switch( CompareDriverDate(date, timestampdate))
			{
				case -1:
					ret = false;
					break;
				case 0:
					if( version != string.Empty)
					{
						ret = LevelVersionParser.parseLevel(pattern, version);
					}
					else
					{
						ret = false;
					}
					break;
				case 1:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Asks VersionUtilities for the installed driver version and date of each hardware ID in
		/// turn; the first ID it reports on decides through CompareInfoByLevel. isInboxDriver is
		/// passed through by reference, so its final value comes from the last lookup made. A null
		/// pattern throws NullReferenceException before any lookup.
		/// </summary>
		public bool EvalDriverVersionByHardwareIDByLevel(string[] hardwareId, string pattern, string date, ref bool isInboxDriver)
		{
			if (pattern == null)
			{
				throw new NullReferenceException();
			}

			bool ret = false;
			
			// getVersion and getDate need a StringBuilder not a string!
			StringBuilder getVersion = new StringBuilder(256);
			// The lookup writes into these builders, and they are reused across IDs.
			StringBuilder getDate = new StringBuilder(256);

			for (int i = 0; i < hardwareId.Length; i++)
			{
				if (VersionUtilities.GetVersionAndDateByPnPID(hardwareId[i], getVersion, getDate, ref isInboxDriver))
				{
					string result = getVersion.ToString();
					string resultDate = getDate.ToString();
					// The date text is passed as returned, without FormatDate, so it must already
					// be in the hyphenated layout the descriptor date uses.
					ret = CompareInfoByLevel(pattern, date, result, resultDate);
					break;
				}
			}

			// The array itself is concatenated here, so the log shows its type name rather than
			// its contents.
			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "HardwareId Value to Evaluate: " + hardwareId + ", Validation xmlversion: " + pattern + ", getVersion: " + getVersion + ", Validation xmldate: " + date + ", getdate: " + getDate + ", Result: " + ret);

			return ret;
		}

        /// <summary>
        /// Version-pattern twin of CompareInfoByLevel, with identical date handling.
        /// </summary>
        public bool CompareInfoByVersion(string pattern, string date, string version, string timestampdate)
        {
            bool ret = false;
            switch (CompareDriverDate(date, timestampdate))
            {
                case -1:
                    ret = false;
                    break;
                case 0:
                    if (version != string.Empty)
                    {
                        ret = LevelVersionParser.parseVersion(pattern, version);
                    }
                    else
                    {
                        ret = false;
                    }
                    break;
                case 1:
                    ret = true;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Same hardware-ID lookup as the level variant, with the version decided by
        /// CompareInfoByVersion.
        /// </summary>
        public bool EvalDriverVersionByHardwareIDByVersion(string[] hardwareId, string pattern, string date, ref bool isInboxDriver)
        {
            if (pattern == null)
            {
                throw new NullReferenceException();
            }

            bool ret = false;

            // getVersion and getDate need a StringBuilder not a string!
            StringBuilder getVersion = new StringBuilder(256);
            // Filled by the lookup; capacity 256 is the starting size handed to it.
            StringBuilder getDate = new StringBuilder(256);

            for (int i = 0; i < hardwareId.Length; i++)
			{
                if (VersionUtilities.GetVersionAndDateByPnPID(hardwareId[i], getVersion, getDate, ref isInboxDriver))
                {
                    string result = getVersion.ToString();
                    string resultDate = getDate.ToString();
                    ret = CompareInfoByVersion(pattern, date, result, resultDate);
                    break;
                }
            }
                 
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "HardwareId Value to Evaluate: "+ hardwareId + ", Validation xmlversion: " + pattern + ", getVersion: "+ getVersion + ", Validation xmldate: " + date + ", getdate: " +getDate +", Result: " + ret);
            
            return ret;
        }

        /// <summary>
        /// The first hardware ID whose firmware version VersionUtilities returns decides the result
        /// against the version pattern. When hexVersion is set and the text is all hex digits
        /// (carets aside), it is converted to decimal first. For example, "123" becomes "291" and
        /// "1A^2B" becomes "26^43". A null pattern throws.
        /// </summary>
        public bool EvalFirmwareVersionByHardwareIDsByVersion(string[] hardwareIds, string pattern, bool hexVersion)
        {
            if (pattern == null)
            {
                throw new NullReferenceException();
            }

            bool ret = false;

            // getVersion needs a StringBuilder not a string!
            StringBuilder getVersion = new StringBuilder(256);

            for (int i = 0; i < hardwareIds.Length; i++)
            {
                if (VersionUtilities.GetFirmwareVersionByHardwareIDs(hardwareIds[i], getVersion))
                {
                    string result = getVersion.ToString();

                    // Both conditions are required, so a non-hex version such as "1.2" is compared
                    // unchanged even when hexVersion is true.
                    result = IsHexVersion(result) && hexVersion ? HexVersionConverter(result) : result;

                    ret = LevelVersionParser.parseVersion(pattern, result);
                    break;
                }
            }
            
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Firmware HardwareIds Value to Evaluate: " + hardwareIds
                + ", Validation xmlversion: " + pattern 
                + ", getVersion: " + getVersion + 
                ", Result: " + ret);

            return ret;
        }

        /// <summary>
        /// True when the text, with carets removed, is one or more hex digits and nothing else.
        /// "1A^2B" passes, while "1.2" and "" fail. A null argument throws.
        /// </summary>
        public bool IsHexVersion(string hexVersion)
        {
            hexVersion = hexVersion.Replace("^", "");
            return System.Text.RegularExpressions.Regex.IsMatch(hexVersion, @"\A\b[0-9a-fA-F]+\b\Z");
        }

		/// <summary>
		/// True at the first version pattern the embedded controller version satisfies; it stays
		/// false when the parser has no such version.
		/// </summary>
		public bool EvalEmbeddedControllerVersionByVersion(string[] versionPatterns)
		{
			bool ret = false;
			for( int i=0; i <versionPatterns.Length; i++)
			{
				ret = EvalEmbeddedControllerVersionByVersion(versionPatterns[i]);

				if( ret)
				{
					break;
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Patterns received: " + ArrayToString(versionPatterns) +
				"Result: " + ret);

			return ret;
		}

		/// <summary>
		/// Level-pattern form of the embedded controller check, with the same early stop.
		/// </summary>
		public bool EvalEmbeddedControllerVersionByLevel(string[] levelPatterns)
		{
			bool ret = false;
			for( int i=0; i <levelPatterns.Length; i++)
			{
				ret = EvalEmbeddedControllerVersionByLevel(levelPatterns[i]);

				if( ret)
				{
					break;
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Patterns received: " + ArrayToString(levelPatterns) +
				"Result: " + ret);

			return ret;
		}

		/// <summary>
		/// A missing (null) controller version fails every pattern without calling the parser or
		/// logging.
		/// </summary>
		private bool EvalEmbeddedControllerVersionByVersion( string versionPattern)
		{
			string embeddedController = parser.EmbededControllerVersion;

			if( embeddedController == null)
			{
				return false;
			}

			bool ret = LevelVersionParser.parseVersion(versionPattern, embeddedController);

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "versionPattern: " + versionPattern + 
				" embeddedController: " + embeddedController + " result: " + ret);

			return ret;
		}

		/// <summary>
		/// Same null handling as the version variant, using parseLevel.
		/// </summary>
		private bool EvalEmbeddedControllerVersionByLevel( string levelPattern)
		{
			string embeddedController = parser.EmbededControllerVersion;

			if( embeddedController == null)
			{
				return false;
			}

			bool ret = LevelVersionParser.parseLevel(levelPattern, embeddedController);

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "levelPattern: " + levelPattern + 
				" embeddedController: " + embeddedController + " result: " + ret);

			return ret;
		}

		/// <summary>
		/// True at the first version pattern the registry build number satisfies; the registry is
		/// read again for every pattern.
		/// </summary>
		public bool EvalWindowsBuildVersionByVersion(string[] versionPatterns)
		{
			bool ret = false;
			for( int i=0; i <versionPatterns.Length; i++)
			{
				ret = EvalWindowsBuildVersionByVersion(versionPatterns[i]);

				if( ret)
				{
					break;
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Patterns received: " + ArrayToString(versionPatterns) +
				"Result: " + ret);

			return ret;
		}

		/// <summary>
		/// Level-pattern form of the Windows build check.
		/// </summary>
		public bool EvalWindowsBuildVersionByLevel(string[] levelPatterns)
		{
			bool ret = false;
			for( int i=0; i < levelPatterns.Length; i++)
			{
				ret = EvalWindowsBuildVersionByLevel(levelPatterns[i]);

				if( ret)
				{
					break;
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Patterns received: " + ArrayToString(levelPatterns) +
				"Result: " + ret);

			return ret;
		}

		/// <summary>
		/// A null registry value makes the check fail before any pattern parsing.
		/// </summary>
		private bool EvalWindowsBuildVersionByVersion( string versionPattern)
		{
			string Win10Build = GetCurrentWindowBuildVersion();

			if( Win10Build == null)
			{
				return false;
			}

			bool ret = LevelVersionParser.parseVersion(versionPattern, Win10Build);

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "versionPattern: " + versionPattern + 
				" Win10Build: " + Win10Build + " result: " + ret);

			return ret;
		}

		/// <summary>
		/// Same as above but with parseLevel.
		/// </summary>
		private bool EvalWindowsBuildVersionByLevel( string levelPattern)
		{
			string Win10Build = GetCurrentWindowBuildVersion();

			if( Win10Build == null)
			{
				return false;
			}

			bool ret = LevelVersionParser.parseLevel(levelPattern, Win10Build);

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "levelPattern: " + levelPattern + 
				" Win10Build: " + Win10Build + " result: " + ret);

			return ret;
		}

		/// <summary>
		/// Reads the CurrentBuildNumber value under HKLM Windows NT\CurrentVersion as text; the
		/// callers treat null as not found.
		/// </summary>
		private string GetCurrentWindowBuildVersion()
		{
			return RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, 
				@"SOFTWARE\Microsoft\Windows NT\CurrentVersion" , "CurrentBuildNumber");
		}

		/// <summary>
		/// Looks for a disk whose model equals the given model exactly (case-sensitive) and whose
		/// firmware satisfies the version pattern. No disk data returns false at once, without
		/// logging.
		/// </summary>
		public bool EvalHDDByVersion( string model, string versionPattern)
		{
			if( parser.DiskModelFirmware.Count == 0)
			{
				return false;
			}

			string [ ] hddFirmware = new string[ parser.DiskModelFirmware.Count];
			string [ ] hddModel = new string[ parser.DiskModelFirmware.Count];

			// Keys and values are copied into parallel arrays, and the loop relies on index i of
			// both arrays belonging to the same disk entry.
			parser.DiskModelFirmware.Keys.CopyTo( hddModel, 0);
			parser.DiskModelFirmware.Values.CopyTo( hddFirmware, 0);

			bool ret = false;

			for(int i=0; i < hddFirmware.Length; i++)
			{
				if( model == hddModel[i])
				{					
					if( LevelVersionParser.parseVersion(versionPattern, hddFirmware[i]))
					{
						ret = true;
						break;
					}
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "model: " + model + " versionPattern: "+ versionPattern + 
				" hddModel: " + ArrayToString( hddModel) +
				" hddFirmware: " + ArrayToString( hddFirmware) + 
				" result: " + ret);

			return ret;
		}

		/// <summary>
		/// Level-pattern form of the disk firmware check, with the same parallel-array pairing.
		/// </summary>
		public bool EvalHDDByLevel( string model, string levelPattern)
		{
			if( parser.DiskModelFirmware.Count == 0)
			{
				return false;
			}

			string [ ] hddFirmware = new string[ parser.DiskModelFirmware.Count];
			string [ ] hddModel = new string[ parser.DiskModelFirmware.Count];

			parser.DiskModelFirmware.Keys.CopyTo( hddModel, 0);
			parser.DiskModelFirmware.Values.CopyTo( hddFirmware, 0);

			bool ret = false;

			for(int i=0; i < hddFirmware.Length; i++)
			{
				if( model == hddModel[i])
				{					
					if( LevelVersionParser.parseLevel(levelPattern, hddFirmware[i]))
					{
						ret = true;
						break;
					}
				}
			}

			logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "model: " + model + " levelPattern: "+ levelPattern +
				" hddModel: " + ArrayToString( hddModel) +
				" hddFirmware: " + ArrayToString( hddFirmware) + 
				" result: " + ret);

			return ret;
		}

        /// <summary>
        /// Matches the gathered OS string against each pattern with parseLevel, stopping at the
        /// first match. A trailing ".*" is rewritten to "*", so "WXP-PRO.*" becomes "WXP-PRO*".
        /// "*.*" and a bare ".*" are left unchanged.
        /// </summary>
        public bool EvalOs(string[] oSs)
        {
            string os = parser.OS;
            bool ret = false;

            for (int i = 0; i < oSs.Length; i++)
            {
                string oss = oSs[i];
                if (oss.EndsWith(".*") && oss.Length > 2 && oss != "*.*")
                {
                    oss = oss.Substring(0, oss.Length - 2) + "*";
                }
                if (LevelVersionParser.parseLevel(oss, os))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " oSs: " + ArrayToString(oSs) + " os: " + os + " result: " + ret);

            return ret;
        }

        /// <summary>
        /// Checks the OS language from EnvironmentManager with parseOsLang. A missing language is
        /// replaced by the literal text "null", so only a pattern that parseOsLang matches against
        /// that text can succeed.
        /// </summary>
        public bool EvalOsLangs(string[] osLangs)
        {
            string osLang = Environment.EnvironmentManager.Instance.NLSOSLang;
            
            if (osLang == null)
            {
                osLang = "null";
            }

            bool ret = false;

            for (int i = 0; i < osLangs.Length; i++)
            {
                if (LevelVersionParser.parseOsLang(osLangs[i], osLang))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG, "osLangs: " 
                + ArrayToString(osLangs) + " osLang: " + osLang + " result: " + ret);

            return ret;
        }

		/// <summary>
		/// Unlike EvalOsLangs, this uses no pattern syntax. It passes when a trimmed entry equals
		/// the trimmed NLS value ignoring case, and a null value becomes the literal "null".
		/// </summary>
		public bool EvalOsNLangs(string[] osLangs)
		{
			string osNLang = Environment.EnvironmentManager.Instance.NLSOSNLang;
            
            if (osNLang == null)
            {
                osNLang = "null";
			}
			osNLang = osNLang.Trim();
            
			bool ret = false;

            for (int i = 0; i < osLangs.Length; i++)
            {
                if (string.Compare(osLangs[i].Trim(), osNLang, true) == 0)
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG, "osLangs: " 
				+ ArrayToString(osLangs) + " osNLang: " + osNLang + " result: " + ret);

            return ret;
		}

        /// <summary>
        /// True if any requested ID matches an entry in the parser's PnP ID list. Each ID is
        /// evaluated on its own, and only the overall result is logged.
        /// </summary>
        public bool EvalPnPID(string[] pnpIDs)
        {
            bool ret = false;

            for (int i = 0; i < pnpIDs.Length; i++)
            {
                if (EvalPnPID(pnpIDs[i]))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, " result: " + ret);

            return ret;
        }

        /// <summary>
        /// An ID without commas matches any gathered PnP ID that contains it as a substring,
        /// ignoring case. An ID with commas becomes a chain of lookaheads that requires every
        /// comma-separated part, in any order. For example, "VEN_8086,DEV_1234" becomes
        /// "(?=.*?ven_8086)(?=.*?dev_1234)".
        /// </summary>
        private bool EvalPnPID(string pnpID)
        {
            bool doingCommas = false;
            Regex pnpSearch = null;

            if (pnpID.Contains(","))
            {
                doingCommas = true;
                string fnPID = "";
                string [] pnpSubIDs = pnpID.Split(new char[] { ',' });
                foreach (string pnpSubID in pnpSubIDs)
				{
					// Empty parts from doubled or trailing commas are skipped. An ID that is only
					// commas gives an empty pattern, which matches any gathered entry.
					if( pnpSubID != string.Empty)
					{
						// Escaping keeps characters such as '&' or '\' in hardware IDs literal
						// inside the regex.
						fnPID = fnPID + "(?=.*?" + Regex.Escape(pnpSubID.ToLower()) + ")";
					}
				}

                pnpSearch = new Regex(fnPID);
            }

            CultureInfo culture = new CultureInfo(US_CULTURE, false);

            string[] pnpIDs = parser.PnPIDs;
            // Lowercased and trimmed once here; each gathered ID is lowercased with the same
            // culture inside the loop.
            string fullPnPID = pnpID.ToLower(culture).Trim();
            bool ret = false;

            for (int i = 0; i < pnpIDs.Length; i++)
            {
                if (doingCommas)
                {
					if( pnpSearch.IsMatch(pnpIDs[i].ToLower(culture).Trim()))
					{
						ret = true;
                        logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "pnpID: " + pnpID + " match " + pnpIDs[i]);
                        break;
					}
                }
                else
                {
					if( pnpIDs[i].ToLower(culture).Trim().Contains(fullPnPID))
					{
						ret = true;
                        logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "pnpID: " + pnpID + " match " + pnpIDs[i]);
                        break;
					}
                }
            }

			logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG, "Result for " + pnpID + " = " + ret);

            return ret;
        }

        /// <summary>
        /// Matches the machine's MTM from EnvironmentManager against each system pattern through
        /// LevelVersionParser and stops at the first match.
        /// </summary>
        public bool EvalSupportedSystems(string[] systems)
        {
            string system = Environment.EnvironmentManager.Instance.MTM;
            bool ret = false;

            for (int i = 0; i < systems.Length; i++)
            {
                if (LevelVersionParser.parseSypportedSystems(systems[i], system))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG, "systems: " 
				+ ArrayToString(systems) + " system: " + system + " result: " + ret);

            return ret;
		}
        /// <summary>
        /// A null gathered vendor fails immediately, without logging; otherwise each vendor pattern
        /// is tried with parseLevel.
        /// </summary>
        public bool EvalSystemVendor(string[] vendors)
        {
            string vendor = parser.SystemVendor;

            if (vendor == null)
            {
                return false;
            }

            bool ret = false;

            for (int i = 0; i < vendors.Length; i++)
            {
                if (LevelVersionParser.parseLevel(vendors[i], vendor))
                {
                    ret = true;
                    break;
                }
            }

            logger.Logger.Log( Telrevex.Util.Log.Level.DEBUG, "vendors: " 
                + ArrayToString(vendors) + " vendor: " + vendor + " result: " + ret);

            return ret;
        }

        /// <summary>
        /// Passes when the trimmed gathered CPU equals a trimmed entry under
        /// StringUtilities.Compare with true as its third argument. A null CPU returns false, and
        /// this method does not log.
        /// </summary>
        public bool EvalCPU(string[] cpus)
        {
            string cpu = parser.CPU;
            if (cpu == null)
            {
                return false;
            }

            bool ret = false;
            for (int i = 0; i < cpus.Length; i++)
			{
				if (StringUtilities.Compare(cpu.Trim(), cpus[i].Trim(), true))
				{
                    ret = true;
                    break;
				}
			}

			return ret;
        }

		// For quick testing of the EvalOs method
        static void Main()
        {
            // Builds an instance over EgatherManager.Egather and prints the results of several OS
            // patterns and one vendor pattern to the console.
            EgatherDetectionMethods egm = new EgatherDetectionMethods(Tvsu.Egather.EgatherManager.Egather);
            Console.WriteLine(egm.EvalOs( new string[] {"*"}));
            Console.WriteLine(egm.EvalOs( new string[] {"WXP-PRO.SP2"}));
            Console.WriteLine(egm.EvalOs( new string[] {"WXP-HOME.SP1"}));
            Console.WriteLine(egm.EvalOs( new string[] {"WXP-PRO.*"}));
            Console.WriteLine(egm.EvalOs( new string[] {"*.SP1"}));
            Console.WriteLine(egm.EvalOs( new string[] {"*.SP2"}));
            Console.WriteLine(egm.EvalOs( new string[] {"*.*"}));
            Console.WriteLine(egm.EvalSystemVendor( new string[] {"IBM"}));
        }
    }
}
