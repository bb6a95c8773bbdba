using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The update catalog could not be downloaded.
    /// </summary>
    public class CatalogNotFoundException : Exception
    {
        public CatalogNotFoundException(string message)
            : base(message)
        {
        }
    }
}
