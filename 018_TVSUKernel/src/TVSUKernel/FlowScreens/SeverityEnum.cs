using Telrevex.XmlPackageProcessor;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The package severities as the pick list sorts them into its tabs (the values of the descriptor's severity).
    /// </summary>
    public enum SeverityEnum
    {
        CRITICAL = SeverityType.Critical,
        RECOMMENDED = SeverityType.Recommended,
        OPTIONAL = SeverityType.Optional,
        /// <summary>Extra packages: shown in the pick list with the optional ones</summary>
        OBSOLESCENT = SeverityType.Extra,
        OFFER = SeverityType.Offer
    }
}
