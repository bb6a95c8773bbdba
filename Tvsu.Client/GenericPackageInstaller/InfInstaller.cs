/*
 * Installs a package through an INF file matched against hardware IDs. As in CmdInstaller, it
 * first rewrites old-schema "/DIR" folders to %PACKAGEPATH%, checks the signature of the extractor
 * executable, and extracts unless the package is a preload. It then resolves the INF path, parses
 * it with INFParser for hardware IDs, and asks the Windows service to install against each ID in
 * turn. If none succeeds, it retries the same IDs as compatible IDs. The first nonzero result from
 * the service counts as success and stops further attempts.
 */
using System;
using Tvsu.Environment;
using Tvsu.Engine;
using Tvsu.Beans;
using Tvsu.Util.Log;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Telrevex.Util.Log;
using Evritra.CertificateValidation;
using Tvsu.Gur;
using Tvsu.Util;
using Log = Telrevex.Util.Log;
using TrustStatus = Evritra.CertificateValidation.TrustStatus;

namespace Tvsu.GenericPackageInstaller
{
    public class InfInstaller : GenericPackageInstaller
    {
        private const string PACKAGEPATH = "%PACKAGEPATH%";

        [MarshalAs(UnmanagedType.LPStr)]
        private string infFilePath;

        public InfInstaller(Update update)
            : base(update)
        {
        }

        /// <summary>
        /// Returns true when any INF install attempt succeeds. iReturnCode becomes 1000 on a
        /// signature failure, -1 when the INF file cannot be found, and 0 after any failed hardware
        /// ID attempt. Exceptions are logged and give false, with progress still set to 100.
        /// </summary>
        public override bool InstallUpdate(ref int iReturnCode)
        {
            char[] charsToTrim = new char[] { ',' };
            bool installationSuccess = false;
            InstallCommands installCommands = null;
            string[] hardwareIDs = null;

            try
            {
                installCommands = update.GetInstallCommands;

                // Applies the same /DIR folder rewrite as CmdInstaller, extended to the INF file
                // path, so every command resolves against %PACKAGEPATH%.
                if(!update.Package.ExtractCommand.Command.Contains(PACKAGEPATH))
                {
                    var path = update.Package.ExtractCommand.Command;
                    path = path.Substring(path.IndexOf("/DIR") + 5);
                    if(path.Contains(" "))
                    {
                        path = path.Substring(0, path.IndexOf(" "));
                    }
                    update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(path, PACKAGEPATH);
                    if (installCommands.InstallCommand != null) //Replace the current path For the actual package path
                    {
                        update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(path, PACKAGEPATH);
                    }
                    if (installCommands.InfFile != null)    //Replace the current path For the actual package path
                    {
                        update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(path, PACKAGEPATH);
                    }
                    if (update.Package.ManualInstall != null)
                    {
                        update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(path, PACKAGEPATH);
                    }
                    installCommands = update.GetInstallCommands;
                }


                //Get a certificate verification for the installer that extracts the updates , not the updates themself
                string fileName = installCommands.ExtractCommand.Substring(0, installCommands.ExtractCommand.ToLower().IndexOf(".exe") + 4);
                
                // The file name runs up to the first ".exe" of the extract command and is appended
                // straight to LocalPath. On failure the ID is recorded once in the shared list,
                // and the extracted event is signaled before returning.
                TrustStatus extractStatus = FileValidator.GetTrustStatus(update.LocalPath + fileName);
                if (extractStatus != TrustStatus.Trusted)
                {
                    if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                    {
                        EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                    }
                    iReturnCode = 1000;
                    if (extractStatus == TrustStatus.FileNotFound)
                    {
                        logger.Logger.Log(Log.Level.ERROR, $"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                        MetricCollection.Exception($"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                    }
                    else
                    {
                        logger.Logger.Log(Log.Level.ERROR, $"Package Signature Verification Failed, ID:{update.Id}");
                        MetricCollection.Exception($"Package Signature Verification Failed, ID:{update.Id}");
                    }
                    SetInstallerExtractedEvent();
                    return false;
                }
                if (update.RepositoryType != RepositoryTypes.PRELOAD)
                {
                    ExtractFiles(installCommands.ExtractCommand);
                }
                progress = 75;
                
                //For a preload update the current directory changes to the update's server location
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                {
                    // Setting CurrentDirectory changes it for the whole process, so later relative
                    // paths, including an INF path left unexpanded, resolve against ServerURL.
                    System.Environment.CurrentDirectory = update.ServerURL;
                }
                //Here is the inf file verification
                if (GenericPackageInstaller.FileExist(PathExpander.getExpandedPath("%PACKAGEPATH%\\" + installCommands.InfFile)))
                {
                    // The INF name is tried first inside the expanded package folder. If it is
                    // found there, both infFilePath and the command's InfFile take the full path;
                    // otherwise InfFile is kept as given, absolute or relative to the current
                    // directory.
                    infFilePath = PathExpander.getExpandedPath("%PACKAGEPATH%\\" + installCommands.InfFile);
                    installCommands.InfFile = PathExpander.getExpandedPath("%PACKAGEPATH%\\" + installCommands.InfFile);
                }else
                {
                    infFilePath = installCommands.InfFile;
                }

                // A missing INF file returns the FILE_NOT_FOUND field's value with iReturnCode -1
                // and skips every service call.
                if (!FileExist(installCommands.InfFile))
                {
                    logger.Logger.Log(Log.Level.INFO, string.Format("File {0} do not exist", installCommands.InfFile));
                    installationSuccess = FILE_NOT_FOUND;
                    iReturnCode = -1;
                    return installationSuccess;
                }

                INFParser infParser = new INFParser(installCommands.InfFile, installCommands.Manufacturer, installCommands.DeviceDescriptors);

                // HardwareID is split on commas: "A,B" gives two IDs tried in that order, and a
                // trailing comma adds an empty entry that is tried as well.
                hardwareIDs = infParser.HardwareID.Split(charsToTrim);
                foreach (string hardwareID in hardwareIDs)
                {
                    logger.Info(string.Format("Installing {0} update with hardware id: {1}", update.Title, hardwareID));
                    logger.Logger.Log(Log.Level.DEBUG, "Values to use for the INF installation (the windows service is required)-> INF path: " + installCommands.InfFile + ", HardwareID: " + hardwareID);
                    // A nonzero result from ExecuteInf is treated as success and ends the loop.
                    // Each failure sets iReturnCode to 0 and moves on to the next ID.
                    if (WindowsServiceInstaller.ExecuteInf(EnvironmentManager.GetAppDataFolder(), installCommands.InfFile, hardwareID) != 0)    //it is Installer and copy files path
                    {
                        installationSuccess = true;
                        logger.Logger.Log(Log.Level.INFO, string.Format("{0}update with hardware ID {1} was installed succesfully under windows service", update.Title, hardwareID));
                        break;
                    }
                    else
                    {
                        iReturnCode = 0;
                        logger.Logger.Log(Log.Level.WARNING, string.Format("{0} update installation failed with hardware id {1}", update.Title, hardwareID));
                    }
                }

                if (!installationSuccess)
                {
                    // Only when no hardware ID succeeded is the same list retried as compatible
                    // IDs, with the same nonzero-means-success rule.
                    foreach (string compatibleHardwareID in hardwareIDs)
                    {
                        logger.Info(string.Format("Installing {0} update with compatible id: {1}", update.Title, compatibleHardwareID));
                        if (WindowsServiceInstaller.ExecuteInfByCompatibleID(EnvironmentManager.GetAppDataFolder(), installCommands.InfFile, compatibleHardwareID) != 0)
                        {
                            installationSuccess = true;
                            logger.Logger.Log(Log.Level.INFO, string.Format("{0}update with compatible hardware ID {1} was installed succesfully under windows service", update.Title, compatibleHardwareID));
                            break;
                        }
                        else
                        {
                            iReturnCode = 0;
                            logger.Logger.Log(Log.Level.WARNING, string.Format("{0} update installation failed with hardware id {1}", update.Title, compatibleHardwareID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Log.Level.WARNING, string.Format("An error ocurred trying to install {0} update", update.Title));
            }
            finally
            {
                progress = 100;
            }
            return installationSuccess;
        }
    }
}
