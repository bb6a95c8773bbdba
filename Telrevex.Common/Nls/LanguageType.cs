/*
 * Language source choices: override, OS, default, English, or an error marker.
 */
namespace Telrevex.Nls
{
    public enum LanguageType
    {
        Override = 0,
        OS = 1,
        Default = 2,
        English = 3,
        Error = 4
    }
}
