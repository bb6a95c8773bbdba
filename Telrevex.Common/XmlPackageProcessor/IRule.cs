namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Rules interface
    /// </summary>
    public interface IRule : IElement
    {
        /// <summary>
        /// Rule type
        /// </summary>
        RuleType RuleType { get; }
    }
}
