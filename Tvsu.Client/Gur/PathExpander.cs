using System;
using System.Text.RegularExpressions;
using Tvsu.Environment;

namespace Tvsu.Gur
{
    /// <summary>
    /// Expands the variables that descriptors write in paths and command lines (%PACKAGEPATH%, %WINDOWS%, ...).
    /// </summary>
    public class PathExpander
    {
        private static readonly Regex VARIABLE = new Regex("%([A-Za-z0-9_]+)%");

        public static string getExpandedPath(string path)
        {
            return getExpandedPath(path, false);
        }

        /// <summary>
        /// Replaces the descriptor variables; with expandEnvironment set (command lines) the other %NAME%
        /// tokens are taken from the process environment too.
        /// </summary>
        public static string getExpandedPath(string path, bool expandEnvironment)
        {
            if (path == null)
            {
                return null;
            }
            string expanded = VARIABLE.Replace(path.Trim(), delegate(Match m)
            {
                string value = GetVariable(m.Groups[1].Value.ToUpperInvariant());
                return value != null ? value.TrimEnd('\\') : m.Value;
            });
            return expandEnvironment ? System.Environment.ExpandEnvironmentVariables(expanded) : expanded;
        }

        private static string GetVariable(string name)
        {
            switch (name)
            {
                case "PACKAGEPATH":
                    return System.Environment.CurrentDirectory;
                case "WINDOWS":
                    return System.Environment.GetEnvironmentVariable("windir");
                case "SYSTEM":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                case "TEMP":
                    return System.IO.Path.GetTempPath();
                case "DESKTOP":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                case "MYDOCUMENTS":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                case "PROGRAMS":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                case "STARTUP":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                case "ALLUSERS":
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                case "SWDISTAPP":
                    return EnvironmentManager.InstallDirectory;
                case "MTM":
                    return EnvironmentManager.Instance.MTM;
                default:
                    return null;
            }
        }
    }
}
