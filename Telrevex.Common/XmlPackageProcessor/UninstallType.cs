namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The method to uninstall a package
    /// </summary>
    public enum UninstallType
    {
        /// <summary>
        /// Inf
        /// </summary>
        inf = 0,

        /// <summary>
        /// Arp
        /// </summary>
        arp = 1,

        /// <summary>
        /// Cmd
        /// </summary>
        cmd = 2,

        /// <summary>
        /// Plug and play uninstall by PnP ID (same as inf).
        /// </summary>
        pnp = inf
    }
}
