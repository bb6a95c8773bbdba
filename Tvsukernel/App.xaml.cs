using System.Windows;
using System.Windows.Threading;

namespace Tvsukernel
{
	/// <summary>The WPF application that runs the main window (created by Startup through the GUIController)
	/// </summary>
	public partial class App : Application
	{
		/// <summary>Processes the pending messages of the dispatcher queue, so the window is painted before a long task
		/// </summary>
		public static void DoEvents()
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
			Dispatcher.PushFrame(frame);
		}

		private static object ExitFrame(object frame)
		{
			((DispatcherFrame)frame).Continue = false;
			return null;
		}
	}
}
