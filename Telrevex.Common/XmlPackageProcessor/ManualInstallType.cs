namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Manual install type of the Package.
    /// </summary>
    public enum ManualInstallType
    {
        /// <summary>
        /// Use a Cmd shell to install the file
        /// </summary>
        cmd = 0,

        /// <summary>
        /// Use a Shell to install the file.
        /// </summary>
        shell,
        Exe = cmd,
        Shell = shell
    }
}
