/*
 * Registers, updates, enables, disables and deletes Windows Task Scheduler tasks under the
 * TELREVEX folder by running schtasks.exe with commands taken from the first command-line
 * argument. For create and update commands, a template task XML from the install directory is
 * first copied to a temp file. The copy has its Signature child removed and its dates, trigger day
 * and action command rewritten, and schtasks then imports it with /XML. Every path is built from
 * one registry value that is read when the class is initialized. Each schtasks call is waited on
 * before the next one starts, but exit codes are never read, and Main swallows any exception, so
 * the program reports no failure.
 */
using Evritra.CertificateValidation;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace ConfigScheduledTask
{
    internal class ConfigScheduledTask
    {
        /// <summary>
        /// Any exception is discarded, including a missing argument, a non-numeric day or an XML
        /// node that is not found. The process then simply ends without output.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                Execute(args);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The first argument picks the command, case-insensitively. CREATE needs three more
        /// arguments and UPDATE needs four; if any are missing, indexing throws and Main swallows
        /// it. The CREATE and CREATELOGINTASK checks are separate ifs, and DELETELOGINTASK starts
        /// its own else-if chain, but the command strings differ, so only one branch runs per call.
        /// </summary>
        private static void Execute(string[] args)
        {
            if (args != null && args.Length >= 1)
            {
                if (args[0].ToUpper() == "CREATE")
                {
                    strTime = args[1];
                    strDay = args[2];
                    strParameter = args[3];

                    // Besides the main weekly task, CREATE also registers the user-logon task.
                    CreateWeeklyScheduler(strTime, strDay, strParameter);
                    CreateUserLogOnScheduleTask();
                }
                
                if (args[0].ToUpper() == "CREATELOGINTASK")
                {
                    CreateLoginOnlyScheduleTask();
                }

                if (args[0].ToUpper() == "DELETELOGINTASK")
                {
                    // The shim is started without waiting, so the login task is deleted while the
                    // shim may still be running.
                    LaunchTvsuShim();
                    DeleteLoginOnlyScheduler();
                }
                else if (args[0].ToUpper() == "DELETE")
                {
                    DeleteScheduler();
                }
                else if (args[0].ToUpper() == "DISABLE")
                {
                    DisableScheduleTask();
                }
                else if (args[0].ToUpper() == "ENABLE")
                {
                    EnableScheduleTask();
                }
                else if (args[0].ToUpper() == "UPDATE")
                {
                    strTime = args[1];
                    strDay = args[2];
                    strFrequency = args[3];
                    strParameter = args[4];

                    // A frequency of "1" picks the monthly template (ScheduleByMonth day of
                    // month); any other value, including a missing or misspelled one, picks the
                    // weekly template.
                    if (strFrequency == "1")
                    {
                        UpdateScheduler(strTime, strDay, strParameter);
                    }
                    else
                    {
                        UpdateWeeklyScheduler(strTime, strDay, strParameter);
                    }

                    // As with CREATE, an update also re-registers the user-logon task from its
                    // template.
                    CreateUserLogOnScheduleTask();
                }
            }
        }

        /// <summary>
        /// Runs tvsuShim.exe only when the certificate check returns Trusted; for any other status
        /// nothing is launched. The process is neither waited on nor closed, so this call returns
        /// right after starting it.
        /// </summary>
        private static void LaunchTvsuShim()
        {
            if (FileValidator.GetTrustStatus(TVSUShimPath) == Evritra.CertificateValidation.TrustStatus.Trusted)
            {
                var processStartInfo = new ProcessStartInfo();
                var process = new Process();
                processStartInfo.FileName = TVSUShimPath;
                processStartInfo.Arguments = "/CM -search C -action INSTALL -includerebootpackages 1,3,4,5 -noicon -noreboot -nolicense -defaultupdate -schtask";
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                process.StartInfo = processStartInfo;
                process.Start();
            }
        }

        /// <summary>
        /// Registers the main task from the weekly template after it has been filled in with the
        /// caller's time, day and arguments. /F makes schtasks overwrite a task of the same name,
        /// so running CREATE twice replaces the task instead of failing.
        /// </summary>
        private static void CreateWeeklyScheduler(string time, string dayNumber, string parameter)
        {
            // If this step fails, its exceptions are swallowed. schtasks still runs against
            // whatever the temp file holds, which may be the unedited copy or a file left by an
            // earlier run.
            UpdateWeeklyXMLWithParam(time, dayNumber, parameter);

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create" + " /TN " + "\"TELREVEX\\TVSUUpdateTask\"" + " /XML " + "\"" + tempWeeklyXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Registers the login task. Its action (set in UpdateLoginXml) points back at this
        /// executable, not at the shim.
        /// </summary>
        private static void CreateLoginOnlyScheduleTask()
        {
            UpdateLoginXml();

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTask_Login\" /XML " + "\"" + tempLoginXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Registers a separate weekly task whose start day and hour are chosen by UpdateWeeklyXml
        /// instead of by the caller. It shares its temp file with the main weekly task.
        /// </summary>
        private static void CreateWeeklyScheduleTask()
        {
            UpdateWeeklyXml();

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTask_Weekly\" /XML " + "\"" + tempWeeklyXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Registers the user-logon task, whose action runs tvsuShim.exe. Only the registration
        /// date and the command are changed from the template.
        /// </summary>
        private static void CreateUserLogOnScheduleTask()
        {
            UpdateUserLogOnXml();

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTask_UserLogOn\" /XML " + "\"" + tempUserLogOnXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Fills the weekly template for the main task. dayNumber 0..6 maps straight to DayOfWeek,
        /// Sunday through Saturday: for example, "3" gives Wednesday. Any other number gives a
        /// random day from Monday to Thursday, because Next(1, 5) returns 1..4. A non-numeric day
        /// throws in Convert.ToInt32; the catch then leaves the temp file as the plain copy.
        /// </summary>
        private static void UpdateWeeklyXMLWithParam(string time, string dayNumber, string parameter)
        {
            try
            {
                // The template is copied over any earlier temp file (overwrite true), so every run
                // starts from the unedited template.
                File.Copy(XMLWeeklyPath, tempWeeklyXMLPath, true);
                if (File.Exists(tempWeeklyXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempWeeklyXMLPath);
                    XmlElement root = doc.DocumentElement;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Only direct children of the root named exactly "Signature" are removed;
                        // deeper nodes are not searched.
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    // The task XML uses a default namespace, so the XPath queries need a prefix
                    // bound to it; without it, SelectSingleNode would find nothing.
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    DayOfWeek day = DayOfWeek.Monday;
                    if (Convert.ToInt32(dayNumber) > 6 || Convert.ToInt32(dayNumber) < 0)
                    {
                        day = (DayOfWeek)(new Random()).Next(1, 5);
                    }
                    else
                    {
                        day = (DayOfWeek)Convert.ToInt32(dayNumber);
                    }

                    // The time argument is written as-is into both the registration date and the
                    // trigger start, so it must already be a timestamp the task schema accepts.
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", nsmgr).InnerText = time;
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", nsmgr).InnerText = time;

                    var schedByWeek = root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", nsmgr);
                    // The first child of ScheduleByWeek is emptied and given one element named
                    // after the enum value, e.g. "Wednesday". This leaves exactly one weekday in
                    // the schedule, whatever the template listed before.
                    var daysChild = schedByWeek.FirstChild;
                    // The element is created in the task namespace; without it, the new day
                    // element would not belong to the schema's namespace.
                    var newElement = doc.CreateElement(day.ToString(), @"http://schemas.microsoft.com/windows/2004/02/mit/task");

                    daysChild.RemoveAll();
                    daysChild.AppendChild(newElement);

                    // The command path is quoted because the install directory may contain spaces.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsmgr).InnerText = "\"" + TVSUShimPath + "\"";
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", nsmgr).InnerText = parameter;

                    doc.Save(tempWeeklyXMLPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the login template, stamping the registration date with the current local time in
        /// sortable "s" form (yyyy-MM-ddTHH:mm:ss).
        /// </summary>
        private static void UpdateLoginXml()
        {
            try
            {
                File.Copy(XMLLoginPath, tempLoginXMLPath, true);
                if (File.Exists(tempLoginXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempLoginXMLPath);
                    XmlElement root = doc.DocumentElement;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    DateTime now = DateTime.Now;

                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", nsmgr).InnerText = now.ToString("s");
                    // The login task runs this program itself, not the shim.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsmgr).InnerText = "\"" + ConfigScheduledTaskPath + "\"";

                    doc.Save(tempLoginXMLPath);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks the next weekday and a random hour for the standalone weekly task, with a 28-day
        /// end boundary. Friday moves ahead 3 days to Monday, Saturday moves 2 days to Monday, and
        /// every other day, Sunday included, moves one day ahead to the following day. Example: on
        /// Friday at 10:25:40, with a random hour of 14, the start is the next Monday at 14:25:40
        /// and the end is 28 days after that.
        /// </summary>
        private static void UpdateWeeklyXml()
        {
            try
            {
                File.Copy(XMLWeeklyPath, tempWeeklyXMLPath, true);
                if (File.Exists(tempWeeklyXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempWeeklyXMLPath);
                    XmlElement root = doc.DocumentElement;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    DateTime today = DateTime.Now;
                    DayOfWeek day = today.DayOfWeek;
                    DayOfWeek dayOfWeek = day;
                    int number = 1;
                    if (day == DayOfWeek.Friday)
                    {
                        number = 3;
                        dayOfWeek = System.DayOfWeek.Monday;
                    }
                    else if (day == DayOfWeek.Saturday)
                    {
                        number = 2;
                        dayOfWeek = System.DayOfWeek.Monday;
                    }
                    else
                    {
                        // For Sunday through Thursday this is 0..4 plus 1, so it never reaches
                        // past Friday (5).
                        dayOfWeek = (DayOfWeek)((int)day + 1);
                    }

                    Random rnd = new Random();
                    // Next(9, 18) returns 9..17, so the start hour falls between 09 and 17,
                    // inclusive.
                    int time = rnd.Next(9, 18);
                    // The minutes and seconds are carried over from the current time; only the
                    // hour is randomized.
                    DateTime startTime = new DateTime(today.Year, today.Month, today.Day, time, today.Minute, today.Second);
                    startTime = startTime.AddDays(number);
                    DateTime endTime = startTime.AddDays(28);

                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", nsmgr).InnerText = startTime.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", nsmgr).InnerText = startTime.ToString("s");
                    // EndBoundary is set only in this method; UpdateWeeklyXMLWithParam leaves the
                    // template's value unchanged.
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:EndBoundary", nsmgr).InnerText = endTime.ToString("s");

                    var schedByWeek = root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", nsmgr);
                    var daysChild = schedByWeek.FirstChild;
                    var newElement = doc.CreateElement(dayOfWeek.ToString(), @"http://schemas.microsoft.com/windows/2004/02/mit/task");

                    daysChild.RemoveAll();
                    daysChild.AppendChild(newElement);
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsmgr).InnerText = "\"" + TVSUShimPath + "\"";

                    doc.Save(tempWeeklyXMLPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the user-logon template: the registration date becomes now, and the action becomes
        /// the quoted shim path. No trigger fields are changed.
        /// </summary>
        private static void UpdateUserLogOnXml()
        {
            try
            {
                File.Copy(XMLUserLogOnPath, tempUserLogOnXMLPath, true);
                if (File.Exists(tempUserLogOnXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempUserLogOnXMLPath);
                    XmlElement root = doc.DocumentElement;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    DateTime now = DateTime.Now;

                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", nsmgr).InnerText = now.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsmgr).InnerText = "\"" + TVSUShimPath + "\"";

                    doc.Save(tempUserLogOnXMLPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers the main task from the monthly template filled in by UpdateXML, forcing an
        /// overwrite with /F.
        /// </summary>
        private static void CreateScheduler(string time, string dayNumber, string parameter)
        {
            UpdateXML(time, dayNumber, parameter);

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create" + " /TN " + "\"TELREVEX\\TVSUUpdateTask\"" + " /XML " + "\"" + tempXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Replaces the main task with a weekly one. The XML is prepared first, then the existing
        /// task is deleted, then the new one is created. Both schtasks calls reuse one
        /// ProcessStartInfo and Process; Close releases the first run so the same object can start
        /// the second.
        /// </summary>
        private static void UpdateWeeklyScheduler(string time, string dayNumber, string parameter)
        {
            UpdateWeeklyXMLWithParam(time, dayNumber, parameter);

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();

            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create" + " /TN " + "\"TELREVEX\\TVSUUpdateTask\"" + " /XML " + "\"" + tempWeeklyXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Replaces the main task with a monthly one. UpdateXML has no catch of its own, so if the
        /// template cannot be filled in, the exception leaves here before the delete. The existing
        /// task then stays registered.
        /// </summary>
        private static void UpdateScheduler(string time, string dayNumber, string parameter)
        {
            UpdateXML(time, dayNumber, parameter);

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();

            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/Create" + " /TN " + "\"TELREVEX\\TVSUUpdateTask\"" + " /XML " + "\"" + tempXMLPath + "\"" + " /F";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Deletes all four TELREVEX tasks one after another, using one shared ProcessStartInfo
        /// whose Arguments is changed before each new Process. A task that does not exist only
        /// makes that schtasks run fail; the remaining deletions still run, because exit codes are
        /// not checked.
        /// </summary>
        private static void DeleteScheduler()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();

            Process processLogin = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask_Login\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            processLogin.StartInfo = processStartInfo;
            processLogin.Start();
            processLogin.WaitForExit();
            processLogin.Close();

            Process processWeekly = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask_Weekly\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            processWeekly.StartInfo = processStartInfo;
            processWeekly.Start();
            processWeekly.WaitForExit();
            processWeekly.Close();
            
            Process processUserLogOn = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask_UserLogOn\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            processUserLogOn.StartInfo = processStartInfo;
            processUserLogOn.Start();
            processUserLogOn.WaitForExit();
            processUserLogOn.Close();
        }

        /// <summary>
        /// Disables only the main task; the login, weekly and user-logon tasks are left as they
        /// are.
        /// </summary>
        private static void DisableScheduleTask()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/change /tn \"TELREVEX\\TVSUUpdateTask\" /disable";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Re-enables only the main task, the counterpart of DisableScheduleTask.
        /// </summary>
        private static void EnableScheduleTask()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/change /tn \"TELREVEX\\TVSUUpdateTask\" /enable";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Removes only the login task; the other three tasks remain.
        /// </summary>
        private static void DeleteLoginOnlyScheduler()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            Process process = new Process();
            processStartInfo.FileName = strScheduleTaskExePath;
            processStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask_Login\" /f";
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// Fills the monthly template. dayNumber is written unchanged as the text of the Day node
        /// under DaysOfMonth, so no range check happens here. Unlike the other template methods, it
        /// has no try/catch, so its exceptions reach the caller.
        /// </summary>
        private static void UpdateXML(string time, string dayNumber, string parameter)
        {
            File.Copy(XMLPath, tempXMLPath, true);
            if (File.Exists(tempXMLPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(tempXMLPath);
                XmlElement root = doc.DocumentElement;
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == "Signature")
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
                root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", nsmgr).InnerText = time;
                root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", nsmgr).InnerText = time;
                // This path needs a ScheduleByMonth trigger in the template. If the node is
                // missing, SelectSingleNode returns null and the assignment throws.
                root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByMonth//ns:DaysOfMonth//ns:Day", nsmgr).InnerText = dayNumber;
                root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsmgr).InnerText = "\"" + TVSUShimPath + "\"";
                root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", nsmgr).InnerText = parameter;
                doc.Save(tempXMLPath);
            }
        }

        /// <summary>
        /// Computes the shared program-data folder once and caches it in appDataFoler; later calls
        /// return the cached value. The path is built from the ALLUSERSPROFILE environment
        /// variable, and the CommonApplicationData lookup is reached only if that combined path is
        /// empty.
        /// </summary>
        private static string GetAppDataFolder()
        {
            if (appDataFoler != null && appDataFoler != string.Empty)
            {
                return appDataFoler;
            }

            appDataFoler = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SystemUpdate\sessionSE\");
            if (appDataFoler != string.Empty)
            {
                return appDataFoler;
            }

            appDataFoler = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\sessionSE\");

            return appDataFoler;
        }

        /// <summary>
        /// Read once when the class is initialized. Every path below is plain string concatenation,
        /// so the InstallationDir value must end with a directory separator: for example, "C:\X\" +
        /// "tvsuShim.exe" gives "C:\X\tvsuShim.exe".
        /// </summary>
        private static string TVSUInsallDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();

        private static string XMLPath = TVSUInsallDir + "TVSUUpdateTask.xml";
        private static string XMLLoginPath = TVSUInsallDir + "TVSUUpdateTask_Login.xml";
        private static string XMLWeeklyPath = TVSUInsallDir + "TVSUUpdateTask_Weekly.xml";
        private static string XMLUserLogOnPath = TVSUInsallDir + "TVSUUpdateTask_UserLogOn.xml";
        /// <summary>
        /// The temp copies sit next to the templates in the install directory, so the process needs
        /// write access there.
        /// </summary>
        private static string tempXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask.xml";
        private static string tempLoginXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_Login.xml";
        private static string tempWeeklyXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_Weekly.xml";
        private static string tempUserLogOnXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_UserLogOn.xml";
        private static string TVSUShimPath = TVSUInsallDir + "tvsuShim.exe";
        private static string ConfigScheduledTaskPath = TVSUInsallDir + "ConfigScheduledTask.exe";

        /// <summary>
        /// These four fields only carry command-line values from Execute to the scheduler methods.
        /// </summary>
        private static string strDay = string.Empty;
        private static string strTime = string.Empty;
        private static string strFrequency = string.Empty;
        private static string strParameter = string.Empty;
        /// <summary>
        /// Cache for GetAppDataFolder; an empty or null value means it has not been computed yet.
        /// </summary>
        private static string appDataFoler = string.Empty;

        /// <summary>
        /// schtasks.exe is called by its full path in the System folder, not found through PATH.
        /// </summary>
        private static string strScheduleTaskExePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "schtasks.exe");
    }
}
