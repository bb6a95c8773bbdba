using System;
using System.Collections;

using Tvsu.Sdk;
using Tvsu.Sdk.Event;
using Tvsu.Engine.Process;
using Telrevex.FileDownloader;

namespace Tvsu.Engine.Task
{
	/// <summary>
	///Class InstallUpdatesTask
	///This class extends the abstract class Task, and this class was implemented using the template design pattern, this class represents the task of the installation of the updates
	/// </summary>	
	public class InstallUpdatesTask:Task
	{
		/// <summary>
		/// The name of the Task
		/// </summary>		
		private readonly System.String NAME = "InstallUpdatesTask";
		/// <summary>
		/// Indicates wheter this task is deferred
		/// </summary>		
		private bool installDeferred = false;

		/// <summary> 
		/// InstallUpdatesTask
		/// This method is the class constructor 
		/// </summary>		
		public InstallUpdatesTask(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC)
		{
			// The downloader must stay at index 0 and the installer after it, because PreTask
			// removes index 0 to skip downloading.
			ProcessList = new System.Collections.ArrayList();
			// Session is dereferenced here, so it must already be non-null when this constructor
			// body runs.
			this.Session.SessionState = Session.State.INSTALLATION;
			ProcessList.Add(new Tvsu.Engine.Process.FileDownloaderProcess(downDelegate, checkCRC));
			ProcessList.Add(new Tvsu.Engine.Process.PackageInstallerProcess());
		}

		/// <summary> 
		/// InstallDeferred property
		/// This property returns or changes the status of installDeferred
		/// @return a true value if this task is installing deferred updates 		
		/// </summary>
		public bool InstallDeferred
		{
			get
			{
				return installDeferred;
			}			
			set
			{
				installDeferred = value;
			}
		}

		/// <summary> 
		/// Name property
		/// This property returns the constant name NAME that is a name for this task
		/// @return the value of the constant NAME(InstallUpdatesTask)
		/// </summary>		
		public override System.String Name
		{
			get
			{
				return NAME;
			}           
		}

        /// <summary> 
        /// PreTask method
        /// This method all the actions that have to be made before start the task
        /// </summary>
        public override void PreTask()
        {
            // Processes read these from the session, so they must be copied there before the
            // processes in ProcessList run.
            Session.UpdateRequest = this.Request;
            Session.DeferredUpdates = this.Deferred;

            if (InstallDeferred)
            {
                // Drops the downloader, so deferred updates go straight to installation. A second
                // PreTask call would remove the installer too.
                ProcessList.RemoveAt(0);
            }
        }

        /// <summary> 
        /// PostTask method
        /// This method all the actions that have to be made after the execution of the task
        /// </summary>
        public override void PostTask()
        {
        }
	}
}
