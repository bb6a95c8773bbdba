namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Install type of the Package
    /// </summary>
    public enum InstallType
    {
        /// <summary>
        /// Install the package using INF
        /// </summary>
        inf = 0,

        /// <summary>
        /// Install the package using a Shell file.
        /// </summary>
        shell,

        /// <summary>
        /// Install the package using a Command file.
        /// </summary>
        cmd,

        /// <summary>
        /// Plug and play install through INF commands (same as inf).
        /// </summary>
        pnp = inf,
        INF = inf,
        SETUP_INSTALLER_TYPE = inf,
        /// <summary>
        /// No install type yet: what 014's install commands hold until the package's type is set.
        /// </summary>
        INSTALL_SUCCESSFUL = 3,
        SHELL_INSTALLER_TYPE = shell,
        CMD_INSTALLER_TYPE = cmd
    }
}
