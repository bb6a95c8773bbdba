using System;
using System.Collections;
using Tvsu.Sdk.Event;
using Tvsu.Engine.Process;
using System.Diagnostics;
using Tvsu.Util.Log;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Tvsu.Util;
using Telrevex.ConnectionSettings;
using System.Threading;

namespace Tvsu.Engine.Task
{
	/// <summary>
	///Class Task
	///This class is abstract and was implemented using the template design pattern for the hook methods.
	///This class represents a pre-defined list of process that would have to be executed in the order thаt they were stored.  
	///In this way the execution of the task is dependent of the execution of each process
	///A task is composed by a group of processes
	/// </summary>	
	public abstract class Task
	{
		public Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spDelegate;
		public Tvsu.Sdk.showErrMsgDelegate seDelegate;
		private Tvsu.Util.Log.TvsuLogger tvsuLogger = TvsuLogger.Instance;
		/// <summary>
		///CurrentProcess The current process for execute
		/// </summary>
		private IProcess currentProcess;
		
		/// <summary>
		/// the request of this task
		/// </summary>
		private System.Collections.IList request;

		/// <summary>
		/// the response of this task
		/// </summary>
		private System.Collections.IList response;

		/// <summary>
		/// Running indicates whether the task is running
		/// </summary>
		private bool running;

		/// <summary>
		/// processList A collection of processes
		/// </summary>
		private IList processList;

		/// <summary>
		/// session
		/// </summary>	
		private Session session;

		/// <summary>
		/// processRunning
		/// </summary>		
		private int processRunning;

		/// <summary>
		/// deferred
		/// </summary>
		private IList deferred;

        /// <summary>
        /// cancel
        /// </summary>
		private bool cancel = false;
		
		/// <summary> 
		/// Task
		/// This method is the class constructor 
		/// </summary>
		public Task()
		{
			cancel = false;
			Session = new Session();
		}
		
		/// <summary> 
		/// Progress property
		/// This property returns the progress of the task
		/// @return the a TaskEvent object with the progress of the task
		/// </summary>
		public TaskEvent Progress
		{
			get
			{	
				
				TaskEvent te = new TaskEvent();

                if (this.Name == "ApplicableUpdatesTask")
                    te.Progress = (processRunning - 1) * 70 / ProcessList.Count;
                else
                    te.Progress = (processRunning - 1) * 100 / ProcessList.Count;


				IEvent ev = CurrentProcess.progress;
                te.Event = new ProcessEvent();
				if (ev is DownloadProcessEvent)
				{
                    te.Event.DownloadEvent = (DownloadProcessEvent)ev;
                    te.Event.GroupProcessName = te.Event.DownloadEvent.GroupProcessName;
                    te.Event.ProcessName = te.Event.DownloadEvent.ProcessName;
                    te.Event.Progress = te.Event.DownloadEvent.Progress;
                    te.Progress += te.Event.DownloadEvent.Progress / ProcessList.Count;
                    te.Event.CommonEvent = null;
                    te.Event.InstallEvent = null;
				}
                else if (ev is InstallProcessEvent)
				{
                    te.Event.InstallEvent = (InstallProcessEvent)ev;
                    te.Event.GroupProcessName = te.Event.InstallEvent.GroupProcessName;
                    te.Event.ProcessName = te.Event.InstallEvent.ProcessName;
                    te.Event.Progress = te.Event.InstallEvent.Progress;
                    te.Progress += te.Event.InstallEvent.Progress / ProcessList.Count;
                    te.Event.CommonEvent = null;
                    te.Event.DownloadEvent = null;
				}
                else if (ev is CommonProcessEvent)
				{
                    te.Event.CommonEvent = (CommonProcessEvent)ev;
                    te.Event.GroupProcessName = te.Event.CommonEvent.GroupProcessName;
                    te.Event.ProcessName = te.Event.CommonEvent.ProcessName;
                    te.Event.Progress = te.Event.CommonEvent.Progress;
                    te.Progress += te.Event.CommonEvent.Progress / ProcessList.Count;
                    if (this.CurrentProcess is PackageRecognizerProcess)
                    {
                        int i = te.Event.CommonEvent.Progress * ((processRunning - 1) * 30) / this.ProcessList.Count / 100;
                        te.Progress += i;
                    }
                    te.Event.DownloadEvent = null;
                    te.Event.InstallEvent = null;
                }
                else if (ev is SearchLocalProcessEvent)
                {
                    te.Event.SearchingEvent = ev as SearchLocalProcessEvent;
                    te.Event.GroupProcessName = te.Event.SearchingEvent.GroupProcessName;
                    te.Event.ProcessName = te.Event.SearchingEvent.ProcessName;
                    te.Event.Progress = te.Event.SearchingEvent.Progress;
                    te.Progress += te.Event.SearchingEvent.Progress / ProcessList.Count;
                    te.Event.CommonEvent = null;
                    te.Event.DownloadEvent = null;
                    te.Event.InstallEvent = null;

                }
                				
				return te;
			}
		}

		/// <summary> 
		/// CurrentProcess property
		/// This property returns or changes a reference to the current process
		/// @return the current process in execution
		/// </summary>
		public Tvsu.Engine.Process.IProcess CurrentProcess
		{
			get
			{
				return currentProcess;
			}
			set{ currentProcess = value;}
		}
		
		/// <summary> 
		/// Request property
		/// This property returns or changes the request for this task
		/// @return the request of this task
		/// </summary>
		public System.Collections.IList Request
		{
			get
			{
				
				return request;
				
			}
			set
			{
				request = value;
			}			
		}

		/// <summary> 
		/// Response property
		/// This property returns or changes the response for this task
		/// @return the response of this task
		/// </summary>
		public System.Collections.IList Response
		{
			get
			{
				return response;
			}
			set
			{
				response = value;
			}			
		}  
   	   
		/// <summary> 
		/// ProcessList property
		/// This property returns or changes the reference to the list of processes that has to execute the task
		/// @return the reference to the list of processes
		/// </summary>
		public System.Collections.IList ProcessList
		{	get
			{
				return processList;
			}	
			set
			{
				processList = value;
			}		
		}
  
		/// <summary> 
		/// Name property
		/// This property returns the name of the Task
		/// @return the name of the Task
		/// </summary>
		public abstract System.String Name
		{
			get;
			
		}

		/// <summary> 
		/// Running property
		/// This property returns or changes whether the task is running or not
		/// @return a true value if the task is running 
		/// </summary>
		public bool Running
		{
			get
			{
				return running;
			}			
			set
			{
				running = value;
			}
		}

		/// <summary> 
		/// Session property
		/// This property returns or changes the session
		/// @return a reference to to session 
		/// </summary>
		public Session Session
		{
			get
			{
				return session;
			}			
			set
			{
				session = value;
			}
		}

		/// <summary> 
		/// Deferred property
		/// This property returns or change the deferred value
		/// @return an object 
		/// </summary>
		public IList Deferred
		{
			get
			{
				return deferred;
			}			
			set
			{
				deferred = value;
			}
		}
		
		/// <summary> 
		/// Cancel method
		/// This method stops the task and any process that was running
		/// </summary>
		public void Cancel()
		{
            cancel = true;
            if (this.CurrentProcess != null)
            {
                this.CurrentProcess.Cancel();
            }
		}
		
		/// <summary> 
		/// Pause method
		/// This method stops the process and returns the control to the parent
		/// </summary>
		public bool Pause(bool bPause)
		{
            bool bRet = false;

            if (CurrentProcess != null)
            {
                bRet = CurrentProcess.Pause(bPause);
            }

            return bRet;
		}

        public void StartExecution()
        {
            try
            {
                System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            }
            catch (System.Exception)
            {
            }
            try
            {
                tvsuLogger.Info("PreTask");
                PreTask();
                tvsuLogger.Info("Start");
                Start();
                Running = false;
                tvsuLogger.Info("PostTask");
                PostTask();
            }
            catch (Exception e)
            {
                if (e is CatalogNotFoundException || e is CatalogErrorException)
                {
                    Tools.UpdateXMLFailure(3);
                }
                else if (e is ProxyAuthenticationCanceledException || e is ProxyAuthenticationException
                    || e is ProxyConnectionException || e is SocksConnectionException || e is AutoScriptEvaluationException)
                {
                    Tools.UpdateXMLFailure(2);
                }
                else if (e is UnknownException || e is ConnectionFailureException)
                {
                    Tools.UpdateXMLFailure(1);
                }

                if (CurrentProcess == null)
                {
                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.SEVERE, "An error occurred while the task: " + this.Name +
                        " was executed the message from exception is" + e.Message, e);
                }
                else
                {
                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.SEVERE, "An error occurred while the task: " + this.Name +
                    " executed the process: " + this.CurrentProcess.processName + "the message from exception is" + e.Message, e);
                }
                throw e;
            }
		}
		
		/// <summary> 
		/// PreTask, abstract method, hook method
		/// This method all the actions that have to be made before start the task
		/// </summary>
		public abstract void PreTask();
			
		/// <summary> 
		/// PostTask, abstract method , hook method
		/// This method all the actions that have to be made after the execution of the task
		/// </summary>
		public abstract void PostTask();

        /// <summary>
        /// IsContinued
        /// </summary>
		protected virtual bool IsContinued(Tvsu.Engine.Process.IProcess iprocess)
        {
            return false;
        }
		
		/// <summary> 
		/// Start method
		/// This method represents the list of the operations that will be executed in the order that they were established.
		/// During the execution of each operation a list of generic events will be generated, those events will be notified to SuSdk
		/// to be notified to the clients
		/// </summary>
		private void Start()
		{
            tvsuLogger.Info("Starting the task");
            processRunning = 0;
            Session session = Session;
            this.Session.UpdateRequest = this.Request;

            this.Session.DeferredUpdates = this.Deferred;

            if (this.Session.UpdateRequest == null)
            {
                this.Session.UpdateRequest = new System.Collections.ArrayList();
            }
            this.Session.UpdateResponse = new System.Collections.ArrayList();

            foreach (Tvsu.Engine.Process.IProcess process in this.ProcessList)
            {
                try
                {
                    if (cancel)
                    {
                        break;
                    }
                    this.CurrentProcess = process;
                    tvsuLogger.Info("The current process is:" + CurrentProcess.processName);
                    this.processRunning++;
                    this.CurrentProcess.session = session;
                    tvsuLogger.Info("Executing the PreProcess " + this.CurrentProcess.processName);
                    this.running = true;
                    this.CurrentProcess.PreProcess();
                    tvsuLogger.Info("Executing the StartProcess " + this.CurrentProcess.processName);
                    this.CurrentProcess.Start();
                    tvsuLogger.Info("Executing the PostProcess " + this.CurrentProcess.processName);
                    this.CurrentProcess.PostProcess();

                    this.Session.UpdateRequest = new System.Collections.ArrayList(this.CurrentProcess.session.UpdateResponse);
                    if (this.processRunning < this.ProcessList.Count)
                    {
                        tvsuLogger.Info("The size for the UpdateResponse is " + this.Session.UpdateResponse.Count.ToString());
                        this.Session.UpdateResponse.Clear();
                    }
                    tvsuLogger.Info("The process " + this.CurrentProcess.processName + "has been finished.");
                }
                catch (Exception e)
                {
                    if (this.CurrentProcess is HelpCenterQuestProcess || this.CurrentProcess is HelloProcess)
                    {
                        if (e is ProxyAuthenticationException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: proxy authentication failed, incorrect username or password!", e);
                        }
                        if (e is ProxyAuthenticationCanceledException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: proxy authentication failed, user cancel authentication process!", e);
                        }
                        if (e is ProxyConnectionException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: failed to connect to proxy!", e);
                        }
                    }
                    if (this.CurrentProcess is HelpCenterIndexRepositoryProcess)
                    {
                        tvsuLogger.Severe("Failed to download update from local repository", e);
                    }
                    if (IsContinued(process))
                    {
                        if (seDelegate != null)
                        {
                            System.Threading.Thread.Sleep(1500);
                            seDelegate(e);
                        }
                    }
                    else
                    {
                        if (e is HostedRepositoryException)
                        {
                            tvsuLogger.Info(e.Message);
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
            }
            this.Response = new System.Collections.ArrayList(CurrentProcess != null ? CurrentProcess.session.UpdateResponse : session.UpdateResponse);
		}
	}
}
