/*
 * Supplies a Relation of data for the engine to query.
 */
using Parser.Relative;

namespace Parser.Source
{
    interface IProvider
    {
        Relation GetRelation();
    }
}
