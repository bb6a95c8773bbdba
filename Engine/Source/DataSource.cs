/*
 * Looks up data providers by name, either one at a time or for a list of tables.
 */
using Parser.Util;

namespace Parser.Source
{
    internal interface DataSource
    {
        IProvider GetProvider(string name);
        List GetProviders(List tables);
    }
}
