namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Define the key type of the registry
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// Possible flag value for the 
        /// RegisterSubKey and RegisterValueName in the Registry.
        /// </summary>
        REG_SZ = 0,

        /// <summary>
        /// Possible flag value for the 
        /// RegisterSubKey and RegisterValueName in the Registry.
        /// </summary>
        REG_BINARY,

        /// <summary>
        /// Possible flag value for the 
        /// RegisterSubKey and RegisterValueName in the Registry.
        /// </summary>
        REG_DWORD,
        
        /// <summary>
        /// Possible flag value for the 
        /// RegisterSubKey and RegisterValueName in the Registry.
        /// </summary>
        REG_EXPAND_SZ,

        REG_MULTI_SZ
    }
}
