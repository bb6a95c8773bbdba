namespace Telrevex.DataTypes
{
    using System;

    /// <summary>
    /// Types of exceptions
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Exception type
        /// </summary>
        Exception,
        /// <summary>
        /// Result type
        /// </summary>
        Result,
        STRING = Result
    }
}
