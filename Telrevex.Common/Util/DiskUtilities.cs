/*
 * Static helpers for disk work. They cover free-space lookup through WMI, file and folder deletion
 * that tries a native call first and falls back to System.IO, file copying, and creating a folder
 * with an explicit ACL. Files are deleted with kernel32 DeleteFile and then File.Delete; folders
 * with shell32 SHFileOperation and then Directory.Delete. Both report 0 for success and 1 for
 * failure, and the AsUser wrappers turn that into a bool. The shell structure and enum
 * declarations must keep their field order and sizes for marshalling.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Management;

namespace Telrevex.Util
{
	/// <summary>
	/// Utilities class for handling disk operations.
	/// </summary>
	public class DiskUtilities
	{
		#region Managment Scope constants
        /// <summary>
        /// WMI class queried by AvailableDiskSpace; NAME and FREE_SPACE are the properties read
        /// from each instance.
        /// </summary>
        private const string SCOPE = "Win32_LogicalDisk";
		private const string NAME = "Name";
		private const string FREE_SPACE = "FreeSpace";
		#endregion
		#region Action constants for ExecuteTask method
		private const string ACTION_PARAM = " /execute ";
		private const string DIRECTORY_PARAM = " /directory ";
		private const string INSTALL_TYPE_PARAM = " /type COMMAND ";
		private const string ARGS_PARAM = " /arguments ";
		private const string HIDE_WINDOW = " /hide";
		#endregion
		#region SH File Operation
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int SHFileOperation([In] ref  SHFILEOPSTRUCT lpFileOp);

		/// <summary>
		/// Backed by ushort to match the 16-bit native flags field; values combine with |.
		/// </summary>
		[FlagsAttribute]
		public enum FILEOP_FLAGS : ushort
		{
			FOF_MULTIDESTFILES = 0x0001,
			FOF_CONFIRMMOUSE = 0x0002,
			FOF_SILENT = 0x0004,  // don’t create progress/report
			FOF_RENAMEONCOLLISION = 0x0008,
			FOF_NOCONFIRMATION = 0x0010,  // Don’t prompt the user.
			FOF_WANTMAPPINGHANDLE = 0x0020, // Fill in SHFILEOPSTRUCT.hNameMappings
			// Must be freed using SHFreeNameMappings
			FOF_ALLOWUNDO = 0x0040,
			FOF_FILESONLY = 0x0080,  // on *.*, do only files
			FOF_SIMPLEPROGRESS = 0x0100,  // means don’t show names of files
			FOF_NOCONFIRMMKDIR = 0x0200,  // don’t confirm making any needed dirs
			FOF_NOERRORUI = 0x0400,  // don’t put up error UI
			FOF_NOCOPYSECURITYATTRIBS = 0x0800,  // dont copy NT file Security Attributes
			FOF_NORECURSION = 0x1000,  // don’t recurse into directories.
			FOF_NO_CONNECTED_ELEMENTS = 0x2000,  // don’t operate on connected elements.
			FOF_WANTNUKEWARNING = 0x4000,  // during delete operation, 
			// warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
			FOF_NORECURSEREPARSE = 0x8000 // treat reparse points as objects, not containers
		}


		public enum FileFuncFlags : uint
		{
			FO_MOVE = 0x0001,
			FO_COPY = 0x0002,
			FO_DELETE = 0x0003,
			FO_RENAME = 0x0004,
		}

		/// <summary>
		/// Sequential layout makes the fields marshal in the native order, and strings are passed
		/// as UTF-16 pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT
		{

			public IntPtr hwnd;
			public FileFuncFlags wFunc;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pFrom;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pTo;
			public FILEOP_FLAGS fFlags;
			[MarshalAs(UnmanagedType.Bool)]
			public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszProgressTitle;
		}
		#endregion

        /// <summary>
        /// SetLastError is on, and on failure this returns false instead of throwing, which lets
        /// DeleteFileLongPath try a second method.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool DeleteFile(string path);

        /// <summary>
        /// The private constructor keeps this class static-only.
        /// </summary>
        private DiskUtilities()
        {
        }

		/// <summary>
		/// Returns 0 both when the drive is not found and when WMI fails. The drive is matched
		/// case-insensitively against Name, so "c:" matches "C:". FreeSpace comes back as a boxed
		/// ulong, so it must be unboxed as ulong before converting; casting the object straight to
		/// long would throw InvalidCastException.
		/// </summary>
		public static long AvailableDiskSpace(string drive)
		{	
			long freeSpace = 0;			

			try
			{
				// Set a classpath
				ManagementClass logicalDisks = new ManagementClass(SCOPE);
                foreach (ManagementObject mo in logicalDisks.GetInstances())
				{
					string caption = mo.GetPropertyValue(NAME) as string;
					if (StringUtilities.Compare(drive, caption, true))
					{
                        freeSpace = (long)(ulong)mo.GetPropertyValue(FREE_SPACE);
						break;
					}
				}
			}
			catch(Exception e)
			{	
				Console.WriteLine("An exception ocurred while getting the available disk space. Error-> " + e.Message);
			}
			return freeSpace;			
		}

        /// <summary>
        /// The native DeleteFile runs first. Only if it returns false and the file still exists is
        /// File.Delete tried. The result is 0 when the native call works, when the file is already
        /// gone, or when the fallback works, and 1 only when an exception occurs.
        /// </summary>
        public static int DeleteFileLongPath(string filePath)
        {
            try
            {
                if (!DiskUtilities.DeleteFile(filePath))
                {
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("An exception ocurred while trying to delete a file using old method Error code-> " + e);
                            return 1;
                        }
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("An exception ocurred while trying to delete a file using new method Error code-> " + e);
                return 1;
            }
        }

        /// <summary>
        /// An existing destination is overwritten. The result of deleting the source is ignored, so
        /// 0 only means the copy succeeded.
        /// </summary>
        public static int CopyFile(string strSource, string strDest, bool bDeleteSource)
        {
            try
            {
                File.Copy(strSource, strDest, true);
                if (bDeleteSource == true)
                    DeleteFileLongPath(strSource);
                return 0;
            }
            catch (Exception e)
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns 1 when the directory does not exist at the start. pFrom is a list of paths ended
        /// by a double null, so nulls are appended to the single path. The flags suppress progress,
        /// confirmation and error dialogs. A nonzero shell result or an exception triggers a
        /// recursive Directory.Delete if the folder still exists. If the shell failed but the
        /// folder is already gone, the nonzero code is returned.
        /// </summary>
        public static int DeleteDirectory(string directoryPath)
		{
            int iReturnCode = 1;

            if (Directory.Exists(directoryPath))
            {
                try
                {
                    SHFILEOPSTRUCT shFile = new SHFILEOPSTRUCT();
                    shFile.hwnd = IntPtr.Zero;
                    shFile.wFunc = FileFuncFlags.FO_DELETE;
                    shFile.pFrom = directoryPath + "\0\0";
                    shFile.pTo = null;
                    shFile.fFlags = FILEOP_FLAGS.FOF_SILENT | FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_NOCONFIRMMKDIR | FILEOP_FLAGS.FOF_NOERRORUI;

                    iReturnCode = SHFileOperation(ref shFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An exception ocurred while trying to delete a directory using new method Error-> " + ex.Message);
                    iReturnCode = 1;
                }

                if (iReturnCode != 0)
                {
                    if (Directory.Exists(directoryPath))
                    {
                        try
                        {
                            Directory.Delete(directoryPath, true);
                            iReturnCode = 0;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("An exception ocurred while trying to delete a directory using old method Error-> " + e.Message);
                            iReturnCode = 1;
                        }
                    }
                }
            }
            return iReturnCode;
		}

        /// <summary>
        /// Same construction as DirPrivilege.CreateSecureFolder, with inheritance from the parent
        /// blocked. The differences are that everyone gets full control and the owner is left
        /// unchanged.
        /// </summary>
        public static void CreateFolderAsUser(string dir)
        {
            System.Security.AccessControl.DirectorySecurity directorySecurity = new System.Security.AccessControl.DirectorySecurity();
            directorySecurity.SetAccessRuleProtection(true, false);

            var administrators = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null);
            directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(administrators, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));

            var localSystem = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null);
            directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(localSystem, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));

            var everyone = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(everyone, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));

            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            if (dirInfo.Parent != null && dirInfo.Parent.FullName != null
            && !Directory.Exists(dirInfo.Parent.FullName))
                Directory.CreateDirectory(dirInfo.Parent.FullName);
            // 对于文件名超长的文件夹，dirInfo.FullName 无法获得正确的文件夹名
            Directory.CreateDirectory(dir, directorySecurity);
        }

        public static void LockFile(string fileName)
        {
        }

        public static void UnlockFile(string fileName)
        {
        }

        /// <summary>
        /// Deletes a file made for the user session (e.g. a download's temp copy); true when it is gone.
        /// </summary>
        public static bool DelteFileAsUser(string filePath)
        {
            try
            {
                // Attributes such as read-only are cleared first so the delete can succeed. If
                // that step throws, false is returned without trying to delete. A missing file
                // goes straight to DeleteFileLongPath, which returns 0, so the result is true.
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return DeleteFileLongPath(filePath) == 0;
        }

        /// <summary>
        /// Deletes a folder made with CreateFolderAsUser and its content; true when it is gone.
        /// </summary>
        public static bool DeleteFolderAsUser(string folderPath)
        {
            // True when the delete reports 0 or the folder no longer exists. A folder that was
            // never there therefore counts as deleted, even though DeleteDirectory returns 1 for
            // it.
            return DeleteDirectory(folderPath) == 0 || !Directory.Exists(folderPath);
        }

		/// <summary>
		/// Prints the free bytes on drive C:, or 0 if the lookup fails.
		/// </summary>
		public static void Main()
		{
			Console.WriteLine(AvailableDiskSpace("c:"));
		}
	}
}
