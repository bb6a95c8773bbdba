namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The type of the version deteceted
    /// </summary>
    public enum DetectVersionType
    {
        /// <summary>
        /// Detected from the file
        /// </summary>
        File = 0,

        /// <summary>
        /// Detected from the Inf
        /// </summary>
        Inf,

        /// <summary>
        /// Detected from the registry
        /// </summary>
        Registry,

        /// <summary>
        /// Detected from the service name.
        /// No version is returned.
        /// </summary>
        ServiceName,
        DetectFileVersion = File,
        DetectInfVersion = Inf,
        DetectRegistryVersion = Registry,
        DetectServiceVersion = ServiceName
    }
}
