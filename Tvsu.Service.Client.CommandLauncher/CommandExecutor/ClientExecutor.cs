/*
 * Provides the desktop client's executor, a sealed subclass of the shared Executor. Its private
 * constructor means callers can only get one through the static Instance factory, which wraps the
 * given command.
 */
using Tvsu.Service.Common.CommandExecutor;

namespace Tvsu.Service.Client.CommandExecutor
{
	public sealed class ClientExecutor : Executor
	{
		private ClientExecutor(string command) : base(command) { }

		/*****************************************************************
		 * Instance
		 * ********
		 * Input:
		 * 
		 *	string command
		 *	
		 * <summary>
		 *	Desktop client version executor
		 * </summary> 
		 */
		public static Tvsu.Service.Common.CommandExecutor.Executor Instance(string command)
		{
			return new ClientExecutor(command);
		}
	}
}
