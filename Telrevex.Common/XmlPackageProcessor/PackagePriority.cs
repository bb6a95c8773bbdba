namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The priority of the package
    /// </summary>
    public enum PackagePriority
    {
        /// <summary>
        /// Highest
        /// </summary>
        Highest = 1,

        /// <summary>
        /// High
        /// </summary>
        High,

        /// <summary>
        /// Med
        /// </summary>
        Middle,

        /// <summary>
        /// Low
        /// </summary>
        Low,

        /// <summary>
        /// Lowest
        /// </summary>
        Lowest
    }
}
