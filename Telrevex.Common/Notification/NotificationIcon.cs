using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telrevex.Notification
{
	/// <summary>
	/// Icon in the notification area of the task bar, with a context menu and balloon tips (over the WinForms NotifyIcon).
	/// </summary>
	public class NotificationIcon : IDisposable
	{
		/// <summary>Icon shown in the balloon tip</summary>
		public enum NotifyInfoFlags
		{
			Info = ToolTipIcon.Info
		}

		private NotifyIcon notifyIcon = new NotifyIcon();

		public event EventHandler Click
		{
			add { notifyIcon.Click += value; }
			remove { notifyIcon.Click -= value; }
		}

		public event EventHandler DoubleClick
		{
			add { notifyIcon.DoubleClick += value; }
			remove { notifyIcon.DoubleClick -= value; }
		}

		public event EventHandler BalloonClick
		{
			add { notifyIcon.BalloonTipClicked += value; }
			remove { notifyIcon.BalloonTipClicked -= value; }
		}

		public string Text
		{
			get { return notifyIcon.Text; }
			set { notifyIcon.Text = value; }
		}

		public Icon Icon
		{
			get { return notifyIcon.Icon; }
			set { notifyIcon.Icon = value; }
		}

		public bool Visible
		{
			get { return notifyIcon.Visible; }
			set { notifyIcon.Visible = value; }
		}

		public ContextMenu ContextMenu
		{
			get { return notifyIcon.ContextMenu; }
			set { notifyIcon.ContextMenu = value; }
		}

		/// <summary>Shows a balloon tip over the icon for the given time, in milliseconds</summary>
		public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout)
		{
			notifyIcon.ShowBalloonTip(timeout, title, text, (ToolTipIcon)type);
		}

		public void Dispose()
		{
			notifyIcon.Dispose();
		}
	}
}
