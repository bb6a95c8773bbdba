/*
 * Chooses the installer for an update. When the current user name contains "evritra_tmp", both
 * automatic and manual installs go to ServiceInstaller with the matching install type. Otherwise
 * automatic installs are chosen by the package's install type and manual ones use ManualInstaller.
 */
using System;
using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsu.Engine;

using Tvsu.GenericPackageInstaller;
using Telrevex.DataTypes;

namespace Tvsu.GenericPackageInstaller
{
    public class GenericPackageInstallerFactory
    {
        public static GenericPackageInstaller GetInstaller(Update update)
        {
            if (!string.IsNullOrEmpty(System.Environment.UserName) && System.Environment.UserName.Contains("evritra_tmp"))
            {
                return new ServiceInstaller(update, InstallType.INSTALL); 
            }
            else
            {
                return GetInstallerFromService(update);
            }
        }



        public static GenericPackageInstaller GetInstallerFromService(Update update)
        {
            // Command, shell and setup install types map to CmdInstaller, ShellInstaller and
            // InfInstaller; any other type throws.
            switch (update.Package.Install.Type)
            {
                case Telrevex.XmlPackageProcessor.InstallType.CMD_INSTALLER_TYPE:
                    return new CmdInstaller(update);
                case Telrevex.XmlPackageProcessor.InstallType.SHELL_INSTALLER_TYPE:
                    return new ShellInstaller(update);
                case Telrevex.XmlPackageProcessor.InstallType.SETUP_INSTALLER_TYPE:
                    return new InfInstaller(update);
                default:
                    throw new Exception(string.Format("Intallation {0} type is not supported", update.Package.Install.Type));
            }
        }




        public static GenericPackageInstaller GetManualInstaller(Update update)
        {
            if (!string.IsNullOrEmpty(System.Environment.UserName) && System.Environment.UserName.Contains("evritra_tmp"))
            {
                return new ServiceInstaller(update, InstallType.MANUALINSTALL);
            }
            else
            {
                return new ManualInstaller(update);
            }
        }
    } 
}
