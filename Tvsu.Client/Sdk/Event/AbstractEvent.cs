using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// This class implements all the methods defined in <code>IEvent</code>.
    /// </summary>
    public abstract class AbstractEvent : IEvent
    {

        /// <summary>
        /// Progress is stored exactly as given, with no clamping or range check. Any scale such as
        /// 0 to 100 is up to the caller.
        /// </summary>
        private int progress;
        private string processName;
        private string groupProcessName;

        /// <summary>
        /// Gets or sets the progress value
        /// </summary>
        public int Progress
        {
            set
            {
                this.progress = value;
            }
            get
            {
                return this.progress;
            }
        }

        /// <summary>
        /// Gets or sets the process name
        /// </summary>
        public string ProcessName
        {
            set
            {
                this.processName = value;
            }
            get
            {
                return this.processName;
            }
        }


        /// <summary>
        /// Gets or sets the group process name
        /// </summary>
        public string GroupProcessName
        {
            get
            {
                return this.groupProcessName;
            }
            set
            {
                this.groupProcessName = value;
            }
        }
    }


    /// <summary>
    /// Common envent
    /// </summary>
    public class CommonProcessEvent : AbstractEvent
    {

    }

    /// <summary>
    /// This event define the necesary data to update a progress bar, during the downloading process
    /// </summary>
    public class DownloadProcessEvent : AbstractEvent
    {

        /// <summary>
        /// The three byte counts are stored separately, and no setter checks one against the
        /// others. A caller that wants a consistent bar must set all three, for example total 1000,
        /// downloaded 250 and remaining 750.
        /// </summary>
        private long bytesDownloaded;
        private long bytesRemaining;
        private long totalBytesToDownload;

        /// <summary>
        /// Gets or sets the number of bytes already downloaded
        /// </summary>
        public long BytesDownloaded
        {
            get
            {
                return bytesDownloaded;
            }
            set
            {
                this.bytesDownloaded = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of bytes remaining to download
        /// </summary>
        public long BytesRemainig
        {
            get
            {
                return bytesRemaining;
            }
            set
            {
                this.bytesRemaining = value;
            }
        }

        /// <summary>
        /// /// Gets or sets the total number of bytes to be downloaded
        /// </summary>
        public long TotalBytesToDownload
        {
            get
            {
                return totalBytesToDownload;
            }

            set
            {
                this.totalBytesToDownload = value;
            }
        }
    }
    /// <summary>
    /// This event define the necesary data to update a progress bar, during the searcking of the local repositories
    /// </summary>
    public class SearchLocalProcessEvent : AbstractEvent
    {


        /// <summary>
        /// Gets or sets the index of the current local repository
        /// </summary>
        public int indexRep = -1;
        /// <summary>
        /// Gets or sets the total number of repositories to be searched
        /// </summary>
        public int totalReps = -1;

        /// <summary>
        /// These two strings are only stored. CurrentLocalRepository is also the name shown by
        /// DisplayText, while CurrentSearchingFolder is not used there.
        /// </summary>
        private string currentLocalRepository;
        private string currentSearchingFolder;

        /// <summary>
        /// Gets the Display Text
        /// </summary>
        public String DisplayText
        {
            get
            {
                // Unset counters show as "-1 of -1", because indexRep and totalReps start at -1. A
                // null CurrentLocalRepository gives an empty name, since string.Format writes null
                // arguments as empty. With repository "R", index 2 and total 5, the text is "R (2
                // of 5)".
                return string.Format("{0} ({1} of {2})", CurrentLocalRepository, indexRep, totalReps);
            }
        }

        /// <summary>
        /// Gets or sets the number or string that identify the current local repository
        /// </summary>
        public string CurrentLocalRepository
        {
            get
            {
                return this.currentLocalRepository;
            }

            set
            {
                this.currentLocalRepository = value;
            }
        }


        /// <summary>
        /// Gets or sets the number or string that identify the searching folder
        /// </summary>
        public string CurrentSearchingFolder
        {
            get
            {
                return this.currentSearchingFolder;
            }

            set
            {
                this.currentSearchingFolder = value;
            }
        }
    }

    /// <summary>
    /// This event define the necesary data to update a progress bar, during the instalation process
    /// </summary>
    public class InstallProcessEvent : AbstractEvent
    {
        /// <summary>
        /// The installed index is not checked against the total. It is also not tied to the
        /// inherited Progress, so callers keep the two in step themselves.
        /// </summary>
        private int currentUpdateInstalled;
        private int totalUpdatesToInstall;
        private string currentDescriptionInstalling;

        /// <summary>
        /// Gets or sets the current update installed
        /// </summary>
        public int CurrentUpdateInstalled
        {
            get
            {
                return currentUpdateInstalled;
            }
            set
            {
                this.currentUpdateInstalled = value;
            }
        }


        /// <summary>
        /// Gets or sets the total number of updates to be installed
        /// </summary>
        public int TotalUpdatesToInstall
        {
            get
            {
                return totalUpdatesToInstall;
            }
            set
            {
                this.totalUpdatesToInstall = value;
            }
        }


        /// <summary>
        /// Gets or sets the update description that is being installed
        /// </summary>
        public string CurrentDescriptionInstalling
        {
            get
            {
                return currentDescriptionInstalling;
            }
            set
            {
                this.currentDescriptionInstalling = value;
            }
        }


    }
    /// <summary>
    /// This class must be used to notify the Class that executes the tasks.
    /// </summary>
    public class ProcessEvent
    {

        /// <summary>
        /// These values are separate from the Progress, ProcessName and GroupProcessName on the
        /// per-state events. Setting one does not update the other.
        /// </summary>
        private int progress;
        /// <summary>
        /// Each per-state event is null until it is assigned. Readers of SearchingEvent,
        /// DownloadEvent, InstallEvent and CommonEvent must allow for null, because none of them is
        /// created here.
        /// </summary>
        private SearchLocalProcessEvent spe;
        private DownloadProcessEvent dpe;
        private InstallProcessEvent ipe;
        private CommonProcessEvent cpe;
        private string groupProcessName;
        private string processName;

        /// <summary>
        /// This propery is used when the system executes a subprocess
        /// </summary>
        public string ProcessName
        {
            get
            {
                return processName;
            }

            set
            {
                this.processName = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the progress
        /// </summary>
        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                this.progress = value;
            }
        }

        /// <summary>
        /// Gets or sets The process name
        /// </summary>
        public string GroupProcessName
        {
            get
            {
                return groupProcessName;
            }
            set
            {
                this.groupProcessName = value;
            }
        }

        /*
		 *   The next properties are the events associated to the process that have been defined.
		 */

        /// <summary>
        /// This propery is used when the process is in Searching local repositories state
        /// </summary>
        public SearchLocalProcessEvent SearchingEvent
        {
            get
            {
                return spe;
            }
            set
            {
                this.spe = value;
            }
        }

        /// <summary>
        /// This property is used when the process is in an common state
        /// </summary>
        public CommonProcessEvent CommonEvent
        {
            get
            {
                return cpe;
            }
            set
            {
                this.cpe = value;
            }
        }
        /// <summary>
        /// This property is used when the process is in Downloading state
        /// </summary>
        public DownloadProcessEvent DownloadEvent
        {
            get
            {
                return dpe;
            }
            set
            {
                this.dpe = value;
            }
        }
        /// <summary>
        /// This property is used when the process is in Installing updates state
        /// </summary>
        public InstallProcessEvent InstallEvent
        {
            get
            {
                return ipe;
            }
            set
            {
                this.ipe = value;
            }
        }
    }


    /// <summary>
    /// This class handles the progress bar in the User Interface
    /// </summary>
    public class TaskEvent
    {
        /// <summary>
        /// This stays null until Event is assigned. Nothing here creates a ProcessEvent.
        /// </summary>
        private ProcessEvent oEvent;

        /// <summary>
        /// The task progress is held apart from Event.Progress. Changing either one leaves the
        /// other as it was.
        /// </summary>
        private int taskProgress;

        /// <summary>
        /// Gets or sets the process event
        /// </summary>
        public ProcessEvent Event
        {
            get
            {
                return this.oEvent;
            }
            set
            {
                this.oEvent = value;
            }
        }


        /// <summary>
        /// Gets or sets the progress of the task
        /// </summary>
        public int Progress
        {
            get
            {
                return this.taskProgress;
            }
            set
            {
                this.taskProgress = value;
            }
        }
    }
}
