/*
 * Converts a path that names a 32-bit redirected location into its native equivalent. Each public
 * method first normalizes the path with trimOldPath. It rewrites the path only if exactly one
 * backslash-separated segment equals the target name, ignoring case. The target names are
 * syswow64, program files (x86) and wow6432node, which become system32, program files, or nothing.
 */
using System;
using System.Text;

namespace Telrevex.Util
{
    public class Wow6432
    {
        const string driver = "syswow64";
        const string program = "program files (x86)";
        const string registry = "wow6432node";

        const string trimedDriver = "system32";
        const string trimedProgram = "program files";
        /// <summary>
        /// An empty replacement leaves an empty segment, which registryRedirection removes
        /// afterwards.
        /// </summary>
        const string trimedRegistry = "";
        const char splitter = '\\';

        #region driver path Redirection

        public static string driverRedirection(string path)
        {
            string newPath = null;

            if (path == null)
            {
                return null;
            }
            path = trimOldPath(path);
            // Example: "c:\Windows\ Syswow64 \ drivers \ab c.sys" trims to
            // "c:\Windows\Syswow64\drivers\ab c.sys" and becomes "c:\Windows\system32\drivers\ab
            // c.sys". A path with two syswow64 segments is returned unchanged.
            if (isUnique(path, driver))
            {
                newPath = replace(path, driver, trimedDriver);
            }
            else
            {
                newPath = path;
            }
            return newPath;
        }

        public static string registryRedirection(string path)
        {
             string newPath = null;

            if (path == null)
            {
                return null;
            }
            path = trimOldPath(path);
            if (isUnique(path, registry))
            {
                newPath = replace(path, registry, trimedRegistry);
            }
            else
            {
                newPath = path;
            }
            // Removing the wow6432node segment leaves a double backslash, which this collapses.
            // Example: "HKEY_LOCAL_MACHINE\software\wow6432node\x" becomes
            // "HKEY_LOCAL_MACHINE\software\x".
            return newPath.Replace(@"\\", @"\");
        }

        public static string programRedirection(string path)
        {
            string newPath = null;

            if (path == null)
            {
                return null;
            }
            path = trimOldPath(path);
            if (isUnique(path, program))
            {
                newPath = replace(path, program, trimedProgram);
            }
            else
            {
                newPath = path;
            }
            return newPath;
        }

        #endregion

        #region Common Methods

        static string trimOldPath(string oldPath)
        {
            StringBuilder sb = new StringBuilder();

            if (oldPath == null)
            {
                return null;
            }

            // Drops empty segments and trims spaces around each segment. Example: "a\\b" becomes
            // "a\b" and "\\server" becomes "server". A trailing backslash survives, because the
            // separator is added after the last non-empty segment.
            string[] subpaths = oldPath.Trim().Split(splitter);
            for (int i = 0; i < subpaths.Length; i++)
            {
                if (subpaths[i].Length != 0)
                {
                    sb.Append(subpaths[i].Trim());
                    if (i < subpaths.Length - 1)
                    {
                        sb.Append(@"\");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns true only for exactly one match. A segment such as "syswow64 abc.sys" does not
        /// count, because the whole segment must equal the name.
        /// </summary>
        static bool isUnique(string path, string wowPath)
        {
            int result = 0;

            string[] subPaths = path.Split(splitter);

            foreach (string subPath in subPaths)
            {
                if (subPath.ToLower() == wowPath.ToLower())
                {
                    result++;
                }
            }
            if (result == 1)
            {
                return true;
            }
            return false;
        }

        static string replace(string path, string oldSub, string newSub)
        {
            StringBuilder sb = new StringBuilder();

            string[] oldSubPath = path.Split(splitter);
            for (int i = 0; i < oldSubPath.Length; i++)
            {
                if (oldSubPath[i].ToLower() == oldSub.ToLower())
                {
                    // The substituted segment is written in lower case, while all other segments
                    // keep their original case.
                    sb.Append(newSub.ToLower());
                }
                else
                {
                    sb.Append(oldSubPath[i]);
                }

                if (i < oldSubPath.Length - 1)
                {
                    sb.Append(@"\");
                }
            }

            return sb.ToString();
        }
        #endregion


        /// <summary>
        /// Prints sample conversions, including the zero-match, one-match and two-match cases, then
        /// waits for a line of console input.
        /// </summary>
        public static void Main()
        {
            Console.WriteLine(driverRedirection(@"c:\Windows\ Syswow64 \ drivers \ab c.sys"));
            Console.WriteLine(driverRedirection(@"c:\windows\sysWow64\drivers\syswow64 abc.sys"));
            Console.WriteLine(driverRedirection(@"c:\windows\syswow64\syswOW64\drivers\syswo w64abc.sys"));
            Console.WriteLine(programRedirection(@"c:\program files (x86)\lenovo\abc.exe"));
            Console.WriteLine(registryRedirection(@"HKEY_LOCAL_MACHINE\software\wow6432node\evritra\package builder"));
            Console.ReadLine();
        }
    }
}
