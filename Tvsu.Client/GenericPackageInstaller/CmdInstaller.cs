/*
 * Installs a package whose install type is a command line. It rewrites old-schema extract folders
 * to %PACKAGEPATH% and checks the signature of the executable it relies on, then extracts the
 * package unless it is a preload and runs the install command through WindowsServiceInstaller. The
 * command's exit code is stored in output and then judged against the update's cancel, success or
 * failure-bitmask code lists. Progress goes from the base class's 25 through 50 and 75, and the
 * finally block sets it to 100 whenever the try block is left. A signature failure returns false
 * with iReturnCode 1000 and records the update ID in EnvironmentManager.UpdatesSignatureFailed.
 */
using System;
using System.Management;
using Telrevex.Util.Log;
using Telrevex.Util;
using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Engine;
using Tvsu.Beans;
using Tvsu.GenericPackageInstaller;
using System.Security.Cryptography.X509Certificates;
using Evritra.CertificateValidation;
using Tvsu.Environment;
using Tvsu.Gur;
using Telrevex.XmlPackageProcessor;
using Log = Telrevex.Util.Log;
using TrustStatus = Evritra.CertificateValidation.TrustStatus;

namespace Tvsu.GenericPackageInstaller
{
    public class CmdInstaller : GenericPackageInstaller
    {
        /// <summary>
        /// Exit code of the install command. It keeps int.MinValue until ExecuteCommand returns,
        /// and every return-code check after the try block compares against it.
        /// </summary>
        private int output = int.MinValue;

        public CmdInstaller(Update update) : base(update)
        {
        }

        /// <summary>
        /// Returns true only when the exit code passes the check chosen by the update's return-code
        /// settings. iReturnCode receives the exit code, or 1000 when a signature check fails. Any
        /// exception inside the try block is logged and yields false.
        /// </summary>
        public override bool InstallUpdate(ref int iReturnCode)
        {
            InstallCommands installCommands = null;
            bool installationSuccess = false;
            int i = 0;
            bool isCancelReturnCode = false;
            long[] rcecancelArray = new long[] { };

            try
            {
                installCommands = update.GetInstallCommands;
                // With no install commands there is nothing to run, but the extracted event is
                // still signaled so anything waiting on it is released.
                if (installCommands == null)
                {
                    SetInstallerExtractedEvent();
                    return false;
                }

                // Without an extract command, the executable whose signature is checked is the
                // install command's own, after %PACKAGEPATH% is expanded and the line is split
                // into cmd and args.
                if (installCommands.ExtractCommand == null || installCommands.ExtractCommand.Length == 0)
                {
                    //this extraction is with latest schema
                    GetCmdArgs(PathExpander.getExpandedPath(installCommands.InstallCommand, true), ref cmd, ref args);//%PACKAGEPATH%\\ 
                    var trustStatus = FileValidator.GetTrustStatus(cmd);
                    if (trustStatus != TrustStatus.Trusted)
                    {
                        // The Contains check keeps each update ID in the shared failure list at
                        // most once across repeated attempts.
                        if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                        {
                            EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                        }
                        // 1000 is the code this class reports for a signature failure, in both
                        // schema branches.
                        iReturnCode = 1000;
                        if (trustStatus == TrustStatus.FileNotFound)
                        {
                            logger.Logger.Log(Telrevex.Util.Log.Level.ERROR 
                                , $"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                            MetricCollection.Exception($"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                        }
                        else
                        {
                            logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, $"Package Signature Verification Failed, ID:{update.Id}");
                            MetricCollection.Exception($"Package Signature Verification Failed, ID:{update.Id}");
                        }
                        SetInstallerExtractedEvent();
                        return false;
                    }
                }
                else
                {
                    //the extraction with old schema
                    if (!update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%"))
                    {
                        // An old-schema extract command names its target folder after "/DIR" plus
                        // one separator character. That folder text is cut out and replaced with
                        // %PACKAGEPATH% in the extract, install and manual install commands. For
                        // example, "x.exe /DIR=C:\Pkg /S" gives the folder "C:\Pkg", so the
                        // command becomes "x.exe /DIR=%PACKAGEPATH% /S".
                        var path = update.Package.ExtractCommand.Command;
                        path = path.Substring(path.IndexOf("/DIR") + 5);
                        if (path.Contains(" "))
                        {
                            path = path.Substring(0, path.IndexOf(" "));
                        }
                        update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(path, "%PACKAGEPATH%");
                        if (installCommands.InstallCommand != null)
                        {
                            update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(path, "%PACKAGEPATH%");
                        }
                        if (update.Package.ManualInstall != null)
                        {
                            update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(path, "%PACKAGEPATH%");
                        }
                        // The install commands are read again so that the rewritten command
                        // strings are the ones used below.
                        installCommands = update.GetInstallCommands;
                    }
                    GetCmdArgs(PathExpander.getExpandedPath(installCommands.InstallCommand, true), ref cmd, ref args);     //%PACKAGEPATH%\\
                    // The extractor's file name is everything up to and including the first
                    // ".exe", matched case-insensitively, so "Setup.EXE -s" gives "Setup.EXE". It
                    // is appended directly to LocalPath, so LocalPath needs its trailing
                    // separator.
                    string fileName = installCommands.ExtractCommand.Substring(0, installCommands.ExtractCommand.ToLower().IndexOf(".exe") + 4);
                    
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
                            logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, $"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                            MetricCollection.Exception($"Package Signature Verification Failed because file is not found, ID:{update.Id}");
                        }
                        else
                        {
                            logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, $"Package Signature Verification Failed, ID:{update.Id}");
                            MetricCollection.Exception($"Package Signature Verification Failed, ID:{update.Id}");
                        }
                        SetInstallerExtractedEvent();
                        return false;
                    }
                }

                // Preload packages skip extraction and later run from ServerURL instead of
                // LocalPath.
                if (update.RepositoryType != RepositoryTypes.PRELOAD)
                {
                    ExtractFiles(installCommands.ExtractCommand);
                }
                progress = 75;

                // A missing command only sets the result to the FILE_NOT_FOUND field's value; the
                // command is still passed to the service below.
                if (!FileExist(cmd))
                {
                    installationSuccess = FILE_NOT_FOUND;
                }

                logger.Logger.Log(Log.Level.INFO, string.Format("Update {0} is being install using Windows Service", update.Title));

                // The working location handed to the service is ServerURL for preload packages and
                // LocalPath otherwise. The reboot type is passed only when the package defines
                // one.
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                {
                    if (update.Package.Reboot != null)
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, update.ServerURL, cmd, args, update.Package.Reboot.Type);
                    }
                    else
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, update.ServerURL, cmd, args);
                    }
                }
                else
                {
                    if (update.Package.Reboot != null)
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, update.LocalPath, cmd, args, update.Package.Reboot.Type);
                    }
                    else
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, update.LocalPath, cmd, args);
                    }
                }

                iReturnCode = output;
            }
            catch(Exception ex)
            {
                logger.Logger.Log(Log.Level.WARNING, string.Format("An error ocurred trying to install {0} update", update.Title));
                return false;
            }
            finally
            {
                progress = 100;
            }

            // RCcancel codes take priority: if the exit code appears in that list, the cancel
            // branch decides the result and the RC and RCfailure checks are skipped.
            if (installCommands != null && installCommands.RCcancel != "")
            {
                rcecancelArray = StringUtilities.ExtractDataFromRCString(installCommands.RCcancel);

                for (i = 0; (i < rcecancelArray.Length); i++)
                {
                    if (rcecancelArray[i] == output)
                    {
                        isCancelReturnCode = true;
                        break;
                    }
                }
            }

            // For a cancel code the result stays false, with one exception: a dpinst update with a
            // non-negative exit code counts as success. An RCcancel string that fails validation
            // also gives false.
            if(isCancelReturnCode)
            {
                if (!StringUtilities.ValidateReturnCode(installCommands.RCcancel))
                {
                    installationSuccess = false;
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Error format of return codes"));
                }
                else if (IsDpinstUpdate(update))
                {
                    // Dpinst updates are judged only by sign: any exit code of zero or more is
                    // success, whatever the code lists hold.
                    if (output >= 0)
                        installationSuccess = true;
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Is dpinst update, Installation return code: " + output.ToString() + ", check result is: " + installationSuccess.ToString()));
                }
                else
                {
                    for (i = 0; i < rcecancelArray.Length; i++)
                    {
                        if (rcecancelArray[i] == output)
                        {
                            installationSuccess = false;
                            break;
                        }
                    }
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Expected return cancel code: " + installCommands.RCcancel + ", Installation return code: " + output.ToString()));
                }
            }
            else if (installCommands != null && installCommands.ReturnType == ReturnCodeType.RCCODE)
            {
                if (!StringUtilities.ValidateReturnCode(installCommands.RC))
                {
                    installationSuccess = false;
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Error format of return codes"));
                }
                else if (IsDpinstUpdate(update))
                {
                    if (output >= 0)
                        installationSuccess = true;
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Is dpinst update, Installation return code: " + output.ToString() + ", check result is: " + installationSuccess.ToString()));
                }
                else
                {
                    // An RCCODE update succeeds only if the exit code is one of the values parsed
                    // from RC. If RC parses to 0 and 5, an exit code of 5 succeeds and 1 fails.
                    long[] rceindexdata = new long[] { };
                    rceindexdata = StringUtilities.ExtractDataFromRCString(installCommands.RC);
                    
                    for (i = 0; (i < rceindexdata.Length); i++)
                    {
                        if (rceindexdata[i] == output)
                        {
                            installationSuccess = true;
                            break;
                        }
                    }
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Expected return code: " + installCommands.RC + ", Installation return code: " + output.ToString()));
                } 
            }
            else if (installCommands != null && installCommands.ReturnType == ReturnCodeType.RCFAILURE)
            {
                if(!StringUtilities.ValidateRCfailure(installCommands.RCfailure))
                {
                    installationSuccess = false;
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Error format of failure return codes"));
                }
                else
                {
                    long registervalue = 0;
                    long[] rcefaultindexdata = new long[] { };
                    // Each mask parsed from RCfailure is ANDed with the exit code. A zero result
                    // sets success and moves on; the first nonzero result sets failure and stops.
                    // With mask 4, exit code 6 gives 4 and fails, while exit code 3 gives 0 and
                    // passes. An empty mask list or an RCfailure string that fails validation
                    // leaves the result false.
                    rcefaultindexdata = StringUtilities.ExtractDataFromRCFailureString(installCommands.RCfailure);
                    for (i = 0; i < rcefaultindexdata.Length; i++)
                    {
                        registervalue = rcefaultindexdata[i] & output; //Or "bitwise and" between the value of the expression and the value returned
                        if (registervalue == 0)
                        {
                            installationSuccess = true;
                        }
                        else
                        {
                            installationSuccess = false;
                            string t = Convert.ToString(registervalue, 2);
                            System.Collections.ArrayList failurecode = new System.Collections.ArrayList();
                            for (i = t.Length; i > 0; i--)
                            {
                                if (t.Substring(i - 1, 1) == "1")
                                {
                                    failurecode.Add((t.Length + 1) - i);
                                }
                            }
                            break;
                        }
                    }
                    logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Expected failure return code: " + installCommands.RCfailure + ", Installation return code: " + output.ToString()));
                }
            }

            // An update that matched no cancel code and whose return type is neither RCCODE nor
            // RCFAILURE returns false.
            return installationSuccess;
        }

        /// <summary>
        /// Treats the update as dpinst when the first install command line, lowercased, contains
        /// "dpinst" before its first ".exe"; "%PACKAGEPATH%\DPInst64.exe /q" qualifies. A missing
        /// or empty command list, or a command without ".exe", gives false.
        /// </summary>
        private bool IsDpinstUpdate(Update update)
        {
            bool isDpinst = false;
            if (update.Package.Install.Cmdline != null && update.Package.Install.Cmdline.Length > 0)
            {
                var cmd = update.Package.Install.Cmdline[0].Commad.ToLower();
                int exeIndex = cmd.IndexOf(".exe");
                if (exeIndex != -1)
                {
                    if (cmd.Substring(0, exeIndex).Contains("dpinst"))
                    {
                        isDpinst = true;
                    }

                }
            }
            return isDpinst;
        }
    }
}
