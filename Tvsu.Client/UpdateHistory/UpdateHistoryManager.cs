/*
 * Records update outcomes in the local history database and exports that history through a
 * PowerShell script. The database object and its folder are static, created on the first save or
 * export by InitializeDataBase under a per-instance lock. SaveUpdateHistory upserts a row by
 * trying Insert and falling back to Update. Export writes the text file before running the script.
 * That order matters because the script's working directory, dataBaseFolder, is set only once the
 * database has been initialized.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.Util.Log;

namespace Tvsu.UpdateHistory
{
    public class UpdateHistoryManager
    {
        public const string PowerShellPath = "system32\\WindowsPowerShell\\v1.0\\powershell.exe";
        const String wmiProviderScript = "export_update_history_wmi.ps1";
        const String exportTextFile = "update_history.txt";
        const string dataBaseFile = "update_history.db";
        object thisLock = new object();
        static string dataBaseFolder = "";
        static UpdateDatabase dataBase = null;

        public void SaveUpdateHistory(Update update, string statusForWmi, string additionalInfo = "")
        {
            try
            {
                string installDate = string.Empty;
                DataBase ptDataBase = DataBase.Instance;
                Update ptPackage = ptDataBase.GetUpdate(update);

                // InstallDate holds DateTime ticks, with 0 meaning none recorded. So 0 stores an
                // empty string, while any other value is formatted by DateTime.ToString in the
                // current culture.
                if (ptPackage.InstallDate != 0)
                {
                    DateTime iDate = new DateTime(ptPackage.InstallDate);
                    installDate = iDate.ToString();
                }

                UpdateHistory updHistory = new UpdateHistory()
                {
                    Id = update.Id,
                    Title = update.Title,
                    Status = statusForWmi,
                    Version = update.Package.Version,
                    Severity = Telrevex.Util.EnumName.Of(update.Package.Severity.Type),
                    AddtionalInfo = additionalInfo,
                    InstallDate = installDate,
                };

                lock (thisLock)
                {
                    if (dataBase == null)
                    {
                        InitializeDataBase();
                    }

                    // InitializeDataBase leaves dataBase null when it fails, so the save is
                    // skipped and only its log entry remains.
                    if (dataBase != null)
                    {
                        // Insert fails for an id that already exists, so Update overwrites that
                        // row instead; repeated saves for one update keep only the latest status.
                        if (dataBase.Insert(updHistory) == false)
                        {
                            dataBase.Update(updHistory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Save to history database got exception. error message : " + ex.Message);
            }
        }

        static bool InitializeDataBase()
        {
            bool result = false;

            try
            {
                // The app data path is joined to sessionSE without a separator, so it must already
                // end in one.
                dataBaseFolder = EnvironmentManager.GetAppDataFolder() + "sessionSE";
                dataBase = new UpdateDatabase(dataBaseFolder + "\\" + dataBaseFile);

                result = true;
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Initialize update history database failed. error message : " + ex.Message);
            }
            return result;
        }

        public void ExportUpdateHistoryToWmi()
        {
            try
            {
                ExportUpdateHistoryToTxt();
                ExportTxtToWmi();
                TvsuLogger.Instance.Logger.Log(Level.INFO, "Export update history to WMI success.");
            }
            catch(Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Export update history to WMI failed. error message : " + ex.Message);
            }
        }

        int ExportTxtToWmi()
        {
            int result = 1;
            // The script is looked for beside the executing assembly.
            string scriptFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + "\\" + wmiProviderScript;

            if (!string.IsNullOrEmpty(scriptFile)
                && File.Exists(scriptFile))
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // For example, with Windows in C:\Windows this gives
                // C:\Windows\system32\WindowsPowerShell\v1.0\powershell.exe.
                string powerShellFullPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), UpdateHistoryManager.PowerShellPath);
                startInfo.FileName = powerShellFullPath;
                // Bypass and NoProfile let the script run regardless of execution policy and
                // profile scripts. NonInteractive stops it from prompting, since no window is
                // shown.
                startInfo.Arguments = "-ExecutionPolicy Bypass -NoProfile -NonInteractive -File " + "\"" + scriptFile + "\"";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                // This is the folder where ExportUpdateHistoryToTxt writes update_history.txt.
                startInfo.WorkingDirectory = dataBaseFolder;
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit();
                // Blocks until PowerShell exits and returns its exit code. When the script file is
                // missing, nothing is started and 1 is returned.
                result = process.ExitCode;
            }
            return result;
        }

        void ExportUpdateHistoryToTxt()
        {
            DataTable historyTable = new DataTable();
            lock (thisLock)
            {
                if (dataBase == null)
                {
                    InitializeDataBase();
                }

                historyTable = dataBase.LoadHistoryTable("select * from updatehistory");
            }

            // File.CreateText replaces any earlier export.
            using (StreamWriter sw = File.CreateText(dataBaseFolder + "\\" + exportTextFile))
            {
                foreach (DataRow row in historyTable.Rows)
                {
                    // Fields are joined by " %-% " in the order id, title, status, additionalinfo,
                    // version, severity, installdate, which differs from the table's column order.
                    // For example, id A, title T, status InstallSuccess and empty other fields
                    // give "A %-% T %-% InstallSuccess %-%  %-%  %-%  %-% ".
                    sw.WriteLine(string.Format("{0} %-% {1} %-% {2} %-% {3} %-% {4} %-% {5} %-% {6}",
                        row["id"], row["title"], row["status"], row["additionalinfo"], row["version"], row["severity"], row["installdate"]));
                }
            }
        }
    }
}
