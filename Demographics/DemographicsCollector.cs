/*
 * Writes a DEMOGRAPHICS section to the XML file at the given path, holding one two-column
 * Name/Value table of asset values and one of user values, both read from machine-wide registry
 * keys. Execute creates the document and then calls GetAssetDG and GetUserDG in turn. Both append
 * their rows through the shared static helper, so helper must be created before either runs.
 * Execute returns 1 on any exception and 0 otherwise.
 */
using System;
using Microsoft.Win32;
using Provider.Util;

namespace Demographics {
    internal class DemographicsCollector {

        /// <summary>
        /// Shared by every method during a run and replaced on each Execute call.
        /// </summary>
        private static XmlHelper helper;

        public static int Execute (string path) {
            try {
                helper = new XmlHelper();
                helper.CreateXml(path);

                helper.CreateSection("DEMOGRAPHICS");

                GetAssetDG();
                GetUserDG();

                helper.CloseSection();
            }
            catch (Exception) {
                // Any failure, including a registry value of an unexpected type in the casts
                // below, yields 1, and the partly written output is still closed by the finally
                // block.
                return 1;
            }
            finally {
                helper.CloseXml();
            }

            return 0;
        }

        private static int GetAssetDG () {
            RegistryKey asset = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IBM\System Information Gatherer\Demographics\assetform");
            // When the key is absent no table is written, and the 1 returned here is ignored by
            // Execute, so the section can hold zero, one or two tables.
            if (asset == null) {
                return 1;
            }

            helper.CreateTable("Asset Demographics");
            helper.InsertCols(2);
            ReadRegAndAddRow(asset, "address_1");
            ReadRegAndAddRow(asset, "address_2");
            ReadRegAndAddRow(asset, "assettag");
            ReadRegAndAddRow(asset, "assettype");
            ReadRegAndAddRow(asset, "custom1");
            ReadRegAndAddRow(asset, "custom2");
            ReadRegAndAddRow(asset, "custom3");
            ReadRegAndAddRow(asset, "custom4");
            ReadRegAndAddRow(asset, "custom5");
            ReadRegAndAddRow(asset, "custom6");
            ReadRegAndAddRow(asset, "custom7");
            ReadRegAndAddRow(asset, "custom8");
            ReadRegAndAddRow(asset, "custom9");
            helper.CreateRow();
            // floor is read as an integer, defaulting to 0, so it gets its own row instead of the
            // string cast in ReadRegAndAddRow; a DWORD of 3 gives Value "3", while a string value
            // makes the cast throw.
            int floor = (int)asset.GetValue("floor", 0);
            helper.InsertSTR("Name", "floor");
            helper.InsertSTR("Value", floor.ToString());
            helper.CloseRow();
            ReadRegAndAddRow(asset, "location");
            ReadRegAndAddRow(asset, "room");
            helper.CloseTable();
            return 0;
        }

        private static int ReadRegAndAddRow (RegistryKey key, string valuename) {
            // A missing value becomes "unknown"; a value stored as a non-string type makes this
            // cast throw, and Execute then returns 1.
            string value = (string)key.GetValue(valuename, "unknown");

            helper.CreateRow();
            helper.InsertSTR("Name", valuename);
            helper.InsertSTR("Value", value);
            helper.CloseRow();

            return 0;
        }

        private static int GetUserDG () {
            // Follows the asset table's layout, with floor written in its alphabetical place among
            // the rows.
            RegistryKey user = Registry.LocalMachine.OpenSubKey(@"Software\IBM\System Information Gatherer\Demographics\userform");
            if (user == null) {
                return 1;
            }

            helper.CreateTable("User Demographics");
            helper.InsertCols(2);
            ReadRegAndAddRow(user, "address_1");
            ReadRegAndAddRow(user, "address_2");
            ReadRegAndAddRow(user, "company");
            ReadRegAndAddRow(user, "department");
            ReadRegAndAddRow(user, "email");
            ReadRegAndAddRow(user, "employeeid");
            helper.CreateRow();
            int floor = (int)user.GetValue("floor", 0);
            helper.InsertSTR("Name", "floor");
            helper.InsertSTR("Value", floor.ToString());
            helper.CloseRow();
            ReadRegAndAddRow(user, "forename");
            ReadRegAndAddRow(user, "initials");
            ReadRegAndAddRow(user, "location");
            ReadRegAndAddRow(user, "org");
            ReadRegAndAddRow(user, "room");
            ReadRegAndAddRow(user, "surname");
            ReadRegAndAddRow(user, "team");
            ReadRegAndAddRow(user, "userid");
            helper.CloseTable();

            return 0;
        }
    }
}
