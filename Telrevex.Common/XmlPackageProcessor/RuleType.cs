namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The type of the rule.
    /// Please refer to RuleList for the detail.
    /// </summary>
    public enum RuleType
    {
        /// <summary>
        /// Logical Enclosure
        /// </summary>
        LogicalEnclosure = 0,

        /// <summary>
        /// Method
        /// </summary>
        Method = 1,

        /// <summary>
        /// Rule holding several rules (same as LogicalEnclosure).
        /// </summary>
        Multiple = LogicalEnclosure
    }
}
