/*
 * Serializable result types that report an outcome: the base type carries a success flag and a
 * path, and the derived types add folder listings, file details or a download size. Every field
 * starts with a non-null default of false, an empty string, 0 or an empty array. Consumers can use
 * a fresh instance without null checks unless a setter stores null.
 */
using System;

namespace UNCRemoting
{
    [Serializable]
    public class GeneralStatus
    {
        private bool isSuccess = false;
        public bool IsSuccess
        {
            get
            {
                return isSuccess;
            }
            set
            {
                isSuccess = value;
            }
        }
        private string path = string.Empty;
        public string Path
        {
            get 
            { 
                return path; 
            }
            set 
            { 
                path = value;
            }
        }
    }
    /// <summary>
    /// Lists entries under Path, kept as two separate arrays of file names and folder names.
    /// </summary>
    [Serializable]
    public class FileOrFolderStatus : GeneralStatus
    {
        /// <summary>
        /// Starts as an empty array rather than null, so a status with no listing can still be
        /// iterated.
        /// </summary>
        private string[] files = new string[0];
        public string[] Files
        {
            get 
            { 
                return files; 
            }
            set 
            { 
                files = value; 
            }
        }
        private string[] folders = new string[0];
        public string[] Folders
        {
            get 
            { 
                return folders; 
            }
            set 
            { 
                folders = value; 
            }
        }
    }
    /// <summary>
    /// Carries the metadata for one file: full name, short name, extension and size.
    /// </summary>
    [Serializable]
    public class FileStatus : GeneralStatus
    {
        private string fullName = string.Empty;
        private string fileShortName = string.Empty;
        private string extension = string.Empty;
        /// <summary>
        /// The size is a long, so files above 2 GB fit, and it stays 0 until it is set.
        /// </summary>
        private long fileSize = 0;
        public string Extension
        {
            get 
            { 
                return extension; 
            }
            set 
            { 
                extension = value; 
            }
        }

        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }
        public string FullName
        {
            get 
            { 
                return fullName; 
            }
            set 
            { 
                fullName = value;
            }
        }
        public string FileShortName
        {
            get
            {
                return fileShortName;
            }
            set
            {
                fileShortName = value;
            }
        }
    }

    /// <summary>
    /// Reports how much was downloaded, storing the private size field behind the DownloadSize
    /// property.
    /// </summary>
    [Serializable]
    public class DownloadStatus : GeneralStatus
    {
        private long size = 0;
        public long DownloadSize
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
    }
}
