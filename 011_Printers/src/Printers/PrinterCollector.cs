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
            helper.InsertCols(8);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"select DeviceID, DriverName, Default, Local, Network, PortName, ServerName, ShareName from win32_printer");
            foreach (ManagementObject i in searcher.Get())
            {
                string x = i.Properties["DeviceID"].Value?.ToString() ?? "";
                helper.CreateRow(x);

                helper.InsertSTR("Device ID", x);
                x = i.Properties["DriverName"].Value?.ToString() ?? "";
                helper.InsertSTR("Driver Name", x);
                x = i.Properties["Default"].Value?.ToString() ?? "";
                helper.InsertSTR("Default", x);
                x = i.Properties["Local"].Value?.ToString() ?? "";
                helper.InsertSTR("Local", x);
                x = i.Properties["Network"].Value?.ToString() ?? "";
                helper.InsertSTR("Network", x);
                x = i.Properties["Portname"].Value?.ToString() ?? "";
                helper.InsertSTR("Port name", x);
                x = i.Properties["Servername"].Value?.ToString() ?? "";
                helper.InsertSTR("Server name", x);
                x = i.Properties["Sharename"].Value?.ToString() ?? "";
                helper.InsertSTR("Share name", x);

                helper.CloseRow();
            }
            helper.CloseTable();
            return 0;
        }
    }
}
