/*
 * Makes sure a directory is owned and writable only by the administrators and local system
 * accounts, repairing or recreating it when it is not. Both public check methods start with
 * ValidateDirPermission. On failure CheckDirectoryPermission takes ownership, grants delete rights
 * through icacls, removes the tree and rebuilds it with CreateSecureFolder.
 * CheckDirectoryPermissionWithReset instead keeps the contents and rewrites the owner and ACL in
 * place. Ownership is taken recursively through the .NET ACL API while the take-ownership
 * privilege is enabled, and the other changes run icacls.exe or cmd.exe through ExecuteCommand.
 * Most helpers throw on failure rather than returning false, so callers must expect exceptions.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.Linq;
using Common.telrevex_util;

namespace Telrevex.Util
{
    public class DirPrivilege
    {
        /// <summary>
        /// This privilege name is handed to ProcPrivilegeHelper and is enabled only while
        /// TakeOwnership runs.
        /// </summary>
        const String SeTakeOwnershipName = "SeTakeOwnershipPrivilege";

        private static readonly IdentityReference SystemSid =
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        private static readonly IdentityReference AdminSid =
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        private static readonly IdentityReference EveryoneSid =
            new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        /// <summary>
        /// Any rule holding at least one of these bits counts as modify access in
        /// ValidateDirPermission. Read-only rights such as ReadAndExecute contain none of them.
        /// </summary>
        private const FileSystemRights ModifyPermission = FileSystemRights.WriteData
                                                          | FileSystemRights.AppendData
                                                          | FileSystemRights.WriteExtendedAttributes
                                                          | FileSystemRights.WriteAttributes
                                                          | FileSystemRights.Delete
                                                          | FileSystemRights.ChangePermissions
                                                          | FileSystemRights.TakeOwnership;

        /// <summary>
        /// A valid existing directory is left alone. An invalid one is deleted only after ownership
        /// and the delete grant succeed, and CreateSecureFolder then runs in every other case,
        /// including when the directory was absent. Because both helpers throw instead of returning
        /// false, an invalid directory is in practice either deleted or an exception escapes.
        /// </summary>
        public static void CheckDirectoryPermission(string dir)
        {
            var exists = Directory.Exists(dir);
            if (exists && ValidateDirPermission(dir)) return;
            if (exists && TakeOwnership(dir) && GrantDeletePermission(dir))
                Directory.Delete(dir, true);
            CreateSecureFolder(dir);
        }

        /// <summary>
        /// Unlike CheckDirectoryPermission, the contents are kept. The &amp;&amp; chain stops at
        /// the first false, and the owner is set only after all three permission steps succeed.
        /// </summary>
        public static void CheckDirectoryPermissionWithReset(string dir)
        {
            var exists = Directory.Exists(dir);
            if (exists && ValidateDirPermission(dir))
                return;
            if (exists)
            {
                var permissionSet = TakeOwnership(dir) && ResetDirectoryPermission(dir) && SetDirPermission(dir);
                var ownerSet = permissionSet && SetDirectoryOwner(dir);
            }
            else
                CreateSecureFolder(dir);
        }

        /// <summary>
        /// retCode receives cmd's exit code. Reparse-point subdirectories are first removed in
        /// managed code. Then cmd's del is asked to delete, recursively and quietly, entries
        /// carrying the reparse-point attribute (/A:L) under the directory.
        /// </summary>
        public static bool CleanPossibleSymLink(string dir, ref int retCode)
        {
            string OurDir = dir.TrimEnd('\\');
            CleanFolderSymlink(OurDir);
            var cmdPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
            var cmdArguments = "/C del \"" + OurDir + "\" /S /Q /A:L";
            return ExecuteCommand(cmdPath, cmdArguments, ref retCode);
        }

        public static void CleanFolderSymlink(string dir)
        {
            // link to dir
            var dirs = Directory.GetDirectories(dir);
            foreach(var d in dirs)
            {
                var info = new DirectoryInfo(d);
                // directory is a symlink
                if((info.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    try
                    {
                        Directory.Delete(d, true);
                    }
                    catch(Exception)
                    {
                    }
                    continue;
                }
                // dig deeper
                CleanFolderSymlink(d);
            }
        }

        /// <summary>
        /// SetAccessRuleProtection(true, false) blocks inheritance from the parent and copies no
        /// inherited rules. The result is that only the three explicit rules apply: full control
        /// for administrators and system, read/execute for everyone, all inherited by subfolders
        /// and files. After creation the owner is changed through SetDirectoryOwner, which throws
        /// if icacls fails.
        /// </summary>
        static void CreateSecureFolder(string dir)
        {
            var DirSecurity = new DirectorySecurity();
            DirSecurity.SetAccessRuleProtection(true, false);

            var Administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            DirSecurity.AddAccessRule(new FileSystemAccessRule(Administrators, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

            var LocalSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            DirSecurity.AddAccessRule(new FileSystemAccessRule(LocalSystem, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

            var Everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            DirSecurity.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

            var dirInfo = new DirectoryInfo(dir);
            // The parent is created separately with a plain CreateDirectory, so it gets the
            // default inherited ACL rather than DirSecurity.
            if (dirInfo.Parent != null && dirInfo.Parent.FullName != null
            && !Directory.Exists(dirInfo.Parent.FullName))
                Directory.CreateDirectory(dirInfo.Parent.FullName);
            Directory.CreateDirectory(dir, DirSecurity);
            // 对于文件名超长的文件夹，dirInfo.FullName 无法获得正确的文件夹名

            SetDirectoryOwner(dir);
        }

        /// <summary>
        /// Enables the take-ownership privilege and gives a lambda that disables it to a
        /// DisposeAction held by a using block. It then makes the current Windows user the owner of
        /// the whole tree. It returns true or throws; it never returns false.
        /// </summary>
        static bool TakeOwnership(string folderFullPath)
        {
            ProcPrivilegeHelper.SetProcessPrivilege(SeTakeOwnershipName, true);
            using(new DisposeAction(() => ProcPrivilegeHelper.SetProcessPrivilege(SeTakeOwnershipName, false)))
            using(var currentIdentity = WindowsIdentity.GetCurrent())
            {
                if (TakeOwnership(folderFullPath, currentIdentity))
                    return true;
            }
            throw new Exception("Not able to TakeOwnership of folder: " + folderFullPath);
        }

        /// <summary>
        /// Recursive: sets the owner of the folder itself, then of each file, then recurses into
        /// each subfolder. Any stops at the first false, but TakeOwn throws instead of returning
        /// false, so a failure surfaces as an exception.
        /// </summary>
        static bool TakeOwnership(string folderFullPath, WindowsIdentity owner)
        {
            TakeOwn(folderFullPath, owner.User);

            if (Directory.EnumerateFiles(folderFullPath).Any(@file => !TakeOwn(@file, owner.User)))
                return false;

            if (Directory.EnumerateDirectories(folderFullPath).Any(dir => !TakeOwnership(dir, owner)))
                return false;

            return true;
        }

        /// <summary>
        /// Writes a fresh FileSecurity twice: first with only the owner, then with a full-control
        /// allow rule for that owner added. Any exception, including the null-owner check, is
        /// caught and replaced by a new exception that carries only the path.
        /// </summary>
        static bool TakeOwn(string fullPath, IdentityReference owner)
        {
            try
            {
                if (owner == null)
                    throw new Exception("owner cannot be null");
                var fileSec = new FileSecurity();
                fileSec.SetOwner(owner);
                File.SetAccessControl(fullPath, fileSec);

                fileSec.AddAccessRule(new FileSystemAccessRule(owner, FileSystemRights.FullControl,
                                                               AccessControlType.Allow));
                File.SetAccessControl(fullPath, fileSec);
                return true;
            }
            catch (Exception)
            {
            }
            throw new Exception("Not able to set owner for " + fullPath);
        }

        /// <summary>
        /// Runs the program with a hidden window and waits for it with no timeout. The exit code is
        /// copied to retCode, and true is returned only for exit code 0. If starting the process
        /// throws, retCode keeps the caller's value and false is returned; callers here pass
        /// Int32.MinValue.
        /// </summary>
        static bool ExecuteCommand(string cmd, string param, ref int retCode)
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = cmd;
                startInfo.Arguments = param;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit();
                retCode = process.ExitCode;
                if (process.ExitCode == 0)
                    return true;
                else 
                    return false;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The owner must be the system or administrators SID. Every explicit or inherited rule
        /// with any ModifyPermission bit must belong to one of those two, and at least one such
        /// rule must exist. Example: a rule giving everyone ReadAndExecute passes, while one giving
        /// everyone WriteData fails. Rule type is not checked, so a deny rule counts too. Any
        /// exception, such as for a missing directory, gives false.
        /// </summary>
        static bool ValidateDirPermission(string strDir)
        {
            try
            {
                var DirAccessControl = Directory.GetAccessControl(strDir);
                var owner = DirAccessControl.GetOwner(typeof(SecurityIdentifier));
                if (!Equals(SystemSid, owner) && !Equals(AdminSid, owner))
                    return false;
                var rules = DirAccessControl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                var hasModifyPermission = false;
                foreach (FileSystemAccessRule rule in rules)
                    if ((rule.FileSystemRights & ModifyPermission) != 0)
                    {
                        if (rule.IdentityReference != AdminSid && rule.IdentityReference != SystemSid)
                            return false;
                        hasModifyPermission = true;
                    }
                return hasModifyPermission;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// icacls switches: /T recurses, /C continues past errors, /L acts on links themselves and
        /// /Q suppresses success messages. The method returns true or throws with the exit code.
        /// </summary>
        static bool SetDirectoryOwner(string dir)
        {
            string OurDir = dir.TrimEnd('\\');
            var iccalsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"system32\icacls.exe");
            var iccalsParam = "\"" + OurDir + "\" /setowner *S-1-5-18 /T /C /L /Q";

            int retCode = Int32.MinValue;

            if (ExecuteCommand(iccalsPath, iccalsParam, ref retCode))
                return true;

            throw new Exception("Not able to SetDirectoryOwner, return code: " + retCode);
        }

        /// <summary>
        /// Grants delete (D) with object and container inheritance to the two listed SIDs, so the
        /// recursive Directory.Delete in CheckDirectoryPermission can remove the tree.
        /// </summary>
        static bool GrantDeletePermission(string folderFullPath)
        {
            string OurDir = folderFullPath.TrimEnd('\\');
            string iccalsPath = Path.Combine(Environment.SystemDirectory, @"icacls.exe");
            string iccalsParam = "\"" + OurDir + "\" /grant *S-1-5-32-544:(OI)(CI)D *S-1-5-18:(OI)(CI)D";
            int retCode = Int32.MinValue;

            if (ExecuteCommand(iccalsPath, iccalsParam, ref retCode))
                return true;
            throw new Exception("Not able to GrantDeletePermission, return code: " + retCode);
        }

        /// <summary>
        /// /reset replaces the ACLs across the tree with default inherited ones before
        /// SetDirPermission writes the explicit rules.
        /// </summary>
        static bool ResetDirectoryPermission(string dir)
        {
            string OurDir = dir.TrimEnd('\\');
            var iccalsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"icacls.exe");
            var iccalsParam = "\"" + OurDir + "\" /reset /T /C /L /Q";
            int retCode = Int32.MinValue;
            if (ExecuteCommand(iccalsPath, iccalsParam, ref retCode))
                return true;
            throw new Exception("Not able to ResetDirectoryPermission, return code: " + retCode);
        }

        /// <summary>
        /// /inheritance:r drops inherited entries from this directory. It then grants full control
        /// (F) to two SIDs and read/execute (RX) to two others, with (OI)(CI) so files and
        /// subfolders inherit them. There is no /T, so children get the rules only through that
        /// inheritance.
        /// </summary>
        static bool SetDirPermission(string dir)
        {
            string OurDir = dir.TrimEnd('\\');
            var iccalsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"icacls.exe");
            var iccalsParam = "\"" + OurDir + "\" /inheritance:r /grant *S-1-5-32-544:(OI)(CI)F *S-1-5-18:(OI)(CI)F *S-1-5-32-545:(OI)(CI)RX *S-1-1-0:(OI)(CI)RX /L /Q";

            var retCode = Int32.MinValue;
            if (ExecuteCommand(iccalsPath, iccalsParam, ref retCode))
                return true;
            throw new Exception("Not able to SetDirPermission, return code: " + retCode);
        }
    }
}
