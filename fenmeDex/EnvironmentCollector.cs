/*
 * Writes environment variables into an XML document at a given path, under one "ENVIRONMENT"
 * section holding three two-column tables. The first two tables hold system-wide and per-user
 * variables read through WMI's Win32_Environment class, and the third holds the current process's
 * variables. Execute creates the shared static helper and must run first, because the three
 * private readers write through that field. Each reader opens a table, writes one row per variable
 * with a name cell and a value cell, then closes the table, keeping the calls nested inside the
 * section. Any exception skips the remaining tables and makes Execute return 1, and the document
 * is closed in both cases.
 */
using System;
using System.Collections;
using System.Management;
using Provider.Util;

namespace fenmeDex
{
    internal class EnvironmentCollector
    {
        /// <summary>
        /// Replaced on every Execute call; the readers assume it has already been set.
        /// </summary>
        private static XmlHelper helper = null;

        /// <summary>
        /// get system environemnt variables
        /// </summary>
        private static int GetSystemEnvironmentVariables()
        {
            helper.CreateTable("System");
            helper.InsertCols(2);
            // SystemVariable=true selects variables defined for the whole machine rather than for
            // a user account.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Environment Where SystemVariable=true"))
            {
                foreach (ManagementObject o in searcher.Get())
                {
                    string strtmp;

                    // Insert Variable Name
                    strtmp = (o.Properties["Name"].Value == null) ? "" : o.Properties["Name"].Value.ToString();
                    helper.CreateRow(strtmp);
                    helper.InsertSTR("Variable Name", strtmp);

                    // Insert Value
                    strtmp = (o.Properties["VariableValue"].Value == null) ? "" : o.Properties["VariableValue"].Value.ToString();
                    helper.InsertSTR("Value", strtmp);
                    helper.CloseRow();
                }
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// get user environemnt variables
        /// </summary>
        private static int GetUserEnvironmentVariables()
        {
            helper.CreateTable("User");
            helper.InsertCols(2);
            // Entries whose UserName begins with "NT AUTHORITY" are left out.
            string query = "Select UserName, Name, VariableValue from Win32_Environment Where SystemVariable=false and not UserName like \"NT AUTHORITY%\"";
            var OSVersion = Environment.OSVersion;

            // On OS version 5.0 the query drops the UserName filter, so entries for every account
            // are listed.
            if (OSVersion.Version.Major == 5 && OSVersion.Version.Minor == 0)
            {
                query = "Select UserName, Name, VariableValue from Win32_Environment Where SystemVariable=false";
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject o in searcher.Get())
                {
                    string strtmp;
                    strtmp = (o.Properties["Name"].Value == null) ? "" : o.Properties["Name"].Value.ToString();
                    helper.CreateRow(strtmp);
                    helper.InsertSTR("Variable Name", strtmp);
                    strtmp = (o.Properties["VariableValue"].Value == null) ? "" : o.Properties["VariableValue"].Value.ToString();
                    helper.InsertSTR("Value", strtmp);
                    helper.CloseRow();
                }
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// get current environemnt variables
        /// </summary>
        private static int GetCurrentEnvironmentVariables()
        {
            helper.CreateTable("Current");
            helper.InsertCols(2);

            // Read from the running process itself rather than through WMI, with keys and values
            // null-checked the same way.
            foreach (DictionaryEntry de in Environment.GetEnvironmentVariables())
            {
                string strtmp;
                strtmp = (de.Key == null) ? "" : de.Key.ToString();
                helper.CreateRow(strtmp);
                helper.InsertSTR("Variable Name", strtmp);
                strtmp = (de.Value == null) ? "" : de.Value.ToString();
                helper.InsertSTR("Value", strtmp);
                helper.CloseRow();
            }
            helper.CloseTable();

            return 0;
        }

        public static int Execute(string path)
        {
            try
            {
                helper = new XmlHelper();
                helper.CreateXml(path);
                helper.CreateSection("ENVIRONMENT");
                GetSystemEnvironmentVariables();
                GetUserEnvironmentVariables();
                GetCurrentEnvironmentVariables();
                helper.CloseSection();
            }
            catch (Exception)
            {
                // A failure in any step skips the readers after it, and 1 is returned instead of
                // 0.
                return 1;
            }
            finally
            {
                // Runs on success and failure alike, so the document is also closed after a
                // partial write.
                helper.CloseXml();
            }
            return 0;
        }
    }
}
