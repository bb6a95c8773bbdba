/*
 * Reads the raw SMBIOS firmware table and declares the Windows API imports behind it.
 * ReadSMBiosTable calls GetSystemFirmwareTable twice, first to learn the size and then to fill an
 * unmanaged buffer, and returns a managed copy without the header, or null on failure.
 */
namespace QualityStats.Services.SystemInfo
{
    using System;
    using System.Runtime.InteropServices;

    internal static class SafeNativeMethods
    {
        internal const int WM_CLOSE = 0x0010;
        internal const uint RSMB = 0x52534D42;

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint GetSystemFirmwareTable(
            [In] uint signature,
            [In] uint tableID,
            [Out] IntPtr buffer,
            [In] uint bufferSize);

        internal static byte[] ReadSMBiosTable()
        {
            byte[] bsmBiosTable = null;
            IntPtr hBuff = IntPtr.Zero;

            try
            {
                uint buffLen;

                // A null buffer with zero size makes the call return only the size the table
                // needs.
                buffLen = GetSystemFirmwareTable(RSMB, 0, IntPtr.Zero, 0);

                if (0 < buffLen)
                {
                    hBuff = Marshal.AllocHGlobal((int)buffLen);
                    uint ret = GetSystemFirmwareTable(RSMB, 0, hBuff, buffLen);
                    // Copies only when the second call fills exactly the probed length; otherwise
                    // the result stays null.
                    if (0 < ret && buffLen == ret)
                    {
                        // Drops the 8-byte header so SystemInfo can parse structures from index 0;
                        // e.g. a 1000-byte result gives a 992-byte array.
                        bsmBiosTable = new byte[buffLen - 8];
                        Marshal.Copy(new IntPtr(hBuff.ToInt64() + 8), bsmBiosTable, 0, (int)buffLen - 8);
                    }

                    Marshal.FreeHGlobal(hBuff);
                    // Zeroing after the free stops the finally block from freeing the buffer a
                    // second time.
                    hBuff = IntPtr.Zero;
                }
            }
            catch
            {
                bsmBiosTable = null;
            }
            finally
            {
                try
                {
                    if (IntPtr.Zero != hBuff)
                    {
                        Marshal.FreeHGlobal(hBuff);
                        hBuff = IntPtr.Zero;
                    }
                }
                catch
                {
                    // something is wrong but we don't care
                }
            }

            return bsmBiosTable;
        }
    }
}
