/*
 * Runs an update's manual install command. It reads the update's manual install commands and
 * verifies a signature: the install command's when there is no extract command, otherwise the
 * extract executable's. Unless the update is a preload it then extracts the package, and it starts
 * the command through the Windows service as either an exe or a shell command. A signature failure
 * sets the return code to 1000, records the update id in the shared failed-signature list and
 * returns false. Any exception is logged and also returns false.
 */
namespace Tvsu.GenericPackageInstaller
{
	using System;

	using Tvsu.Beans;
	using Evritra.CertificateValidation;

	/// <summary>
	/// Installs an update through its manual install command.
	/// </summary>
	public class ManualInstaller : GenericPackageInstaller
	{
		public ManualInstaller(Update update):base(update)
		{}

		/// <summary>
		/// Runs the Manual Installer of the update.
		/// </summary>
		/// <param name="iReturnCode">Receives the return code of the installation</param>
		/// <returns>Return true if Manual Installer is executed successfull else return false</returns>
		public override bool InstallUpdate(ref int iReturnCode)
		{
			ManualInstallCommands installCmds=null;
			try
			{
				// With no manual install commands, the method signals the extracted event and
				// returns false without setting iReturnCode.
				installCmds=update.GetManualInstallCommands;
				if(installCmds==null)
				{
					SetInstallerExtractedEvent();
					return false;
				}

				if(installCmds.ExtractCommand==null || installCmds.ExtractCommand.Length==0)
				{
					// With no extract command, the install command itself is verified. GetCmdArgs
					// splits the expanded command into the cmd and args fields, which the later
					// existence checks and the execution use.
					GetCmdArgs(Tvsu.Gur.PathExpander.getExpandedPath(installCmds.ManualInstallCommand, true), ref cmd, ref args);
                    TrustStatus status = FileValidator.GetTrustStatus(cmd);
				    if (status != TrustStatus.TrustOK)
				    {
						iReturnCode = 1000;
						// The id is added only if it is absent, so repeated attempts leave a
						// single entry.
						if (!Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id)) Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						if (status == TrustStatus.FileNotExist)
						{
							logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Package Signature Verification Failed because file is not found, ID:" + update.Id);
							Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed because file is not found, ID:" + update.Id);
						}
						else
						{
							logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Package Signature Verification Failed, ID:" + update.Id);
							Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed, ID:" + update.Id);
						}
						SetInstallerExtractedEvent();
						return false;
					}
				}
				else
				{
					// Replaces the literal extraction directory with %PACKAGEPATH% in the extract,
					// install, INF and manual install commands. For 'x.exe /DIR C:\pkg\a /S', the
					// text after '/DIR' plus one more character, cut at the first space, is
					// 'C:\pkg\a', and every occurrence of it becomes the placeholder.
					if(update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%") ==false)
					{
						string expandedPath = update.Package.ExtractCommand.Command;
						expandedPath = expandedPath.Substring(expandedPath.IndexOf("/DIR")+5);
						if(expandedPath.Contains(" "))
							expandedPath = expandedPath.Substring(0, expandedPath.IndexOf(" "));

						update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(expandedPath, "%PACKAGEPATH%");
						if (update.Package.Install.Cmdline != null)
						{
							update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(expandedPath, "%PACKAGEPATH%");
						}
						if(update.Package.Install.INFCmd!=null)
						{
							update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(expandedPath, "%PACKAGEPATH%");
						}
						if(update.Package.ManualInstall!=null)
						{
							update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(expandedPath, "%PACKAGEPATH%");
						}

						// Re-read so that installCmds reflects the rewritten package commands.
						installCmds = update.GetManualInstallCommands;
					}

					GetCmdArgs(Tvsu.Gur.PathExpander.getExpandedPath(installCmds.ManualInstallCommand, true), ref cmd, ref args);

                    //Signature Verification for the extract executable
                    string executableFile = installCmds.ExtractCommand.Substring(0, installCmds.ExtractCommand.ToLower().IndexOf(".exe") + 4);
                    // The extract executable is the extract command up to and including '.exe'
                    // ('setup.exe /s' gives 'setup.exe'), resolved against the update's local
                    // folder.
                    TrustStatus status = FileValidator.GetTrustStatus(System.IO.Path.Combine(update.LocalPath, executableFile));
                    if (status != TrustStatus.TrustOK)
                    {
						iReturnCode = 1000;
						if (!Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id)) Tvsu.Environment.EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						if (status == TrustStatus.FileNotExist)
						{
							logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Package Signature Verification Failed because file is not found, ID:" + update.Id);
							Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed because file is not found, ID:" + update.Id);
						}
						else
						{
							logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Package Signature Verification Failed, ID:" + update.Id);
							Tvsu.Util.MetricCollection.Exception("Package Signature Verification Failed, ID:" + update.Id);
						}
						SetInstallerExtractedEvent();
						return false;
					}
				}

				//extract here unless the update is a preload
				if(update.RepositoryType!= RepositoryTypes.PRELOAD)
				{
					// For non-preload updates, extraction runs only when the command file is
					// missing; if the file already exists, the extracted event is signalled
					// instead.
					if(!FileExist(cmd))
						ExtractFiles(installCmds.ExtractCommand);
					else
						SetInstallerExtractedEvent();
				}

				// Checked again after extraction; a file that is still missing sets iReturnCode to
				// -1 and returns FILE_NOT_FOUND.
				if(!FileExist(cmd))
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, string.Format("Update {0} manual install file is not exist", update.Title));
					iReturnCode=-1;
					return FILE_NOT_FOUND;
				}
                
				
				logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, string.Format("Update {0} is being install using Windows Service", update.Title));

				if(update.Package.ManualInstall.Type == Telrevex.XmlPackageProcessor.ManualInstallType.Exe)
				{
					// Preload updates run from the server location and others from the local path;
					// the service's result becomes iReturnCode.
					if(update.RepositoryType==RepositoryTypes.PRELOAD)
						iReturnCode=Tvsu.Engine.WindowsServiceInstaller.ExecuteCommand(update.ServerURL, cmd, args);
					else
						iReturnCode=Tvsu.Engine.WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
				}
				else if(update.Package.ManualInstall.Type == Telrevex.XmlPackageProcessor.ManualInstallType.Shell)
				{
					if(update.RepositoryType==RepositoryTypes.PRELOAD)
						iReturnCode=Tvsu.Engine.WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
					else
						iReturnCode=Tvsu.Engine.WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
				}
			}
			catch(Exception)
			{
				// Any exception from the steps above is logged and reported as failure, and
				// iReturnCode keeps whatever value it held when the exception was thrown.
				logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, string.Format("An error ocurred trying to install {0} update", update.Title));
				return false;
			}
			return true;
		}

	}
}
