namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Represent the crc value and file size exist type.
    /// </summary>
    public enum RMLicenseCRCSizeType
    {
        /// <summary>
        /// CRC and Size element exist
        /// </summary>
        Exist = 0,

        /// <summary>
        /// No CRC and Size
        /// </summary>
        None,

        /// <summary>
        /// only CRC exist
        /// </summary>
        CRCExist,

        /// <summary>
        /// only Size exist
        /// </summary>
        SizeExist
    }
}
