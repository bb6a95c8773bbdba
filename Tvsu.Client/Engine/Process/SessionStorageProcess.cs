/*
 * Collects the update requests of successive sessions and publishes them together once the last
 * one arrives. Each PreProcess call advances a counter. Start appends the current session's
 * UpdateRequest to an accumulated list; when the counter equals the count given to the
 * constructor, it sets that list as session.UpdateResponse, and otherwise it marks the session
 * CANDIDATE.
 */
using System.Collections;


using Tvsu.Beans;
using Tvsu.Sdk.Event;
using Tvsu.Util;
using Tvsu.Util.Log;


namespace Tvsu.Engine.Process
{
	public class SessionStorageProcess : AbstractProcess
	{
		private ArrayList	aryUpdateResponse;
		private const string PROCESS_NAME = "SessionStorageProcess";
		private int nIndex				= 0;
		private string GROUPPROCESSNAME = "HelpCenterGroup";
		/// <summary>
		/// With nSes of 3 and one PreProcess before each Start, the first two sessions become
		/// CANDIDATE and the third merges all three requests.
		/// </summary>
		private int nSession			= -1;

		public SessionStorageProcess(int nSes)
		{
			nSession = nSes;
			aryUpdateResponse = new ArrayList();
		}

		public override IEvent progress
		{
			get
			{
					CommonProcessEvent processEvent = new CommonProcessEvent();
					processEvent.ProcessName = processName;
					processEvent.GroupProcessName = GROUPPROCESSNAME;

					return processEvent;
			}
		}
                
		public override void PreProcess()
		{
			nIndex++;
			
		}

		public override void PostProcess()
		{
			// Default nothing
		}
                
		public override void Start()
		{
			// ArrayList.AddRange throws ArgumentNullException if the session has no UpdateRequest.
			aryUpdateResponse.AddRange(session.UpdateRequest);
			
			if( nIndex == nSession)
				MergeSessions();						// Merge sessions
			else
				session.SessionState = Session.State.CANDIDATE;
			
		}

		// Cancel not implemented yet
		public override void Cancel()
		{
			// Not implemented yet
		}
        
		public override string processName
		{
			get { return PROCESS_NAME; }
		}
		public override string GroupProcessName
		{
			get { return GROUPPROCESSNAME; }
		}
		public bool MergeSessions()
		{
			// Assigns the accumulator itself, so the response and this process share one list;
			// always returns true.
			session.UpdateResponse = aryUpdateResponse;
			return true;
		}
	}
}
