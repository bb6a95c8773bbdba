/*
 * Runs an update's installer through WindowsServiceInstaller.ExecuteShell using the package's own
 * paths, then decides success from the exit code. Before running, it checks the signature of the
 * install executable (when there is no extract command) or of the extract executable under
 * update.LocalPath. On a failed check it returns false with code 1000 and records the update id.
 * Non-preload updates are extracted and run from LocalPath, while preload updates run from
 * ServerURL without extraction. The exit code is matched against cancel codes, an expected
 * return-code list, or a failure bit mask, in that order.
 */
using System;
using System.Collections;

using Evritra.CertificateValidation;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Gur;

using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Tvsu.GenericPackageInstaller
{
    /// <summary>
    /// This installer go for the portion of SUClient.exe to use existing path to call installer.
    /// The path used will not be changed.
    /// </summary>
    public class ShellInstaller : GenericPackageInstaller
    {
        /// <summary>
        /// The installer's exit code, kept in a field so the code matching after the try block can
        /// read it.
        /// </summary>
        private int output = Int32.MinValue;

        public ShellInstaller(Update update)
            : base(update)
        {
        }

        public override bool InstallUpdate(ref int iReturnCode)
        {
            InstallCommands ic = null;
            bool result = false;
            int i = 0;
            long[] rcs = new long[0];
            bool bRCcancel = false;
            try
            {
                ic = update.GetInstallCommands;
                // With no extract command, the install command's own executable is the file whose
                // signature is checked.
                if (ic.ExtractCommand == null || ic.ExtractCommand.Length == 0)
                {
                    GetCmdArgs(PathExpander.getExpandedPath(ic.InstallCommand, true), ref cmd, ref args);
                    TrustStatus trustStatus = FileValidator.GetTrustStatus(cmd);
                    if (trustStatus != TrustStatus.Trusted)
                    {
                        if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                        {
                            Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                        }
                        // 1000 is the signature-failure code; ServiceInstaller treats the same
                        // value from its service by adding the id to UpdatesSignatureFailed.
                        iReturnCode = 1000;
                        if (trustStatus == TrustStatus.NotFound)
                        {
                            logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed because file is not found, ID:" + update.Id);
                            Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed because file is not found, ID:" + update.Id);
                        }
                        else
                        {
                            logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed, ID:" + update.Id);
                            Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed, ID:" + update.Id);
                        }
                        SetInstallerExtractedEvent();
                        return false;
                    }
                }
                else
                {
                    // Rewrites the literal extract folder into the %PACKAGEPATH% token. For "x.exe
                    // /DIR=C:\pkg /s", skipping "/DIR" plus one character gives "C:\pkg /s", which
                    // is cut at the first space to "C:\pkg". That path is replaced in the extract,
                    // install, INF and manual commands, and the commands are then read again.
                    if (!update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%"))
                    {
                        String packagePath = update.Package.ExtractCommand.Command;
                        packagePath = packagePath.Substring(packagePath.IndexOf("/DIR") + 5);
                        if (packagePath.Contains(" "))
                        {
                            packagePath = packagePath.Substring(0,packagePath.IndexOf(" "));
                        }
                        update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(packagePath, "%PACKAGEPATH%");
                        if (ic.InstallCommand != null)
                            update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(packagePath, "%PACKAGEPATH%");
                        if (ic.InfFile != null)
                            update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(packagePath, "%PACKAGEPATH%");
                        if (update.Package.ManualInstall!=null)
                        update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(packagePath, "%PACKAGEPATH%");
                        ic = update.GetInstallCommands;
                    }
                    GetCmdArgs(PathExpander.getExpandedPath(ic.InstallCommand, true), ref cmd, ref args);

                    // Keeps the text through ".exe", e.g. "setup.exe /s" becomes "setup.exe", and
                    // checks that file under update.LocalPath.
                    String extractString = ic.ExtractCommand.Substring(0, ic.ExtractCommand.ToLower().IndexOf(".exe") + 4);
                    TrustStatus extractTrustStatus = FileValidator.GetTrustStatus(update.LocalPath + extractString);
                    if (extractTrustStatus != TrustStatus.Trusted)
                    {
                        if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                        {
                            Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                        }
                        iReturnCode = 1000;
                        if (extractTrustStatus == TrustStatus.NotFound)
                        {
                            logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed because file is not found, ID:" + update.Id);
                            Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed because file is not found, ID:" + update.Id);
                        }
                        else
                        {
                            logger.Logger.Log(Level.SEVERE, "Package Signature Verification Failed, ID:" + update.Id);
                            Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed, ID:" + update.Id);
                        }
                        SetInstallerExtractedEvent();
                        return false;
                    }
                }

                // Preload packages are used in place, so only other repository types are extracted
                // first.
                if (update.RepositoryType != RepositoryTypes.PRELOAD)
                    ExtractFiles(ic.ExtractCommand);    
                progress = 75;
                // A missing command only sets result here; the shell run below still happens and
                // its code is still matched.
                if (FileExist(cmd) == false)
                {
                    result = FILE_NOT_FOUND;
                }
                
                logger.Logger.Log(Level.INFO, String.Format("Update {0} is being install using Windows Service", update.Title));

                // Preload installers run from the server location, and all others from the local
                // extract path.
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                {
                    output = WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
                }
                else
                {
                    output = WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
                }
                
                iReturnCode = output;
            }
            catch (Exception)
            {
                // Any failure before or during execution returns false directly and skips the code
                // matching; finally still sets progress to 100.
                logger.Logger.Log(Level.WARNING, String.Format("An error ocurred trying to install {0} update", update.Title));
                return false;
            }
            finally
            {
                progress = 100;
            }
            // An exit code listed in RCcancel takes priority over the normal return-code rules.
            if (ic != null && ic.RCcancel != "")
            {
                rcs = StringUtilities.ExtractDataFromRCString(ic.RCcancel);
                for (i = 0; i < rcs.Length; i++)
                {
                    if (rcs[i] == output)
                    {
                        bRCcancel = true;
                        break;
                    }
                }
            }

            if(true == bRCcancel)
            {
                // A matching cancel code always ends with result false; a malformed cancel list
                // also gives false.
                if (StringUtilities.ValidateReturnCode(ic.RCcancel) == false)
                {
                    result = false;
                    logger.Logger.Log(Level.INFO, String.Format("Error format of return codes"));
                }
                else
                {
                    rcs = StringUtilities.ExtractDataFromRCString(ic.RCcancel);
                    for (i = 0; i < rcs.Length; i++)
                    {
                        if (rcs[i] == output)
                        {
                            result = false;
                            break;
                        }
                    }
                    logger.Logger.Log(Level.INFO, String.Format("Expected return cancel code: " + ic.RCcancel + ", Installation return code: " + output.ToString()));
                }
            }
            else
            {
                // RETURNCODE: success only if the exit code appears in the RC list. Otherwise
                // result keeps its earlier value, false unless set by the missing-file check.
                if (ic != null && ic.ReturnType == ReturnCodeType.RETURNCODE)
                {
                    if (StringUtilities.ValidateReturnCode(ic.RC) == false)
                    {
                        result = false;
                        logger.Logger.Log(Level.INFO, String.Format("Error format of return codes"));
                    }
                    else
                    {
                        rcs = StringUtilities.ExtractDataFromRCString(ic.RC);
                        for (i = 0; i < rcs.Length; i++)
                        {
                            if (rcs[i] == output)
                            {
                                result = true;
                                break;
                            }
                        }
                        logger.Logger.Log(Level.INFO, String.Format("Expected return code: " + ic.RC + ", Installation return code: " + output.ToString()));
                    }
                }
                else if (ic != null && ic.ReturnType ==ReturnCodeType.RETURNFAILURE)
                {
                    // RETURNFAILURE: each mask is ANDed with the exit code, and any set bit means
                    // failure. With exit code 6 and mask 4, fail is 4, binary "100", and
                    // fail_array collects the 1-based bit position 3. A zero result for every mask
                    // leaves result true.
                    if (StringUtilities.ValidateRCfailure(ic.RCfailure) == false)
                    {
                        result = false;
                        logger.Logger.Log(Level.INFO, String.Format("Error format of failure return codes"));
                    }
                    else
                    {
                        long fail = 0;
                        rcs = StringUtilities.ExtractDataFromRCFailureString(ic.RCfailure);
                        for (i = 0; i < rcs.Length; i++)
                        {
                            fail = rcs[i] & output;
                            if (fail == 0)
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                                string s = Convert.ToString(fail, 2);
                                ArrayList fail_array = new ArrayList();
                                for (i = s.Length; i > 0; i--)
                                {
                                    if (s.Substring(i - 1, 1) == "1")
                                        fail_array.Add(s.Length + 1 - i);
                                }
                                break;
                            }
                        }
                        logger.Logger.Log(Level.INFO, String.Format("Expected failure return code: " + ic.RCfailure + ", Installation return code: " + output.ToString()));
                    }
                }
            }

            return result;
       }


    }
}
