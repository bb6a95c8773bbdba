using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel
{
	/// <summary>Resumes after a reboot the installation that the engine left for it: the updates it saved as
	/// INSTALL_AFTER_REBOOT, with the Run entry "ContinueAfterReboot" (Tvsu.exe CONTINUEINSTALL SHOWGUI [-exporttowmi]).
	/// </summary>
	public class ContinueAfterReboot
	{
		private const string EXPORTTOWMI = "-exporttowmi";

		/// <summary>Installs the saved updates, showing the installation progress
		/// </summary>
		/// <param name="arguments">the arguments after CONTINUEINSTALL</param>
		public void StartAfterReboot(string[] arguments)
		{
			foreach (string argument in arguments)
			{
				if (Telrevex.Util.StringUtilities.Compare(EXPORTTOWMI, argument, true))
				{
					EnvironmentManager.ExportToWmi = true;
				}
			}

			Update[] updates = SuSdk.Instance.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
			TvsuLogger.Instance.Info("Continue after reboot: " + updates.Length + " updates to install");
			if (updates.Length == 0)
			{
				return;
			}

			EnvironmentManager.UpdatesToInstallForOOBE = updates;
			GUIManager.StartInstallProgressGUI();
		}
	}
}
