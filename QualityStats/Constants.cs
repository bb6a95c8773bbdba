
/*
 * Holds shared strings: the SDK version and the texts of errors raised by metric logging.
 */
namespace QualityStats
{
    internal sealed class VersionInfo
    {
        public static string Sdk = "n.n.n.n";
    }

    internal static class ErrorMessages
    {
        /// <summary>
        /// These are public static fields, not constants or readonly, so any code in the assembly
        /// can reassign them at run time.
        /// </summary>
        public static string MissingArgument = "Metric logging method has a null or empty agrument";
        public static string AppNameNotGiven = "The name of the application which is having metric collection logged, must contain a valid value";
        public static string RequiredFieldIsEmpty = "One or more required fields are null or empty. These fields are requred: appName, appVersion, reportSuite. This is what Evritra uses to track user metics";
    }
}
