using System.Drawing;

namespace Tvsukernel
{
    /// <summary>
    /// Resources of the tray icon that the command line modes show (trayIcon.ico, embedded in the program).
    /// </summary>
    internal class Res_TrayIcon
    {
        private static Icon icon = null;

        internal static Icon trayIcon
        {
            get
            {
                if (icon == null)
                {
                    icon = new Icon(typeof(Res_TrayIcon).Assembly.GetManifestResourceStream("Tvsukernel.trayIcon.ico"));
                }
                return icon;
            }
        }
    }
}
