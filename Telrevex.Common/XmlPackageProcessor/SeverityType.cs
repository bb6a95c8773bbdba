namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Severity type of the package, which denotes its importance. 
    /// </summary>
    public enum SeverityType
    {
        /// <summary>
        /// Critical
        /// </summary>
        Critical = 1,

        /// <summary>
        /// Recommended
        /// </summary>
        Recommended = 2,

        /// <summary>
        /// Optional
        /// </summary>
        Optional = 3,

        /// <summary>
        /// Extra
        /// </summary>
        Extra = 9,

        /// <summary>
        /// Default
        /// </summary>
        Default = 0,

        /// <summary>
        /// Offer
        /// </summary>
        Offer = 10,
        CRITICAL = Critical,
        RECOMMENDED = Recommended,
        OPTIONAL = Optional,
        OFFER = Offer,
        OBSOLESCENT = Extra,
        ON_EXIT_WINDOW_SHUTDOWN = 11,
        Url = 12,
        DO_NOT_INSTALL = 13
    }
}
