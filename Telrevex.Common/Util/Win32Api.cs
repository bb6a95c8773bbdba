/*
 * Wraps User32 calls for finding a window and bringing it to the front. SetFrontWindow reads the
 * window's current placement and, if the window is not in its normal shown state, restores it
 * before making it the foreground window. The private structs mirror the Win32 POINT, RECT and
 * WINDOWPLACEMENT layouts so they can be passed by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrevex.Util
{
    public class Win32Api
    {
        private const Int32 SW_HIDE = 0;
        private const Int32 SW_SHOWNORMAL = 1;
        private const Int32 SW_SHOWMINIMIZED = 2;
        private const Int32 SW_SHOWMAXIMIZED = 3;
        private const Int32 SW_SHOWNOACTIVATE = 4;
        private const Int32 SW_RESTORE = 9;
        private const Int32 SW_SHOWDEFAULT = 10;

        [DllImport("User32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr FindWindow(String className, String windowName);

        [DllImport("User32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        extern static IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        extern static Boolean SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        extern static Boolean SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("User32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        extern static Boolean GetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        public static void SetFrontWindow(IntPtr hWnd)
        {
            // A zero handle, such as FindWindow returns when nothing matches, is ignored.
            if (hWnd != IntPtr.Zero)
            {
                WINDOWPLACEMENT winPlace;
                winPlace = new WINDOWPLACEMENT();
                // The length field has to hold the struct size before GetWindowPlacement will fill
                // the struct in.
                winPlace.length = Marshal.SizeOf<WINDOWPLACEMENT>(winPlace);

                GetWindowPlacement(hWnd, ref winPlace);
                // Any state other than SW_SHOWNORMAL (1), such as minimized (2) or maximized (3),
                // is switched to SW_RESTORE (9) before the window is brought forward.
                if (winPlace.showCmd != SW_SHOWNORMAL)
                {
                    winPlace.showCmd = SW_RESTORE;
                    SetWindowPlacement(hWnd, ref winPlace);
                    SetForegroundWindow(hWnd);
                }
                else
                {
                    SetForegroundWindow(hWnd);
                }

            }
        }


        [StructLayout(LayoutKind.Sequential)]
        struct POINTAPI
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }


        /// <summary>
        /// The field order and sequential layout must match the native structure exactly, because
        /// the API reads and writes it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINTAPI ptMinPosition;
            public POINTAPI ptMaxPosition;
            public RECT rcNormalPosition;
        }

    }
}
