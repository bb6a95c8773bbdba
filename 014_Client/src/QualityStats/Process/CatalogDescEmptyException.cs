using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The catalog descriptor is empty.
    /// </summary>
    public class CatalogDescEmptyException : Exception
    {
        public CatalogDescEmptyException()
            : base("The catalog descriptor is empty.")
        {
        }

        public CatalogDescEmptyException(string message)
            : base(message)
        {
        }
    }
}
