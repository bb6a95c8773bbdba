namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The type of packages.
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// Others
        /// </summary>
        Others = 0,

        /// <summary>
        /// Application
        /// </summary>
        Application = 1,

        /// <summary>
        /// Driver
        /// </summary>
        Driver = 2,

        /// <summary>
        /// Bios
        /// </summary>
        Bios = 3,

        /// <summary>
        /// FirmWare
        /// </summary>
        FirmWare = 4,
        BIOS = Bios,
        FW = FirmWare,
        driver = Driver
    }
}
