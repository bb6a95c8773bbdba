/*
 * Holds the state the wizard screens share during one session: the current screen, the update
 * lists passed between screens, the install summary and display flags. The constructor reads the
 * flags from the environment. Each flag has a persistent copy and a session copy, so a screen can
 * be hidden for this run alone, or switched off for later runs by writing NO back to the
 * environment. Scheduler settings are read lazily, normalized and cached, and writing them pushes
 * every key back. PromptMTM holds a current value only after SessionDisplayUserInformation has
 * been read.
 */
using System;
using Tvsu;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Nls;
using Tvsu.Util;
using Tvsu.Util.Log;
using SchedulerLockOption = Tvsu.Util.Tools.SchedulerLockOption;
using Tvsukernel.Dialogs;

namespace Tvsukernel.Logic {
    public class GUIModel {
		/**
		 * properties used for dynamically changing the interface to fit the user's needs
		 */
		private TvsuLogger logger = TvsuLogger.Instance;
		private SystemProperties sysproperties;
		private SchedulerLockOption schedulerlock;
		private SchedulerInfo schedulerinfo;
		private ResultsInfo results;
		private Messages messages;
		private Update[] picklistupdates, deferredupdates, updatestoinstall, updatestodefer, historyupdates, hiddenupdates;
		/// <summary>
		/// Each session flag starts as a copy of its persistent partner and can be cleared without
		/// touching the environment.
		/// </summary>
		private bool sessiondisplaylicenseonsettings, displaylicenseonsettings, sessiondisplaylicenseonpicklist, displaylicenseonpicklist;
		private int hiddencount;
		private string currentscreen;
		/// <summary>
		/// Set only as a side effect of reading SessionDisplayUserInformation.
		/// </summary>
		private bool promptMTM;
		/// <summary>
		/// An empty value means the drive has not been derived yet; LogicalDisk fills it on first
		/// read.
		/// </summary>
		private string logicaldisk = string.Empty;
		private bool sessiondisplayuserinformation, displayuserinformation;

		/**
		 * -- constructor
		 */
		public GUIModel(string screen) {
			logger.Fine("Creating GUI Model");
			currentscreen = screen;
			displayuserinformation = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayInformationScreen);
			sessiondisplayuserinformation = displayuserinformation;
			displaylicenseonsettings = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNoticeSU);
			sessiondisplaylicenseonsettings = displaylicenseonsettings;
			displaylicenseonpicklist = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNotice);
			sessiondisplaylicenseonpicklist = displaylicenseonpicklist;
			// The stored lock value is read only here, so SchedulerLock does not reflect later
			// changes to it.
			schedulerlock = RegistrySchedulerLock;
			messages = new Messages();
		}
	    private SchedulerLockOption RegistrySchedulerLock {
		    get {
			    SchedulerLockOption value;
			    string regkey = EnvironmentManager.Instance.SchedulerLock;
			    try {
				    // Parsing is case-sensitive. A null, empty or unmatched stored string throws
				    // and falls back to SHOW; for example, a stored "show" reaches SHOW through
				    // the catch.
				    value = (SchedulerLockOption) Enum.Parse(typeof(SchedulerLockOption), regkey, false);
			    } catch (Exception err) {
				    logger.Fine("Error parsing SchedulerLock, will use default (SHOW)", err);
				    value = SchedulerLockOption.SHOW;
			    }
			    return value;
		    }
	    }

	    public string CurrentScreen {
		    get { return currentscreen; }
		    set { currentscreen = value; }
	    }

	    public Messages Messages {
		    get { return messages; }
	    }

	    /* Methods to access several properties values */
		public bool DisplayUserInformation {
			set {
				EnvironmentManager.Instance.DisplayInformationScreen = "NO";
				sessiondisplayuserinformation = false;
			}
		}

		public bool SessionDisplayUserInformation {
			get {
				// A blank machine type forces the information screen on, whatever the session flag
				// holds, and records that the user must be asked for it. For example, "   " trims
				// to empty, so this returns true and PromptMTM becomes true.
				if (EnvironmentManager.Instance.MTM.Trim() == string.Empty) {
					promptMTM = true;
					return true;
				} else {
					promptMTM = false;
					return sessiondisplayuserinformation;
				}
			}
			set { sessiondisplayuserinformation = value; }
		}


		public SystemProperties SystemProperties {
			get { return sysproperties; }
			set { sysproperties = value; }
		}

		public SchedulerLockOption SchedulerLock {
			get { return schedulerlock; }
		}

		public bool SessionDisplayLicenseOnSettings {
			get { return sessiondisplaylicenseonsettings; }
			set { sessiondisplaylicenseonsettings = false; }
		}

		public bool DisplayLicenseOnSettings {
			get { return displaylicenseonsettings; }
			set {
				displaylicenseonsettings = false;
				sessiondisplaylicenseonsettings = false;
				EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
			}
		}

		public SchedulerInfo SchedulerInfo {
			get {
				// Built on first read only; later reads return the cached object until the setter
				// replaces it.
				if (schedulerinfo == null) {
					EnvironmentManager envman = EnvironmentManager.Instance;
					schedulerinfo = new SchedulerInfo();
					schedulerinfo.EnabledKey = envman.SchedulerAbility;
					schedulerinfo.TypeOfUpdatesKey = envman.SchedulerSearchMode;
					// && binds tighter than ||, so both keys are reset when the search mode is
					// neither RECOMMENDED nor CRITICAL, or when the notify option is not one of
					// the three accepted strings. For example, CRITICAL with NOTIFY is kept, while
					// CRITICAL with any other option resets both keys.
					if (envman.SchedulerSearchMode != "RECOMMENDED" &&
					    envman.SchedulerSearchMode != "CRITICAL" ||
					    (envman.SchedulerNotifyOptions != "DOWNLOADANDINSTALL -INCLUDEREBOOT" &&
					     envman.SchedulerNotifyOptions != "DOWNLOADANDINSTALL" &&
					     envman.SchedulerNotifyOptions != "NOTIFY")) {
						// These writes go to the environment itself, so the corrected values
						// persist beyond this object.
						envman.SchedulerSearchMode = "RECOMMENDED";
						envman.SchedulerNotifyOptions = "DOWNLOADANDINSTALL -INCLUDEREBOOT";
					} 
					schedulerinfo.FrequencyKey = envman.SchedulerFrecuency;
					schedulerinfo.RunOnKey = envman.SchedulerRunOn;
					schedulerinfo.RunAtKey = envman.SchedulerRunAt;
					schedulerinfo.NotifyOptionsKey = envman.SchedulerNotifyOptions;
					schedulerinfo.Validate();
				}
				return schedulerinfo;
			}
			set {
				// Caches the new object and copies each of its keys back to the environment
				// without normalizing them.
				schedulerinfo = value;
				EnvironmentManager envman = EnvironmentManager.Instance;
				envman.SchedulerAbility = value.EnabledKey;
				envman.SchedulerSearchMode = value.TypeOfUpdatesKey;
				envman.SchedulerFrecuency = value.FrequencyKey;
				envman.SchedulerRunOn = value.RunOnKey;
				envman.SchedulerRunAt = value.RunAtKey;
				envman.SchedulerNotifyOptions = value.NotifyOptionsKey;
			}
		}


		public bool SessionDisplayLicenseOnPickList {
			get { return sessiondisplaylicenseonpicklist; }
			set { sessiondisplaylicenseonpicklist = false; }
		}

		public bool DisplayLicenseOnPickList {
			get { return displaylicenseonpicklist; }
			set {
				EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
				sessiondisplaylicenseonpicklist = false;
			}
		}

		public Update[] PickListUpdates {
			get { return picklistupdates; }
			set { picklistupdates = value; }
		}


		/**
		 * Gets the logical disk on which it's installed. Useful
		 * if the package cache is on another disk.
		 */
		public string LogicalDisk {
			get {
				// The drive is derived once from the first two characters of the install
				// directory; for example, C:\Tools\App\ gives "C:".
				if (logicaldisk.Equals(String.Empty)) {
					logicaldisk = EnvironmentManager.InstallDirectory.Substring(0, 2);
				}
				return logicaldisk;
			}
		}

		public Update[] DeferredUpdates {
			get {
				// Every read makes sure each deferred update has a detector and reloads its
				// severity override, so callers see current severities; the list must be set
				// before the first read.
				foreach (var update in deferredupdates) {
					if (update.Detector == null)
						update.Detector = new UpdateDetector(update);

					update.Detector.LoadSeverityOverride(false);
				}
				return deferredupdates;
			}
			set { deferredupdates = value; }
		}

		public Update[] HistoryUpdates {
			get { return historyupdates; }
			set { historyupdates = value; }
		}

		public Update[] HiddenUpdates {
			get {
				// Same preparation as DeferredUpdates, applied to the hidden list.
				foreach (var update in hiddenupdates) {
					if (update.Detector == null)
						update.Detector = new UpdateDetector(update);

					update.Detector.LoadSeverityOverride(false);
				}
				return hiddenupdates;
			}
			set { hiddenupdates = value; }
		}

		public Update[] UpdatesToInstall {
			get { return updatestoinstall; }
			set { updatestoinstall = value; }
		}

		public Update[] UpdatesToDefer {
			get { return updatestodefer; }
			set { updatestodefer = value; }
		}

		public ResultsInfo InstallationSummary {
			get { return results; }
			set { results = value; }
		}

		public int HiddenUpdatesCount {
			get { return hiddencount; }
			set { hiddencount = value; }
		}

		public bool PromptMTM {
			get { return promptMTM; }
		}
    }
}
