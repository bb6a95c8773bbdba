/*
 * Holds the outcome of an update run: counts of installed, deferred, hidden and download-failed
 * updates, the lists of updates that failed, were canceled or were skipped because AC power was
 * not plugged in, and whether a reboot or a forced reboot is needed. Each field has a plain
 * get/set property with no checks, so the object is a mutable record that one caller fills and
 * another reads.
 */
using Tvsu.Beans;

namespace Tvsu.Util
{
    public class ResultsInfo
    {
        private int installed;
        private Update[] failedUpdates;
        private Update[] canceledUpdates;
        /// <summary>
        /// Neither constructor sets this list, so it stays null until the property setter assigns
        /// it.
        /// </summary>
        private Update[] ignoredUpdatesDueToACNotPlugged = null;
        private int deferred;
        private int hidden;
        private int downloadFailed;
        private bool reboot;
        private bool forceReboot;

        public ResultsInfo()
        {
            installed = 0;
            failedUpdates = null;
            canceledUpdates = null;
            deferred = 0;
            downloadFailed = 0;
            hidden = 0;
            reboot = false;
            forceReboot = false;
        }

        /// <summary>
        /// Parameters in order: installed count, failed list, canceled list, deferred count,
        /// download-failed count, hidden count, reboot flag, then an optional force-reboot flag
        /// that defaults to false.
        /// </summary>
        public ResultsInfo(int i, Update[] fus, Update[] can, int d, int df, int h, bool r, bool fr=false)
        {
            installed = i;
            failedUpdates = fus;
            deferred = d;
            downloadFailed = df;
            hidden = h;
            reboot = r;
            forceReboot = fr;
            this.canceledUpdates = can;
        }

        public int InstalledUpdates
        {
            get { return installed; }
            set { installed = value; }
        }

        public Update[] FailedUpdates
        {
            get { return failedUpdates; }
            set { failedUpdates = value; }
        }

        public Update[] CanceledUpdates
        {
            get { return canceledUpdates; }
            set { canceledUpdates = value; }
        }

        public Update[] IgnoredUpdatesDueToACNotPlugged
        {
            get { return ignoredUpdatesDueToACNotPlugged; }
            set { ignoredUpdatesDueToACNotPlugged = value; }
        }

        public int DeferredUpdates
        {
            get { return deferred; }
            set { deferred = value; }
        }

        public int DownloadFailedUpdates
        {
            get { return downloadFailed; }
            set { downloadFailed = value; }
        }

        public int HiddenUpdates
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public bool RebootNeeded
        {
            get { return reboot; }
            set { reboot = value; }
        }

        public bool ForceRebootNeeded
        {
            get { return forceReboot; }
            set { forceReboot = value; }
        }


    }
}
