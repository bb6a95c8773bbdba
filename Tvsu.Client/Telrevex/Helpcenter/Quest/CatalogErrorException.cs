using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The update catalog is not valid.
    /// </summary>
    public class CatalogErrorException : Exception
    {
        public CatalogErrorException()
            : base("The update catalog is not valid.")
        {
        }

        public CatalogErrorException(string message)
            : base(message)
        {
        }
    }
}
