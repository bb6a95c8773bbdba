using Tvsu.Util.Log;
using Tvsu.Sdk.Event;
namespace Tvsu.Engine.Process
{
	/// <summary> 
	///Class AbstractProcess
	///This class is abstract and was implemented using the template design pattern for the hook methods. 
	/// </summary>	
	public abstract class AbstractProcess:IProcess
	{	
				
		/// <summary>
		/// processSession
		/// </summary>
		private Session processSession;
		
		/// <summary> 
		/// tvsuLogger
		/// </summary>
		private TvsuLogger tvsuLogger;        
		
		/// <summary> 
		/// Logger property
		/// This property returns or changes a reference to the class that allows to log every action
		/// of running processes 
		/// @return a tvsuLogger class reference 
		/// </summary>
		public TvsuLogger Logger
		{	
			get
			{
				// Stays null until assigned; this class itself never sets it.
				return tvsuLogger;
			} 
			set
			{
				tvsuLogger = value;
			}
		}

		/// <summary> 
		/// session property
		/// This property returns or changes a reference to a session object
		/// @return a session object 
		/// </summary>
		public Session session
		{	
			get
			{	
				// Nothing here assigns a session; a subclass hook that reads it, as
				// CleanUpProcess.PostProcess does, fails unless it was set first.
				return processSession;
			} 
			set
			{	
				processSession = value;
			}
		}

		/// <summary> 
		/// progress property
		/// This property returns an event representing the progress of the process at the moment it's called
		/// @return a event representing the progress of the process
		/// </summary>
		public abstract IEvent progress
		{
			// Implementations may build a new event on each read, as CleanUpProcess does, so two
			// reads need not return the same instance.
			get;
		}

		/// <summary> 
		/// processName property
		/// This property returns the name of the process that is running
		/// @return the value of the string constant process
		/// </summary>
		public abstract string processName
		{
			get;
		}

		/// <summary> 
		/// GroupProcessName property
		/// This property returns the name of the group that the process belongs to
		/// @return the name of the group of the process
		/// </summary>
		public abstract string GroupProcessName
		{
			get;
		}
		
		/// <summary> 
		/// PreProcess, hook method
		/// This method contains the actions that has to be performed before the execution of the process 
		/// </summary>
		public abstract void PreProcess();
		
		/// <summary> 
		/// PostProcess, hook method
		/// This method contains the actions that has to be performed after the execution of the process
		/// </summary>
		public abstract void PostProcess();
		
		/// <summary> 
		/// Start method
		/// This method represent the body of the process
		/// </summary>
		public abstract void Start();

		/// <summary> 
		/// Pause, hook method
		/// This method stops the process and returns the control to the parent
		/// </summary>
		public virtual bool Pause(bool bPause)
		{
			// The default ignores bPause and returns false, so a process that does not override
			// Pause never reports a pause.
			return false;
		}
		/// <summary> 
		/// Cancel method
		/// This method cancels the current process by sending an abort message to the
		/// thread that executes tasks and processes
		/// </summary>
		public abstract void Cancel();
		
	}
}
