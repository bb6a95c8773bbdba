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
        RebootDelayed = 5,
        REBOOT_NO = Default,
        REBOOT_1 = RebootForced,
        REBOOT_3 = RebootRequired,
        REBOOT_4 = Shutdown,
        REBOOT_5 = RebootDelayed,
        FORCE = RebootForced,
        FORCED = RebootRequired,
        forcereboot = RebootForced,
        IMMEDIATE = Shutdown,
        /// <summary>
        /// An optional reboot, which 014's install summary counts with a required one; not a descriptor's reboot code.
        /// </summary>
        OPTIONAL = 6,
        REQUIRED = RebootRequired,
        REBOOT = RebootRequired,
        SHUTDOWN = Shutdown,
        SESSION_LOGOFF = RebootDelayed,
        REBOOTDELAYED = RebootDelayed
    }
}
