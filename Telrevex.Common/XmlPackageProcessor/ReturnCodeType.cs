namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Return code type
    /// </summary>
    public enum ReturnCodeType
    {
        /// <summary>
        /// Null
        /// </summary>
        nulltype = 0,
        /// <summary>
        /// RC
        /// </summary>
        rc = 1,
        /// <summary>
        /// RCFailure
        /// </summary>
        rcfailure = 2,
        RC = rc,
        RCCODE = rc,
        RETURNCODE = rc,
        RCfailure = rcfailure,
        RCFAILURE = rcfailure,
        RETURNFAILURE = rcfailure
    }
}
