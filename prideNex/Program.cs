/*
 * Writes a report through XmlHelper to a given path: one section holding a table of gatherer
 * details and a table of call parameters. Execute creates the helper and opens the document, then
 * calls the two table builders, which depend on the shared static helper and settings. Each table
 * follows the same order: CreateTable, InsertCols, then CreateRow, inserts and CloseRow for each
 * row, and finally CloseTable.
 */
using System;
using System.Security.Principal;
using Provider.Util;
using Source.Util;

namespace prideNex
{
	public class Program
	{
	    /// <summary>
	    /// Assigned only in Execute; the table builders rely on it being set before they run.
	    /// </summary>
	    private static XmlHelper helper;
        private static GlobalSetting settings = GlobalSetting.Instance();

	    // Gathers Info about the Gatherer, such as Directory, version and
        // total name. adds it to the xml
        private static int GetGatherInfo()
        {
            helper.CreateTable("GATHERER INFORMATION");		
            helper.InsertCols(2);
            helper.CreateRow("Gatherer");
            helper.InsertSTR("Name", "Gatherer");
            helper.InsertSTR("Value", settings.GetFullPath("IA.exe"));
            helper.CloseRow();
            helper.CreateRow("Gatherer Version");
            helper.InsertSTR("Name", "Gatherer Version");
            helper.InsertSTR("Value", "1.00.00.00");
            helper.CloseRow();
            helper.CreateRow("Current Directory");
            helper.InsertSTR("Name", "Current Directory");
            helper.InsertSTR("Value", settings.GetFullPath(""));
            helper.CloseRow();

            string identityName = "";
            try
            {
                identityName = WindowsIdentity.GetCurrent().Name;
                identityName = identityName.Substring(identityName.LastIndexOf('\\') + 1);
            }
            catch(Exception)
            {
                // On any failure the User row is written with a null value.
                identityName = null;
            }
            
            helper.CreateRow("User");
            helper.InsertSTR("Name", "User");
            helper.InsertSTR("Value", identityName);
            helper.CloseRow();

            helper.CloseTable();

            return 0;
        }

	    // Gathers parameters of the program call and adds them 
        // to the output.
	    private static int GetParameters()
	    {
			helper.CreateTable("Parameters");		
            helper.InsertCols(2);
            string[] parameters = settings.GetParameter();
            // Row 1 always holds the executable name, so the supplied parameters are numbered from
            // 2.
            helper.CreateRow("1");
            helper.InsertDEC("Parameter", 1);
            helper.InsertSTR("Value", "IA.exe");
            helper.CloseRow();
            if(parameters != null)
            {
                int count = 2;
                for(int i = 0; i < parameters.Length; i ++)
                {
                    // Empty parameters are skipped without using up a number, so {"a", "", "b"}
                    // produces rows 2 and 3.
                    if(parameters[i].Length > 0)
                    {
                        helper.CreateRow(count.ToString());
                        helper.InsertDEC("Parameter", count);
                        helper.InsertSTR("Value", parameters[i]);
                        helper.CloseRow();
                        count++;
                    }
                }
            }
            helper.CloseTable();
            return 0;
	    }


		// Executes the program
		public static int Execute(string path)
		{
            try
            {
                helper = new XmlHelper();
                helper.CreateXml(path);
                helper.CreateSection("GATHERER INFORMATION");

                GetGatherInfo();
                GetParameters();
				
				helper.CloseSection();
            }
            catch(Exception)
            {
                // Any exception gives exit code 1, while finally still closes the XML.
                return 1;
            }
            finally
            {
                helper.CloseXml();
            }
			return 0;
        }
	}
}
