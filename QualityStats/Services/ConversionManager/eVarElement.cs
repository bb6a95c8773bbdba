namespace QualityStats.Services.ConversionManager
{
    /// <summary>
    /// An eVar of an event, named by its number in the conversion table.
    /// </summary>
    public class eVarElement
    {
        public int Number { get; set; }
    }
}
