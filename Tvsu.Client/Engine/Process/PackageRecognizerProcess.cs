/*
 * Runs the coreq processor over the session's requested updates as one step of the engine's
 * process pipeline. PreProcess copies session.UpdateRequest into a list, Start runs the processor
 * on a worker thread and polls every 300 ms until it ends, and PostProcess writes the pick list
 * back as session.UpdateResponse. Cancel sets a flag that IsFinished turns into a
 * UserCancelException between steps, and aborts the worker once the processor exists.
 */
using System;
using System.Collections;
using System.Threading;

using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Sdk.Event;

using Tvsu.Util.Log;
using Telrevex.Util.Log;

namespace Tvsu.Engine.Process
{
	public class PackageRecognizerProcess : AbstractProcess
	{
        private static TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Stays null when the session has no request; then _Start does nothing and PostProcess
        /// writes no response.
        /// </summary>
        private ArrayList candidatesAndDeferred = null;
        private Update[] pickList = null;
        /// <summary>
        /// Created only inside _Start, so while it is null the progress property reports a fresh
        /// event with zero progress.
        /// </summary>
        private CoreqProcessor coreqs = null;

        private const string PROCESS_NAME = "PackageRecognizerProcess";
        private const string GROUP_PROCESS_NAME = "RecognizerGroup";

        /// <summary>
        /// Set only by Cancel and never reset, so once cancelled every later IsFinished check
        /// throws.
        /// </summary>
        private bool finished = false;

        private Thread thread;

        public PackageRecognizerProcess()
		{
		}

        public override IEvent progress
        {
            get
            {
                // When the processor exists, its own event object is reused and only the names are
                // stamped onto it.
                CommonProcessEvent processEvent = null;
                if (coreqs != null)
                    processEvent = coreqs.Progress;
                else
                {
                    processEvent = new CommonProcessEvent();
                    processEvent.Progress = 0;
                }
                processEvent.ProcessName = processName;
                processEvent.GroupProcessName = GroupProcessName;
                return processEvent;
            }
        }

        public override void PreProcess()
        {
            if (session.UpdateRequest != null)
            {
                this.IsFinished();
                candidatesAndDeferred = new ArrayList(session.UpdateRequest);
                this.IsFinished();
            }
        }

        public override void PostProcess()
        {
            this.IsFinished();
            if (pickList != null)
                session.UpdateResponse = new ArrayList(pickList);
            this.IsFinished();
        }

        public override void Start()
        {
            this.IsFinished();

            // Start the recognizer in a separate thread
            thread = new Thread(new ThreadStart(_Start));
            this.IsFinished();

            thread.Start();
            this.IsFinished();

            // Start blocks its caller until the worker ends, either normally or through Cancel's
            // Abort; the check after the loop then throws if a cancel came in meanwhile.
            while (thread.IsAlive)
                Thread.Sleep(300);

            this.IsFinished();
        }

        public void _Start()
        {
            if (candidatesAndDeferred != null)
            {
                this.coreqs = new CoreqProcessor();
                // ToArray(typeof(Update)) builds a typed array, so an element of another type
                // makes it throw an InvalidCastException on the worker thread.
                this.pickList = this.coreqs.ProcessUpdates((Update[])candidatesAndDeferred.ToArray(typeof(Update)));
            }
                
        }

        public override void Cancel()
        {
            this.finished = true;
            // coreqs is assigned at the start of _Start, so a cancel before then only sets the
            // flag and logs this message.
            if (coreqs != null && thread != null)
                thread.Abort();
            else
                logger.Logger.Log(Level.INFO, "The process cannot be cancelled since it is not running");
        }

        private void IsFinished()
        {
            if (this.finished)
            {
                throw new UserCancelException("The PackageRecognizer Process has been cancelled");
            }
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }
    }
}
