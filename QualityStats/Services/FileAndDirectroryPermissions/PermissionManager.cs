using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace QualityStats.Services.FileAndDirectroryPermissions
{
    /// <summary>
    /// Both methods add an allow rule for the built-in Users group to the existing access list and
    /// then write it back, so rules already present are kept.
    /// </summary>
    static class PermissionManager
    {
        /// <summary>
        /// Sets file permission so all users have acess to the file
        /// </summary>
        /// <param name="targetFile">Target File Path</param>
        public static void SetFileModifyByAll(string targetFile)
        {
            // Get a FileSecurity object that represents the current security settings
            FileSecurity fileSecurity = File.GetAccessControl(targetFile);

            //Well Known SID for Users
            SecurityIdentifier usersIdentity = new SecurityIdentifier("S-1-5-32-545");

            // Set Modify Rule for All Users
            fileSecurity.AddAccessRule(new FileSystemAccessRule(usersIdentity, FileSystemRights.Modify, AccessControlType.Allow));

            // Update Access
            File.SetAccessControl(targetFile, fileSecurity);
        }

        /// <summary>
        /// Sets directory listing and file viewing permissions so all users have access to the files
        /// </summary>
        /// <param name="targetDirectory">Target Directory Path</param>
        public static void  SetDirectoryModifyByAll(string targetDirectory)
        {
            // The rule added below uses InheritOnly with container and object inheritance, so it
            // reaches files and subfolders created beneath this directory but is not applied to
            // the directory itself.
            DirectoryInfo dInfo = new DirectoryInfo(targetDirectory);
            
            // Get a DirectorySecurity object that represents the current security settings
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            
            //Well Known SID for Users
            SecurityIdentifier usersIdentity = new SecurityIdentifier("S-1-5-32-545");

            // Create Applicable rights and inheritance for the chosen security group  
            dSecurity.AddAccessRule(new FileSystemAccessRule(usersIdentity, FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | 
                FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
                FileSystemRights.Delete| FileSystemRights.ReadPermissions, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly, AccessControlType.Allow));

            // Update Access
            dInfo.SetAccessControl(dSecurity);
        }
    }
}
