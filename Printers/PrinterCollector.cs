/*
 * Queries WMI for installed printers and writes them into an XML report. Execute opens the file
 * and a PRINTERS section, then GetInstalledPrinters fills a single table with one row per printer,
 * both going through the shared static helper. The helper calls nest in order (file, section,
 * table, row) and are closed in reverse.
 */
using Provider.Util;
using System;
using System.Management;

namespace Printers
{
    class PrinterCollector
    {
        private static XmlHelper helper;        

        public static int Execute(string path)
        {
            try
            {
                helper = new XmlHelper();

                helper.CreateXml(path);
                helper.CreateSection("PRINTERS");

                GetInstalledPrinters();

                helper.CloseSection();
            }
            catch (Exception)
            {
                // Any exception while writing returns 1. The finally block still closes the file,
                // but a section or table opened before the failure is left unclosed.
                return 1;
            }
            finally
            {
                helper.CloseXml();
            }
            return 0;
        }
        private static int GetInstalledPrinters()
        {
            helper.CreateTable("Installed Printers");
            // Eight columns, matching the eight InsertSTR calls made for each row.
            helper.InsertCols(8);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"select DeviceID, DriverName, Default, Local, Network, PortName, ServerName, ShareName from win32_printer");
            foreach (ManagementObject printer in searcher.Get())
            {
                // A property with no value becomes an empty string, so every row still gets eight
                // cells. The DeviceID also labels the row.
                string value = printer.Properties["DeviceID"].Value?.ToString() ?? "";
                helper.CreateRow(value);

                helper.InsertSTR("Device ID", value);
                value = printer.Properties["DriverName"].Value?.ToString() ?? "";
                helper.InsertSTR("Driver Name", value);
                value = printer.Properties["Default"].Value?.ToString() ?? "";
                helper.InsertSTR("Default", value);
                value = printer.Properties["Local"].Value?.ToString() ?? "";
                helper.InsertSTR("Local", value);
                value = printer.Properties["Network"].Value?.ToString() ?? "";
                helper.InsertSTR("Network", value);
                value = printer.Properties["Portname"].Value?.ToString() ?? "";
                helper.InsertSTR("Port name", value);
                value = printer.Properties["Servername"].Value?.ToString() ?? "";
                helper.InsertSTR("Server name", value);
                value = printer.Properties["Sharename"].Value?.ToString() ?? "";
                helper.InsertSTR("Share name", value);

                helper.CloseRow();
            }
            helper.CloseTable();
            return 0;
        }
    }
}
