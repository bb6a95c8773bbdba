namespace Telrevex.DataTypes
{
    /// <summary>
    /// Install type of the Package
    /// </summary>
    public enum InstallType
    {
        Install,
        ManualInstall,
        INSTALL = Install,
        MANUALINSTALL = ManualInstall
    }
}
