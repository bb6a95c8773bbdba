namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Specifies the reboot type.
    /// </summary>
    public enum RebootType
    {
        /// <summary>
        /// Use default type. Currently it's reboot none.
        /// </summary>
        Default = 0,

        /// <summary>
        /// A reboot would be forced.
        /// </summary>
        RebootForced = 1,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved = 2,

        /// <summary>
        /// Reboot required.
        /// </summary>
        RebootRequired = 3,

        /// <summary>
        /// A reboot/shut down is required.
        /// </summary>
        Shutdown = 4,

        /// <summary>
        /// A reboot would be triggered after installing something.
        /// </summary>
        RebootDelayed = 5
    }
}
