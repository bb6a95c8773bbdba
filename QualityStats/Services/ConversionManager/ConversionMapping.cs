namespace QualityStats.Services.ConversionManager
{
    /// <summary>
    /// One row of a conversion table: an id and its friendly name.
    /// </summary>
    internal sealed class ConversionMapping
    {
        public ConversionMapping(int id, string friendlyName)
            : this(id.ToString(), friendlyName)
        {
        }

        public ConversionMapping(string id, string friendlyName)
        {
            Id = id;
            FriendlyName = friendlyName;
        }

        public string Id { get; private set; }

        public string FriendlyName { get; private set; }
    }
}
