/*
 * Sets up a task with a single file-download step whose CRC checking the caller chooses. A
 * write-only Readme switch marks the session as viewing the readme or the license.
 */
using System.Collections;
using Tvsu.Engine.Process;

namespace Tvsu.Engine.Task
{
	public class DocsDownloadTask : Task
	{
		private const string NAME = "DocsDownloadTask";

        public DocsDownloadTask(bool checkCRC)
        {
            ProcessList = new ArrayList();
            ProcessList.Add(new FileDownloaderProcess(checkCRC));
        }

        /// <summary>
        /// true sets VIEW_README and false sets VIEW_LICENSE on the Session inherited from Task.
        /// </summary>
        public bool Readme
        {
            set
            {
                if (value == true)
                {
                    Session.SessionState = Session.State.VIEW_README;
                }
                else
                    Session.SessionState = Session.State.VIEW_LICENSE;
            }
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public override void PreTask()
        {
        }

        public override void PostTask()
        {

        }
    }
}
