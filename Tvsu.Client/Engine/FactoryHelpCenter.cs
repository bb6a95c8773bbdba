using System;
using Tvsu.Engine.Process;
using Tvsu.Environment;
using Telrevex.Helpcenter.LocalRepository;

namespace Tvsu.Engine
{
	/// <summary>
	/// Factory to build the correct help center process depending on the repository server
	/// </summary>
	public class FactoryHelpCenter
	{
		private const string STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const string LOCAL = "LOCAL";
		private const string SUPPORTCENTER = "SUPPORTCENTER";
		private EnvironmentManager env = EnvironmentManager.Instance;

		/// <summary>
		///  Default Constructor 
		/// </summary>
		public FactoryHelpCenter()
		{
		}

		/// <summary>
		/// Get a Help Center process
		/// </summary>
		/// <param name="index">An integer associated to a single help center process</param>
		/// <param name="total">The number of total helcenter requests</param>
		/// <param name="strLocalRepository">The local repository directory</param>
		/// <param name="sfDelegate">Delegate used to notify when files has been processed</param>
		/// <returns>IProcess</returns>
		public IProcess GetHelpCenter(int index, int total, String strLocalRepository, searchingFolderDelegate sfDelegate)
		{
			IProcess process = null;

			// Only an exact, case-sensitive match on SUPPORTCENTER selects the quest process.
			// Every other value, null included, is handed on as the repository.
			if (strLocalRepository == SUPPORTCENTER)
			{
				// The quest process gets only index, total and the delegate, never the repository
				// value.
				process = new HelpCenterQuestProcess(index, total, sfDelegate);
			}
			else
			{
				// Neither index nor total is checked here. An index outside the total is passed
				// through as is.
				process = new HelpCenterIndexRepositoryProcess(index, total, strLocalRepository, sfDelegate);
			}

			return process;
		}
	}
}
