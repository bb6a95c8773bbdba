/*
 * Opens the localized help file and the license notice through a connector object. It acts only
 * while the server process the connector depends on is running. Each public method swallows every
 * exception, so a failure never reaches the calling screen. A help path is the help file under the
 * install directory, optionally followed by a page suffix chosen from the current screen.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tvsu;
using Tvsu.Environment;
using Tvsu.Nls;
using Tvsu.Util.Log;
using Telrevex;
using Telrevex.Util;

namespace Tvsukernel.Logic
{
	/**
	 * Launches "SystemUpdateHelp.chm" with logical path.
	 */
	public class HelpManager {
		private TvsuLogger logger = TvsuLogger.Instance;

		/**
		 * Avoid creating an instance of this.
		 */
		private HelpManager() {
		}

		/**
		 * -- private method --
		 * Gets the help file path for the given screen. Empty string is not found. 
		 */
		private static string GetHelpShortcut(string screen) {
			// A screen that matches no case keeps the empty suffix, so the help file opens at its
			// default page; a null screen throws at the first Equals.
			string path = "";

			// Several screens share a page; for example, search progress, user information, pick
			// list and up-to-date all map to getnew.htm.
			if (screen.Equals(ScreenNames.WELCOME)) {
				path = "::/welcome.htm";
			} else if (screen.Equals(ScreenNames.SEARCH_PROGRESS)) {
				path = "::/getnew.htm";
			} else if (screen.Equals(ScreenNames.USER_INFORMATION)) {
				path = "::/getnew.htm";
			} else if (screen.Equals(ScreenNames.PICK_LIST)) {
				path = "::/getnew.htm";
				
			} else if (screen.Equals(ScreenNames.REVIEW_UPDATES)) {
				path = "::/install.htm";
			} else if (screen.Equals(ScreenNames.INSTALL_PROGRESS)) {
				path = "::/install.htm";
			} else if (screen.Equals(ScreenNames.RESULTS)) {
				path = "::/install.htm";
				
			} else if (screen.Equals(ScreenNames.UP_TO_DATE)) {
				path = "::/getnew.htm";
				
			} else if (screen.Equals(ScreenNames.DEFERRED)) {
				path = "::/instdef.htm";
			} else if (screen.Equals(ScreenNames.HISTORY)) {
				path = "::/viewhist.htm";
			} else if (screen.Equals(ScreenNames.SCHEDULE_UPDATES)) {
				path = "::/schedule.htm";
			} else if (screen.Equals(ScreenNames.HIDDEN)) {
				path = "::/resthid.htm";
			}

			return path;
		}

		public static void ShowHelp() {
			try {
				if (ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess)) {
					var connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
					// The path is built by plain concatenation, so InstallDirectory must end with
					// a separator; the language folder comes from the active NLS language.
					var path = EnvironmentManager.InstallDirectory + "resources\\translated\\" +
					           NlsResources.Instance.ActiveLanguage + "\\help\\" + "SystemUpdateHelp.chm";
					connector.DoEvent(UNCRemoting.UNCAction.OpenFile, path);
				}
			} catch {
			}
		}

		public static void ShowHelp(string currentscreen) {
			try {
				if (ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess)) {
					var connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
					// With the suffix, the RESULTS screen, for example, produces a path ending in
					// SystemUpdateHelp.chm::/install.htm, which opens that page inside the help
					// file.
					var path = EnvironmentManager.InstallDirectory + "resources\\translated\\" +
					           NlsResources.Instance.ActiveLanguage + "\\help\\" + "SystemUpdateHelp.chm" +
					           GetHelpShortcut(currentscreen);
					connector.DoEvent(UNCRemoting.UNCAction.OpenFile, path);
				}
			} catch {
			}
		}

		public static void ShowOSCLicense() {
			try {
				if (ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess)) {
					var connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
					var path = EnvironmentManager.InstallDirectory +
					           "resources\\noTranslated\\strings\\EvritraSystemUpdate_OSC_NOTICE.txt";

					// Marks the notice file read-only with attrib before opening it, and waits for
					// cmd to exit so the attribute is set before the file is shown.
					var cmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
						"system32\\cmd.exe");
					using (var process = new Process {
						StartInfo = {
							WorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
								"System32"),
							FileName = cmd,
							Arguments = "/c attrib +r \"" + path + "\"",
							CreateNoWindow = false,
							WindowStyle = ProcessWindowStyle.Hidden,
							UseShellExecute = false
						}
					}) {
						process.Start();
						process.WaitForExit();
					}

					connector.DoEvent(UNCRemoting.UNCAction.OpenSilentFile, path);
				}
			} catch {
			}
		}
	}
}
