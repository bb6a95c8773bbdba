using System.Collections.Generic;

namespace QualityStats.Services.ConversionManager
{
    internal interface IConversionManager
    {
        string UnknownValue { get; }
        string IdToString(string tableName, int id);
        List<string> EvarstoString(string tableName, eVarElement[] eVars);
        bool ConversionFileLoaded { get; }
    }
}
