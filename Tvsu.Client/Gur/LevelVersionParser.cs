/*
 * Matches lowercased level, version, supported-system and OS language strings against patterns
 * that may contain the "*" wildcard, and returns true on a match. Each public method is static and
 * stands alone. All of them share one logger and write the pattern, value or result to it at debug
 * level. parseLevel handles leading, trailing and enclosing wildcards plus special Windows level
 * tags. parseSypportedSystems treats plain patterns as prefixes and splits others on the first
 * star, parseOsLang accepts only "*" or an exact match, and parseVersion hands the comparison to a
 * Version object, while Main is a console driver that prints sample results.
 */
using System;
using Telrevex.Util.Log;

namespace Tvsu.Gur
{
    public class LevelVersionParser
    {
        // Attribute to log
        private static Tvsu.Util.Log.TvsuLogger tvsuLog = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Null inputs become empty and both inputs are lowercased, so matching ignores case. Two
        /// empty inputs return false, but the pattern "*" alone matches any value, including an
        /// empty one.
        /// </summary>
        public static bool parseLevel(String pattern, String val)
        {
            String wildcard = "*";
            if (pattern == null)
            {
                pattern = "";
            }
            if (val == null)
            {
                val = "";
            }
            pattern = pattern.ToLower();
            val = val.ToLower();
            tvsuLog.Logger.Log(Level.DEBUG, "Pattern Received: '" + pattern + "', Value Received: '" + val + "'");
            bool retVal = false;
            if (val.Equals("") && pattern.Equals(""))
            {
                return retVal;
            }
            // Pattern starts and ends with *
            if (pattern.StartsWith(wildcard) && pattern.EndsWith(wildcard))
            {
                int length = 0;
                // For "*" alone the pattern length is 1, so length stays 0 and strOp is empty.
                // Substring(1, 0) on a one-character string is legal, and an empty strOp matches
                // at index 0.
                if (pattern.Length - 2 >= 0)
                {
                    length = pattern.Length - 2;
                }
                String strOp = pattern.Substring(1, length);
                // max is the last start index where strOp still fits. For "*sp*" against
                // "win10.sp1", strOp is "sp" and max is 9-2=7, and the window at index 6 matches.
                // If val is shorter than strOp, max is negative, the loop never runs and the
                // result is false.
                int max = val.Length - length;
                for (int pat = 0; pat <= max; pat++)
                {
                    if (strOp.Equals(val.Substring(pat, strOp.Length)))
                    {
                        retVal = true;
                        // Moves pat past max so the scan stops after the first hit.
                        pat = (max + 1);
                    }
                }
            }
            else if (pattern.EndsWith(wildcard))
            {
                int length = pattern.Length - 1;
                String strOp = pattern.Substring(0, length);
                // These three tags match only the bare tag or a ".sp" suffix. So "win8*" accepts
                // "win8" and "win8.sp1" but rejects "win81", which the plain prefix test below
                // would accept.
                if (pattern == "win8*")
                {
                    if (val == "win8" || val.StartsWith("win8.sp"))
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else if (pattern == "win81*")
                {
                    if (val == "win81" || val.StartsWith("win81.sp"))
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else if (pattern == "win10*")
                {
                    if (val == "win10" || val.StartsWith("win10.sp"))
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else if (val.StartsWith(strOp))
                {
                    retVal = true;
                }
                else if (pattern.EndsWith("." + wildcard))
                {
                    if (!retVal)
                    {
                        tvsuLog.Logger.Log(Level.DEBUG, "Level Parser second check!!!");
                        // Reached only when the prefix test fails on a pattern ending in ".*".
                        // strOp without its trailing dot must equal val, so "7.*" also matches the
                        // bare "7".
                        if (val.Equals(strOp.Substring(0, (strOp.Length - 1))))
                        {
                            retVal = true;
                        }
                    }
                }
            }
            // Pattern starts with *
            else if (pattern.StartsWith(wildcard))
            {
                // strOp is everything after the leading star and is matched as a suffix, so "*sp1"
                // matches "win10.sp1".
                int length = pattern.Length - 1;
                String strOp = pattern.Substring(1, length);
                if (val.EndsWith(strOp))
                {
                    retVal = true;
                }
            }
            else
            {
                // With no wildcard at either end, the strings must be equal after lowercasing.
                retVal = val.Equals(pattern);
            }
            tvsuLog.Logger.Log(Level.DEBUG, "Comparation Result: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Unlike parseLevel, there is no null handling here, so a null argument throws at ToLower.
        /// The result comes from CompareTo on a Version built from val, given the pattern text.
        /// </summary>
        public static bool parseVersion(String pattern, String val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();
            tvsuLog.Logger.Log(Level.DEBUG, "Pattern Received: '" + pattern + "', Value Received: '" + val + "'");
            bool compareResult = new Version(val).CompareTo(pattern);
            tvsuLog.Logger.Log(Level.DEBUG, "Pattern: '" + pattern + "', Value: '" + val + "' Compare Result: " + compareResult);
            return compareResult;
        }
        /// <summary>
        /// Lowercasing happens before the try, so a null argument throws instead of returning
        /// false. Any exception inside the try is logged and printed, and the method returns false.
        /// </summary>
        public static bool parseSypportedSystems(String pattern, String val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();
            bool retVal = false;
            try
            {
                int indOpen = pattern.IndexOf('*');
                if (validateSystem(pattern) && validateSystem(val))
                {
                    if (indOpen == -1)
                    {
                        // Without a star the pattern acts as a prefix, so "1234567" matches
                        // "12345678" but not "123".
                        retVal = val.StartsWith(pattern);
                        tvsuLog.Logger.Log(Level.DEBUG, "\nPattern: " + pattern + "\nValue:   " + val + "\nNo * result:  " + retVal);
                    }
                    else if (pattern.EndsWith("*"))
                    {
                        retVal = val.StartsWith(pattern.Substring(0, pattern.Length - 1));
                        tvsuLog.Logger.Log(Level.DEBUG, "\nPattern: " + pattern + "\nValue:   " + val + "\nEndsWith * result:  " + retVal);
                    }
                    else
                    {
                        Console.WriteLine(pattern + " = " + indOpen + "\nSubString: " + pattern.Substring(0, indOpen) + "\nValue: " + val);
                        // Splits at the first star: val must start with the text before it and end
                        // with the text after it, so "1234*67" matches "1234A67" but not "12345".
                        // The two parts are tested separately, so they may overlap, and "12*23"
                        // matches "123". Any later star stays literal in the suffix.
                        retVal = val.StartsWith(pattern.Substring(0, indOpen)) &&
                                 val.EndsWith(pattern.Substring(indOpen + 1, pattern.Length - (indOpen + 1)));
                        tvsuLog.Logger.Log(Level.DEBUG, "\nPattern: " + pattern + "\nValue:   " + val + "\nContain * result:  " + retVal);

                    }
                }
            }
            catch (Exception e)
            {
                tvsuLog.Logger.Log(Level.DEBUG, "Exception Catch\n", e);
                Console.WriteLine(e.StackTrace);
            }
            return retVal;
        }

        public static bool parseOsLang(String pattern, String val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();
            bool ret = false;
            if (pattern == null || val == null)
            {
                throw new NullReferenceException("Null values are not valid");
            }
            // "*" matches any value; otherwise the strings must be exactly equal after
            // lowercasing.
            if (pattern.Equals("*"))
            {
                ret = true;
            }
            else
            {
                ret = pattern.Equals(val);
            }
            tvsuLog.Logger.Log(Level.DEBUG, "Parsing OSLang. Pattern: " + pattern + " Value: " + val + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// Accepts every string, so the guard in parseSypportedSystems always passes.
        /// </summary>
        private static bool validateSystem(String val)
        {
            return true;
        }
        /// <summary>
        /// Prints the three groups of parseSypportedSystems results, calls parseVersion once, then
        /// waits for Enter. The version strings assigned first are replaced before they are used.
        /// </summary>
        public static void Main(string[] args)
        {
            String wildcard = "*";
            wildcard = "2.01.111.4";
            String a = "2.01.111.3";
            String b = "2.01.211.3";
            String z = "2.01.111.4";
            String c = "2.02.111.2";
            String e = "3.02.111.2";
            String g = "2.02.111";

            Console.WriteLine("SupportedSystem Parser Test");
            wildcard = "1234567";
            a = "123";
            b = "1234567";
            z = "12345678";
            c = "123A567";
            e = "1234";
            // The first row uses wildcard as the pattern. The second row swaps the arguments, so
            // each test string acts as the pattern against "1234567".
            Console.WriteLine("No *:\n"+parseSypportedSystems(wildcard, a)+ ", " + parseSypportedSystems(wildcard, b) + ", " + parseSypportedSystems(wildcard, z) + ", " + parseSypportedSystems(wildcard, c)+ ", " + parseSypportedSystems(wildcard, e)
                + "\n" + parseSypportedSystems(a, wildcard) + ", " + parseSypportedSystems(b, wildcard) + ", " + parseSypportedSystems(z, wildcard) + ", " + parseSypportedSystems(c, wildcard) + ", " + parseSypportedSystems(e, wildcard));
            wildcard = "1234*";
            String d = "12345*";
            String f = "123456*";
            a = "1234";
            b = "12345";
            z = "123456";
            c = "1234567";
            e = "1234A643";
            Console.WriteLine("EndsWith *:\n" + parseSypportedSystems(wildcard, a) + ", " + parseSypportedSystems(wildcard, b) + ", " + parseSypportedSystems(wildcard, z) + ", " + parseSypportedSystems(wildcard, c) + ", " + parseSypportedSystems(wildcard, e)
                + "\n" + parseSypportedSystems(d, a) + ", " + parseSypportedSystems(d, b) + ", " + parseSypportedSystems(d, z) + ", " + parseSypportedSystems(d, c) + ", " + parseSypportedSystems(d, e)
                + "\n" + parseSypportedSystems(f, a) + ", " + parseSypportedSystems(f, b) + ", " + parseSypportedSystems(f, z) + ", " + parseSypportedSystems(f, c) + ", " + parseSypportedSystems(f, e));

            wildcard = "1234*67";
            d = "12345*7";
            a = "1234A67";
            b = "12345";
            z = "123456";
            c = "1234567";
            e = "1234AB7";
            g = "1234A643";
            Console.WriteLine("Contain *:\n" + parseSypportedSystems(wildcard, a) + ", " + parseSypportedSystems(wildcard, b) + ", " + parseSypportedSystems(wildcard, z) + ", " + parseSypportedSystems(wildcard, c) + ", " + parseSypportedSystems(wildcard, e) + ", " + parseSypportedSystems(wildcard, g)
                + "\n" + parseSypportedSystems(d, a) + ", " + parseSypportedSystems(d, b) + ", " + parseSypportedSystems(d, z) + ", " + parseSypportedSystems(d, c) + ", " + parseSypportedSystems(d, e) + ", " + parseSypportedSystems(d, g));


            // The result is not printed, so it shows up only in the debug log lines that
            // parseVersion writes.
            parseVersion("2.01.2 ^ 2.643", "2.1.5b0");

            Console.ReadLine();

        }
    }
}
