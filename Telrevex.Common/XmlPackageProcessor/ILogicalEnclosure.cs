/*
 * An element that holds a settable list of rules.
 */
namespace Telrevex.XmlPackageProcessor
{
    public interface ILogicalEnclosure
    {
        RuleList Rules { get; set; }
    }
}
