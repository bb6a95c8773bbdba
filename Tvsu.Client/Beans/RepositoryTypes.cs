/*
 * Numbers the kinds of repository an update can come from.
 */
namespace Tvsu.Beans
{
    public enum RepositoryTypes
    {
        UNKNOWN = 0,
        SUPPORTCENTER = 1,
        LOCAL = 2,
        PRELOAD = 3,
        MARINESUPPORTCENTER = 4,
        EXPANDED = 5
    }
}
