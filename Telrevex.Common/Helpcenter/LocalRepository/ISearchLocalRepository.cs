using System;

namespace Telrevex.Helpcenter.LocalRepository
{
    /// <summary>
    /// This delegate will be called once a folder is found.
    /// </summary>
    /// <param name="folderName"></param>
    public delegate void searchingFolderDelegate(String folderName);
}
