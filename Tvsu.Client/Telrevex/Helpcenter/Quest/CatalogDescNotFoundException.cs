using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The catalog descriptor could not be downloaded.
    /// </summary>
    public class CatalogDescNotFoundException : Exception
    {
        public CatalogDescNotFoundException(string message)
            : base(message)
        {
        }
    }
}
