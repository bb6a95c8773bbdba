using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The catalog descriptor is empty.
    /// </summary>
    public class CatalogDescEmptyException : Exception
    {
        public CatalogDescEmptyException(string message)
            : base(message)
        {
        }
    }
}
