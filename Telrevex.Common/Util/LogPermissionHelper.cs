/*
 * Ensures the shared logs folder under the common application data directory has the restricted
 * owner and ACL enforced by DirPrivilege.CheckDirectoryPermission, and reports whether that
 * succeeded. The check may delete and recreate the folder, and any exception it throws becomes
 * false.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telrevex.Util
{
    public class LogPermissionHelper
    {
        /// <summary>
        /// 检查 Logs 文件夹的权限是否正确，返回值表示该目录是否能写 
        /// </summary>
        /// <returns></returns>
        public static bool CheckLogFolderPermission()
        {
            bool isValidDir = false;
            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\logs");
            try
            {
                DirPrivilege.CheckDirectoryPermission(logDir);
                isValidDir = true;
            }
            catch(Exception)
            {
            }
            return isValidDir;
        }
    }
}
