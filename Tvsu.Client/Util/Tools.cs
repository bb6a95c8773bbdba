/*
 * Static helpers for the update client, grouped loosely by concern. WMI work probes `root\CIMV2`
 * and, on a `ManagementException`, restarts the winmgmt service once before retrying. Service
 * control runs `ConfigService.exe` from the registry install directory, and it kills processes
 * through `DllImportWrapper.KillProcessFunc` when that delegate is set. Update arrays are tallied
 * into a `ResultsInfo` or merged, and critical updates are written to `criticalupdates.xml` plus
 * an ETW message on Windows 6.2 and later. `WriteXML` and `UpdateXMLFailure` share that file and
 * carry its `lastUpdate` attribute forward. The OS version parts are cached in static fields after
 * their first successful WMI read.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;
using Tvsu.ETW;
using Tvsu.UpdateHistory;
using Telrevex.Util;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using Tvsu.Egather;
using System.Text;
using System.Linq;
using Common.telrevex_util;

namespace Tvsu.Util
{
	public class Tools
	{
		/// <summary>
		/// Vendor values; only `THINK` is ever returned by `SystemVendor`.
		/// </summary>
		public enum Vendor
		{
			INVALID,
			EVRITRA,
			THINK,
			/// <summary>
			/// `OTHER` shares value 0 with `INVALID`, so the two compare equal and cannot be told
			/// apart.
			/// </summary>
			OTHER = INVALID
		}

		public enum YesNo
		{
			YES,
			NO
		}

		/// <summary>
		/// Holds only three distinct values; each later name is an alias, and comparisons cannot
		/// distinguish an alias from its target.
		/// </summary>
		public enum SchedulerLockOption
		{
			SHOW,
			HIDE,
			DISABLE,
			Scheduler = HIDE,
			Negotiation = DISABLE,
			NO_SCHEDULER = HIDE,
			NO_ACCESS = DISABLE
		}

		/// <summary>
		/// Mirrors the native `SERVICE_STATUS_PROCESS` as nine sequential 32-bit fields, so
		/// `Marshal.PtrToStructure` can fill it from the buffer returned by `QueryServiceStatusEx`.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal sealed class SERVICE_STATUS_PROCESS
		{
			[MarshalAs(UnmanagedType.U4)]
			public uint dwServiceType;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwCurrentState;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwControlsAccepted;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwWin32ExitCode;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwServiceSpecificExitCode;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwCheckPoint;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwWaitHint;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwProcessId;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwServiceFlags;
		}

		internal const int ERROR_INSUFFICIENT_BUFFER = 122;
		/// <summary>
		/// Info level 0 asks `QueryServiceStatusEx` for `SERVICE_STATUS_PROCESS` data.
		/// </summary>
		internal const int SC_STATUS_PROCESS_INFO = 0;

		private static Tvsu.Util.Log.TvsuLogger tvsuLogger = Tvsu.Util.Log.TvsuLogger.Instance;

		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[DllImport("wininet", EntryPoint = "InternetGetConnectedState")]
		public static extern bool InternetGetConnectedState(ref uint lpdwFlags, uint dwReserved);

		/// <summary>
		/// Disabling redirection per thread returns a token in `oldValue`; that same token must be
		/// handed to `Wow64RevertWow64FsRedirection` afterwards.
		/// </summary>
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Wow64DisableWow64FsRedirection", SetLastError = true)]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Wow64RevertWow64FsRedirection", SetLastError = true)]
		public static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[DllImport("advapi32.dll", SetLastError = true)]
		internal static extern bool QueryServiceStatusEx(
			SafeHandle hService,
			int infoLevel,
			IntPtr lpBuffer,
			uint cbBufSize,
			out uint pcbBytesNeeded);

		/// <summary>
		/// Uses the two-call pattern: a zero-size query learns the buffer size, then a second query
		/// fills an unmanaged buffer. Returns the hosting process id, or -1 when either step fails.
		/// Throws `ArgumentNullException` for a null controller.
		/// </summary>
		public static int GetServiceProcessId(ServiceController sc)
		{
			if (sc == null)
			{
				throw new ArgumentNullException("sc");
			}

			IntPtr ssp_buf = IntPtr.Zero;
			try
			{
				uint bytesNeeded;
				// A zero-length null buffer is expected to fail here; only `bytesNeeded` and the
				// last error are used.
				QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, ssp_buf, 0, out bytesNeeded);
				// NOTE: ERROR_INSUFFICIENT_BUFFER == 122
				if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
				{
					// The buffer is freed in the finally block on every path, including the early
					// return below.
					ssp_buf = Marshal.AllocHGlobal((int)bytesNeeded);
					if (QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, ssp_buf, bytesNeeded, out bytesNeeded))
					{
						SERVICE_STATUS_PROCESS ssp = new SERVICE_STATUS_PROCESS();
						Marshal.PtrToStructure(ssp_buf, ssp);
						return (int)ssp.dwProcessId;
					}
				}
			}
			finally
			{
				if (ssp_buf != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(ssp_buf);
				}
			}

			return -1;
		}

		/// <summary>
		/// Kills the process hosting winmgmt, then starts the service again; any failure is
		/// swallowed, so callers get no signal of success.
		/// </summary>
		public static void RestartWMIService()
		{
			try
			{
				using (ServiceController controller = new ServiceController("winmgmt"))
				{
					// `GetServiceProcessId` returns -1 on failure; only 0 is skipped here, so a
					// failed lookup reaches `GetProcessById` and ends in the catch.
					int processId = GetServiceProcessId(controller);
					if (processId != 0)
					{
						Process p = Process.GetProcessById(processId);
						p.Kill();
					}
				}
				using (ServiceController controller = new ServiceController("winmgmt"))
				{
					controller.Start();
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Probes WMI by reading the computer model and the first BIOS version, discarding the
		/// values. On the first `ManagementException` it restarts WMI and repeats the probe once.
		/// Any other exception, or a second failure, is only logged as Severe and never rethrown.
		/// </summary>
		public static void EnsureWMIWorking()
		{
			int restartCount = 0;

			do
			{
				try
				{
					ManagementObjectSearcher Results = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
					foreach (ManagementObject mo in Results.Get())
					{
						object model = mo["Model"];
					}

					ManagementObjectSearcher biosResult = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Bios");
					foreach (ManagementObject bios in biosResult.Get())
					{
						bios["SMBIOSBIOSVersion"].ToString();
						break;
					}
				}
				catch (Exception e)
				{
					if (e is ManagementException && restartCount < 1)
					{
						Tvsu.Util.Log.TvsuLogger.Instance.Severe("Restart WMI service because WMI is not working well : " + e.Message);
						restartCount++;
						Tvsu.Util.Tools.RestartWMIService();
						// `continue` in a `do … while (true)` jumps back to the top and reruns the
						// probe.
						continue;
					}
					Tvsu.Util.Log.TvsuLogger.Instance.Severe("After restart WMI service, WMI still not working well. Exception:" + e.Message);
				}
				// Reached after a successful probe or a logged failure; it ends the loop.
				break;
			} while (true);
		}

		public static Font PlainFont
		{
			get
			{
				return SystemInformation.MenuFont;
			}
		}

		/// <summary>
		/// Each get builds a new bold copy of the menu font, which the caller owns and should
		/// dispose.
		/// </summary>
		public static Font BoldFont
		{
			get
			{
				using (Font mFont = SystemInformation.MenuFont)
				{
					return new System.Drawing.Font(mFont.FontFamily, mFont.Size, System.Drawing.FontStyle.Bold, mFont.Unit);
				}
			}
		}

		/// <summary>
		/// Same result as `BoldFont`: a new bold font derived from the menu font.
		/// </summary>
		public static Font UpdateFont
		{
			get
			{
				using (Font mFont = SystemInformation.MenuFont)
				{
					return new Font(mFont.FontFamily, mFont.Size, FontStyle.Bold, mFont.Unit);
				}
			}
		}

		/// <summary>
		/// Tallies a finished run. Successful, deferred and download-failed updates are counted,
		/// while failed and canceled updates are collected. Packages with `Hide` set are skipped in
		/// every tally, although reboot flags still come from hidden successful installs. `hidden`
		/// is passed through unchanged, and a null array yields all zeros and empty arrays after a
		/// Severe log.
		/// </summary>
		public static ResultsInfo ParseResults(Tvsu.Beans.Update[] updates, int hidden)
		{
			int installOkay = 0;
			ArrayList arrayListFails = new ArrayList();
			ArrayList arrayListCancels = new ArrayList();
			int deferred = 0;
			int failedDownload = 0;
			bool rebooting = false;
			bool shuttingdown = false;
			bool wrongReplat = false;

			if (updates != null)
			{
				for (int i = 0; i < updates.Length; i++)
				{
					if (updates[i].Status.Equals(Tvsu.Beans.UpdateStatus.INSTALL_SUCCESSFUL))
					{
						if (!updates[i].Package.Hide)
						{
							installOkay++;
						}

						// Reboot flags are taken only from successful installs whose package
						// carries reboot data.
						if (updates[i].Package.Reboot != null)
						{
							if (updates[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.FORCED)
							{
								rebooting = true;
							}

							if (updates[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN)
							{
								shuttingdown = true;
							}

							// A REQUIRED or OPTIONAL reboot suppresses the shutdown flag in the
							// result.
							if (updates[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REQUIRED
								|| updates[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.OPTIONAL)
							{
								wrongReplat = true;
							}
						}
					}
					else if (updates[i].Status.Equals(Tvsu.Beans.UpdateStatus.INSTALL_FAILED))
					{
						if (!updates[i].Package.Hide)
						{
							arrayListFails.Add(updates[i]);
						}
					}
					else if (updates[i].Status.Equals(Tvsu.Beans.UpdateStatus.CANCELED))
					{
						if (!updates[i].Package.Hide)
						{
							arrayListCancels.Add(updates[i]);
						}
					}
					else if (updates[i].Status.Equals(Tvsu.Beans.UpdateStatus.DEFERRED))
					{
						if (!updates[i].Package.Hide)
						{
							deferred++;
						}
					}
					else if (updates[i].Status.Equals(Tvsu.Beans.UpdateStatus.DOWNLOAD_FAILED))
					{
						if (!updates[i].Package.Hide)
						{
							failedDownload++;
						}
					}
					else
					{
						// NOT INSTALLED
						Tvsu.Util.Log.TvsuLogger.Instance.Severe("Update status NOT expected at this point: " + EnumName.Of(updates[i].Status));
					}
				}
			}
			else
			{
				Tvsu.Util.Log.TvsuLogger.Instance.Severe("Error parsing a null Updates[] reference.");
			}

			// Shutdown is reported only if no required or optional reboot was seen. For example,
			// one SHUTDOWN install plus one OPTIONAL install gives a shutdown flag of false, while
			// `rebooting` keeps its own value.
			return new ResultsInfo(
				installOkay,
				(Tvsu.Beans.Update[])arrayListFails.ToArray(typeof(Tvsu.Beans.Update)),
				(Tvsu.Beans.Update[])arrayListCancels.ToArray(typeof(Tvsu.Beans.Update)),
				deferred,
				failedDownload,
				hidden,
				rebooting,
				(shuttingdown && !wrongReplat));
		}

		/// <param name="text">"TRUE"/"True"/"FALSE"</param>
		/// <returns>true / false</returns>
		public static bool ParseTrueFalse(string text)
		{
			// Enum.Parse matches the `YesNo` names, so "yes" in any case, or a numeric string
			// equal to 0, gives true. "no" gives false, and any other text, including null, throws
			// inside the try and is logged at Fine before returning false.
			bool isTrue = false;

			try
			{
				// Enum.Parse() is not case sensitive [true]:
				if (((YesNo)Enum.Parse(typeof(YesNo), text, true)).Equals(YesNo.YES))
				{
					isTrue = true;
				}
				// else it's "NO" ==> false
			}
			catch (Exception)
			{
				Tvsu.Util.Log.TvsuLogger.Instance.Fine("Error parsing a [YesNo] reference: " + text);
			}

			return isTrue;
		}

		/// <summary>
		/// When one input is null, the other array itself is returned, not a copy. When both are
		/// null, a new empty array is returned. Otherwise a new array holds list1 followed by
		/// list2; with lengths 2 and 3, `list2[0]` lands at index 2 of a 5-element result.
		/// </summary>
		public static Tvsu.Beans.Update[] JoinLists(Tvsu.Beans.Update[] list1, Tvsu.Beans.Update[] list2)
		{
			int length = 0;
			Tvsu.Beans.Update[] joinedList;

			if (list1 == null)
			{
				if (list2 == null)
				{
					joinedList = new Tvsu.Beans.Update[length];
				}
				else
				{
					// at this point, we know list2 is not null:
					joinedList = list2;
				}
			}
			else
			{
				// at this point, we know list1 is not null:
				length += list1.Length;
				if (list2 == null)
				{
					joinedList = list1;
				}
				else
				{
					// both lists are not null:
					length += list2.Length;
					joinedList = new Tvsu.Beans.Update[length];
					for (int i = 0; i < list1.Length; i++)
					{
						joinedList[i] = list1[i];
					}
					for (int i = 0; i < list2.Length; i++)
					{
						joinedList[list1.Length + i] = list2[i];
					}
				}
			}

			return joinedList;
		}

		/// <summary>
		/// Same joining rules as the `Update[]` overload: a non-null input is returned as-is when
		/// the other is null.
		/// </summary>
		public static UpdateDetails[] JoinLists(UpdateDetails[] list1, UpdateDetails[] list2)
		{
			int length = 0;
			UpdateDetails[] joinedList;

			if (list1 == null)
			{
				if (list2 == null)
				{
					joinedList = new UpdateDetails[length];
				}
				else
				{
					// at this point, we know list2 is not null:
					joinedList = list2;
				}
			}
			else
			{
				// at this point, we know list1 is not null:
				length += list1.Length;
				if (list2 == null)
				{
					joinedList = list1;
				}
				else
				{
					// both lists are not null:
					length += list2.Length;
					joinedList = new UpdateDetails[length];
					for (int i = 0; i < list1.Length; i++)
					{
						joinedList[i] = list1[i];
					}
					for (int i = 0; i < list2.Length; i++)
					{
						joinedList[list1.Length + i] = list2[i];
					}
				}
			}

			return joinedList;
		}

		/// <summary>
		/// Fixed value; nothing is detected at run time.
		/// </summary>
		public static Vendor SystemVendor
		{
			get
			{
				return Vendor.THINK;
			}
		}

		// NOTE: Need to kill splash process. So it will wait for the SU GUI mode is shutting down:
		private const string SPLASH_PROC_NAME = "tvsu.exe";
		/// <summary>
		/// Returns the kill delegate's result, or -1 when no delegate is set.
		/// </summary>
		public static int KillSplash()
		{
			int result = -1;

			if (DllImportWrapper.KillProcessFunc != null)
			{
				result = DllImportWrapper.KillProcessFunc(SPLASH_PROC_NAME);
			}

			return result;
		}

		#region //Remove repeat item from ArrayList:
		/// <summary>
		/// Removes later duplicates in place, judged by `ToString()` text, keeping the first
		/// occurrence. The same list is returned. Every element must be non-null. For example,
		/// ["a","b","a","a"] becomes ["a","b"].
		/// </summary>
		public static ArrayList RemoveRepeatItem(ArrayList arr)
		{
			for (int i = 0; i < arr.Count; i++)
			{
				for (int j = i + 1; j < arr.Count; j++)
				{
					if (arr[i].ToString() == arr[j].ToString())
					{
						arr.RemoveAt(j);
						// Steps back because `RemoveAt` shifts the next item into index j, which
						// must be compared too.
						j--;
					}
				}
			}
			return arr;
		}

		/// <summary>
		/// Removes from list1, in place, every item that appears in list2. On `ArrayList` elements,
		/// `==` is object reference comparison, so equal-valued but distinct objects are kept.
		/// </summary>
		public static ArrayList RemoveRepeatItem(ArrayList list1, ArrayList list2)
		{
			for (int i = 0; i < list1.Count; i++)
			{
				for (int j = 0; j < list2.Count; j++)
				{
					// After a removal, i is stepped back and the inner scan stops, so the item
					// shifted into slot i is checked next.
					if (list1[i] == list2[j])
					{
						list1.RemoveAt(i);
						i--;
						break;
					}
				}
			}
			return list1;
		}
		#endregion

		/// <summary>
		/// Skips stopping while `uts.exe` exists in the session folder or its temp subfolder.
		/// Otherwise it runs `ConfigService.exe stop`, then kills `SUService.exe`. Every error is
		/// swallowed, including a missing registry key, since `OpenSubKey` returns null and the
		/// chained `GetValue` then throws.
		/// </summary>
		public static void StopService()
		{
			try
			{
				string temppath = Path.Combine(Tvsu.Environment.EnvironmentManager.GetAppDataFolder(), "sessionSE\\NEWCLIENT\\temp\\uts.exe");
				string path = Path.Combine(Tvsu.Environment.EnvironmentManager.GetAppDataFolder(), "sessionSE\\NEWCLIENT\\uts.exe");
				if (File.Exists(temppath) || File.Exists(path))
					return;

				string installDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();
				if (!File.Exists(installDir + @"\ConfigService.exe"))
					return;

				Process p = new Process();
				ProcessStartInfo pfi = new ProcessStartInfo();
				pfi.FileName = installDir + @"\ConfigService.exe";
				pfi.Arguments = "stop";

				p.StartInfo = pfi;
				p.Start();
				// Waits at most five seconds; the kill below runs whether or not the stop
				// finished.
				p.WaitForExit(5000);

				if (DllImportWrapper.KillProcessFunc != null)
				{
					DllImportWrapper.KillProcessFunc("SUService.exe");
				}
			}
			catch { }
		}

		/// <summary>
		/// `IsStopExternal` becomes true only when the kill delegate exists and its call did not
		/// throw.
		/// </summary>
		public static void StopExternalDetection(string file, out bool IsStopExternal)
		{
			IsStopExternal = false;
			try
			{
				if (DllImportWrapper.KillProcessFunc != null)
				{
					DllImportWrapper.KillProcessFunc(file);
					IsStopExternal = true;
				}
			}
			catch { }
		}

		/// <summary>
		/// Mirror of `StopService` with the "start" argument; it has no uts.exe guard and no
		/// process kill.
		/// </summary>
		public static void StartService()
		{
			try
			{
				string installDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();
				if (!File.Exists(installDir + @"\ConfigService.exe"))
					return;

				Process p = new Process();
				ProcessStartInfo pfi = new ProcessStartInfo();
				pfi.FileName = installDir + @"\ConfigService.exe";
				pfi.Arguments = "start";

				p.StartInfo = pfi;
				p.Start();
				p.WaitForExit(5000);
			}
			catch { }
		}

		/// <summary>
		/// Shutdown sequence: optional WMI export of update history, service stop, UNC disconnect,
		/// then process exit with the current exit code. It never returns to the caller.
		/// </summary>
		public static void SUExitEnvironment()
		{
			if (Tvsu.Environment.EnvironmentManager.ExportToWmi)
			{
				UpdateHistoryManager uhmManager = new UpdateHistoryManager();
				uhmManager.ExportUpdateHistoryToWmi();
			}
			StopService();
			UNCAccessWithCredentials.Disconnect();
			System.Environment.Exit(System.Environment.ExitCode);
		}

		/// <summary>
		/// `path` is the install directory. Returns true only when `ConfigService.exe settrigger`
		/// exits with code 0 within five seconds. If the process is still running, reading
		/// `ExitCode` throws, which is caught, so the method returns false.
		/// </summary>
		public static bool SetServiceTriggerStart(string path)
		{
			if (!File.Exists(path + @"\ConfigService.exe"))
				return false;

			bool result = false;
			try
			{
				Process p = new Process();
				ProcessStartInfo pfi = new ProcessStartInfo();
				pfi.FileName = path + @"\ConfigService.exe";
				pfi.Arguments = "settrigger";

				p.StartInfo = pfi;
				p.Start();
				p.WaitForExit(5000);
				if (p.ExitCode == 0)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch { }
			return result;
		}

		/// <summary>
		/// Runs only on Windows 6.2 or later. Picks updates in PICK_LIST status with CRITICAL
		/// severity; an update whose data throws while being checked is skipped. A null array still
		/// produces a file with count 0.
		/// </summary>
		public static void RecordCriticalUpdateForMetro(Tvsu.Beans.Update[] upds)
		{
			if (System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
			{
				int ret = 0;
				List<Tvsu.Beans.Update> uList = new List<Tvsu.Beans.Update>();
				StringBuilder txt = new StringBuilder();
				if (upds != null)
				{
					foreach (Tvsu.Beans.Update update in upds)
					{
						try
						{
							if (update.Status == Tvsu.Beans.UpdateStatus.PICK_LIST && update.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.CRITICAL)
							{
								ret++;
								uList.Add(update);
							}
						}
						catch (Exception)
						{
						}
					}
				}
				// An error while writing the XML also skips the ETW message; both errors are
				// swallowed.
				try
				{
					WriteXML(uList);
					WriteETW(ret);
				}
				catch
				{ }
			}

		}

		/// <summary>
		/// Creates and initialises a new `ETWLib` on each call; for example, 3 logs "3 critical
		/// updates found.".
		/// </summary>
		public static void WriteETW(int i)
		{
			ETWLib lib = new ETWLib();
			lib.Init();
			lib.LogMessage(String.Format("{0} critical updates found.", i));
		}

		/// <summary>
		/// Records an error state in the critical-updates file on Windows 6.2 or later. errCode 1
		/// or 2 writes count -3, errCode 3 writes -2, and other codes write no count attribute. The
		/// old `lastUpdate` attribute is kept, and an ETW message reporting 0 follows.
		/// </summary>
		public static void UpdateXMLFailure(int errCode)
		{
			if (System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
			{
				string appDir = Tvsu.Environment.EnvironmentManager.GetAppDataFolder();
				// Plain concatenation, so the app data folder value must end with a path separator
				// for the file to sit inside it.
				string filepath = appDir + "sessionSE\\criticalupdates.xml";
				string lastUpdate = "";

				if (!Directory.Exists(appDir))
				{
					Directory.CreateDirectory(appDir);
				}

				// For errCode 1, an existing file with a non-negative count is left untouched. An
				// unparsable count becomes 0 through TryParse and also returns early. Load errors
				// here are not caught.
				if (errCode == 1 && File.Exists(filepath))//keep old xml
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(filepath);
					int readCount = 0;
					int.TryParse(doc.DocumentElement.SelectSingleNode("//criticalupdates").Attributes["count"].Value.ToString(), out readCount);
					if (readCount >= 0)
						return;
				}

				if (File.Exists(filepath))
				{
					try
					{
						XmlDocument oldReader = new XmlDocument();
						oldReader.Load(filepath);
						if (oldReader.DocumentElement.Attributes["lastUpdate"] != null)
						{
							lastUpdate = oldReader.DocumentElement.Attributes["lastUpdate"].InnerText;
						}
					}
					catch (Exception) { }
					File.Delete(filepath);
				}

				var doc2 = new XmlDocument();
				XmlDeclaration xmldecl;
				xmldecl = doc2.CreateXmlDeclaration("1.0", "utf-8", null);
				// On a new document `DocumentElement` is null, and inserting before null appends,
				// so the declaration becomes the first node.
				XmlElement root2 = doc2.DocumentElement;
				doc2.InsertBefore(xmldecl, root2);

				var critUps = doc2.CreateElement("criticalupdates");
				if (errCode == 1 || errCode == 2)
				{
					critUps.SetAttribute("count", "-3");
				}
				else if (errCode == 3)
				{
					critUps.SetAttribute("count", "-2");
				}
				if (lastUpdate != "")
					critUps.SetAttribute("lastUpdate", lastUpdate);
				doc2.AppendChild(critUps);

				doc2.Save(filepath);

				WriteETW(0);
			}
		}

		/// <summary>
		/// Rewrites the critical-updates file with one entry per update and `count` set to the list
		/// size. `ups` must not be null. The previous file is deleted even when reading its
		/// `lastUpdate` fails.
		/// </summary>
		public static void WriteXML(List<Tvsu.Beans.Update> ups)
		{
			string appDir = Tvsu.Environment.EnvironmentManager.GetAppDataFolder();
			string filepath = appDir + "sessionSE\\criticalupdates.xml";
			string lastUpdate = "";

			if (File.Exists(filepath))
			{
				try
				{
					XmlDocument oldReader = new XmlDocument();
					oldReader.Load(filepath);
					if (oldReader.DocumentElement.Attributes["lastUpdate"] != null)
					{
						lastUpdate = oldReader.DocumentElement.Attributes["lastUpdate"].InnerText;
					}
				}
				catch (Exception) { }
				File.Delete(filepath);
			}

			if (!Directory.Exists(appDir))
			{
				Directory.CreateDirectory(appDir);
			}

			var doc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root = doc.DocumentElement;
			doc.InsertBefore(xmldecl, root);

			var critUps = doc.CreateElement("criticalupdates");
			critUps.SetAttribute("count", ups.Count.ToString());
			if (lastUpdate != "")
				critUps.SetAttribute("lastUpdate", lastUpdate);
			doc.AppendChild(critUps);

			foreach (Tvsu.Beans.Update update in ups)
			{
				var crit = doc.CreateElement("criticalupdate");
				critUps.AppendChild(crit);

				var etitle = doc.CreateElement("title");
				etitle.InnerText = update.Title;
				crit.AppendChild(etitle);

				var erd = doc.CreateElement("releasedate");
				DateTime dt = update.Package.ReleaseDate.Date;
				// Writes the year, a hyphen, then month and day padded to two digits, so month 3
				// becomes "03".
				erd.InnerText = dt.Year.ToString() + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00");
				crit.AppendChild(erd);
			}

			doc.Save(filepath);
		}
		/// <summary>
		/// Needs both major &gt;= 6 and minor &gt;= 2: 6.1 gives false, 6.2 and 6.3 give true.
		/// </summary>
		public static bool IsWin8()
		{
			if (System.Environment.OSVersion.Version.Major >= 6 && System.Environment.OSVersion.Version.Minor >= 2)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the first BIOS entry's SMBIOS version, or an empty string when there is no entry
		/// or WMI fails.
		/// </summary>
		public static string GetBIOSVersionByWMI()
		{
			string ret = "";
			try
			{
				ManagementObjectSearcher biosResult = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Bios");

				foreach (ManagementObject bios in biosResult.Get())
				{
					ret = bios["SMBIOSBIOSVersion"].ToString();
					break;
				}
			}
			catch (Exception)
			{

			}
			return ret;
		}

		public static string GetBIOSReleaseDateByWMI()
		{
			string ret = "";
			try
			{
				ManagementObjectSearcher biosResult = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Bios");

				foreach (ManagementObject bios in biosResult.Get())
				{
					// WMI's `ReleaseDate` is a CIM datetime string whose first eight characters
					// are year, month and day. A shorter value throws in `Substring`, which is
					// caught, so the result is "".
					string biosDate = bios["ReleaseDate"].ToString(); // biosDate:20130920
					ret = biosDate.Substring(0, 4) + "-" + biosDate.Substring(4, 2) + "-" + biosDate.Substring(6, 2); // ret:2013-09-20
					break;
				}
			}
			catch (Exception)
			{

			}
			return ret;
		}

		/// <summary>
		/// Finds the driver provider for the first local hardware ID that matches `pnpID` and has a
		/// non-empty provider. A comma-separated `pnpID` must match all parts in any order; a
		/// single ID matches as a substring. Null or empty input returns "".
		/// </summary>
		public static string GetDriverProviderNameByWMI(string pnpID)
		{
			string result = string.Empty;
			if (pnpID == null || pnpID == string.Empty)
			{
				return string.Empty;
			}

			bool isMuiltPnpId = false;
			Regex MuiltPnPIDReg = null;
			if (pnpID.Contains(","))
			{
				isMuiltPnpId = true;

				string hwids = string.Empty;
				foreach (var singleHwid in pnpID.Split(','))
				{
					if (singleHwid != string.Empty)
					{
						// Each part becomes an escaped lookahead, so "a,b" builds
						// "(?=.*?a)(?=.*?b)", which matches "xbya". Empty parts are skipped; if
						// all parts are empty, the regex is empty and matches every ID.
						hwids += @"(?=.*?" + Regex.Escape(singleHwid.ToLower()) + @")";
					}
				}

				MuiltPnPIDReg = new Regex(hwids);
			}

			CultureInfo culture = new CultureInfo("en-US", false);
			var hwIDs = EgatherManager.Egather.PnPIDs;
			// Lowercased and trimmed once; each candidate ID is lowercased and trimmed the same
			// way before the substring test.
			var toCompare = pnpID.ToLower(culture).Trim();
			for (int i = 0; i < hwIDs.Length; i++)
			{
				if (isMuiltPnpId)
				{
					if (MuiltPnPIDReg.IsMatch(hwIDs[i].ToLower(culture).Trim()))
					{
						// The original, unlowered ID is passed on, because the full lookup
						// compares hardware IDs exactly.
						string tmpResult = GetDriverProviderNameByFullPnPID(hwIDs[i]);
						if (tmpResult != null && tmpResult != string.Empty)
						{
							result = tmpResult;
							break;
						}
					}
				}
				else
				{
					if (hwIDs[i].ToLower(culture).Trim().Contains(toCompare))
					{
						string toDisplay = GetDriverProviderNameByFullPnPID(hwIDs[i]);
						if (toDisplay != null && toDisplay != string.Empty)
						{
							result = toDisplay;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Scans every `Win32_PnPEntity` for a `HardwareID` exactly equal to `pnpID`, takes its
		/// `DeviceID`, then queries `Win32_PnPSignedDriver` for that device's provider. A
		/// `ManagementException` restarts WMI and retries once; a second one is rethrown, and other
		/// exceptions propagate.
		/// </summary>
		private static string GetDriverProviderNameByFullPnPID(string pnpID)
		{
			string result = string.Empty;
			int restartCount = 0;
			string deviceID = string.Empty;
			do
			{
				try
				{
					string query = "SELECT DeviceID, HardwareID FROM Win32_PnPEntity";
					ManagementObjectSearcher MDeviceIDResults = new ManagementObjectSearcher("root\\CIMV2", query);

					ManagementObjectCollection deviceIDCol = MDeviceIDResults.Get();
					if (deviceIDCol != null)
					{
						foreach (ManagementObject o in deviceIDCol)
						{
							if (o["HardwareID"] != null)
							{
								foreach (var s in o["HardwareID"] as string[])
								{
									if (pnpID == s)
									{
										deviceID = o["DeviceID"] as string;
										break;
									}
								}
								if (deviceID != string.Empty)
								{
									break;
								}
							}
						}
					}

					// Escapes backslashes and double quotes so the device id fits inside a quoted
					// WQL string literal; device ids contain backslashes. With no match, the id
					// stays empty and the query finds nothing.
					deviceID = deviceID.Replace(@"\", @"\\").Replace("\"", "\\\"");
					ManagementObjectSearcher MDriverPN = new ManagementObjectSearcher("SELECT DriverProviderName FROM Win32_PnPSignedDriver where DeviceID=" + "\"" + deviceID + "\"");

					ManagementObjectCollection col = MDriverPN.Get();
					if (col != null)
					{
						foreach (ManagementBaseObject mo in col)
						{
							if (mo["DriverProviderName"] != null)
							{
								result = mo["DriverProviderName"] as string;
								break;
							}
						}
					}

				}
				catch (ManagementException me)
				{
					// Post-increment: the first failure sees 0 and retries, the second sees 1 and
					// rethrows.
					if (restartCount++ < 1)
					{
						RestartWMIService();
						continue;
					}
					throw me;
				}

				break;
			} while (true);

			return result;
		}

		/// <summary>
		/// -1 means not yet known. A failed WMI read leaves it at -1, so the next call queries
		/// again.
		/// </summary>
		private static int osversionmajor = -1;
		public static int GetOSVersionMajor()
		{
			if (osversionmajor != -1)
			{
				return osversionmajor;
			}

			try
			{
				ManagementObjectSearcher Results = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");

				foreach (ManagementObject o in Results.Get())
				{
					// For a version like "10.0.19041" this caches 10. An unparsable part makes
					// TryParse store 0, which is then cached.
					Int32.TryParse(o["Version"].ToString().Split('.')[0], out osversionmajor);
					break;
				}
			}
			catch (Exception)
			{

			}
			return osversionmajor;
		}
		/// <summary>
		/// Same caching rule as the major part; a version string without a dot throws, which is
		/// caught, so -1 stays.
		/// </summary>
		private static int osversionminor = -1;
		public static int GetOSVersionMinor()
		{
			if (osversionminor != -1)
			{
				return osversionminor;
			}

			try
			{
				ManagementObjectSearcher Results = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");

				foreach (ManagementObject o in Results.Get())
				{
					Int32.TryParse(o["Version"].ToString().Split('.')[1], out osversionminor);
					break;
				}
			}
			catch (Exception)
			{

			}
			return osversionminor;
		}

		/// <summary>
		/// True when the registry EULA flag reads "true" in any case, or when the fixed license RTF
		/// under System32 exists with a creation time later than a hard-coded cutoff. Any error,
		/// such as a missing registry key, ends in false.
		/// </summary>
		public static bool NewEULAAccepted()
		{
			IntPtr OldValue = (IntPtr)0;
			bool bSuccess = false;
			try
			{
				if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General").GetValue("EULAAccepted") != null
					&& "true" == Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General").GetValue("EULAAccepted").ToString().ToLower())
				{
					return true;
				}
				// Redirection is disabled so a 32-bit process reads the real System32 rather than
				// SysWOW64.
				bSuccess = Wow64DisableWow64FsRedirection(ref OldValue);
				if (File.Exists(@"C:\Windows\System32\oobe\info\default\1033\ILA_en-US.rtf") && DateTime.Compare(File.GetCreationTime(@"C:\Windows\System32\oobe\info\default\1033\ILA_en-US.rtf"), new DateTime(2013, 10, 16)) > 0)
				{
					return true;
				}

			}
			catch (Exception)
			{
			}
			finally
			{
				// The finally runs even after the early `return true`; redirection is reverted
				// only if disabling succeeded.
				if (bSuccess)
				{
					Wow64RevertWow64FsRedirection(OldValue);
				}

			}

			return false;
		}
		public static bool IsNetworkAvailable()
		{
			bool ret = false;
			try
			{
				uint lpwFlags = 0;
				// The returned connection flags are ignored; only the boolean result is used, and
				// any failure to call the API yields false.
				ret = InternetGetConnectedState(ref lpwFlags, 0);
			}
			catch
			{
			}
			return ret;
		}
	}
}
