namespace QualityStats.Services.ConversionManager
{
    internal interface IConversionManager
    {
    }
}
