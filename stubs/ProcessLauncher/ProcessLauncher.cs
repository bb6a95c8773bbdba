// Stands in for the vendor's ProcessLauncher, which starts a program from the SYSTEM service in the logged-on
// user's session: here the program starts in the caller's own session; the call waits for it and returns its exit code.
using System;
using System.ComponentModel;
using System.Diagnostics;

public static class ProcessLauncher
{
    public static int LaunchSystemProcessInUserSession(string fileName, string arguments, string workingDirectory, bool showWindow,
        ref bool isWaitProcessExecutionResult, ref string outputMsg)
    {
        ProcessStartInfo info = new ProcessStartInfo(fileName, arguments ?? string.Empty);
        info.WorkingDirectory = workingDirectory ?? string.Empty;
        info.UseShellExecute = false;
        info.CreateNoWindow = !showWindow;
        try
        {
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                isWaitProcessExecutionResult = true;
                outputMsg = fileName + " exited with code " + process.ExitCode;
                return process.ExitCode;
            }
        }
        catch (Win32Exception e)
        {
            isWaitProcessExecutionResult = false;
            outputMsg = e.Message;
            return e.NativeErrorCode;
        }
    }
}
