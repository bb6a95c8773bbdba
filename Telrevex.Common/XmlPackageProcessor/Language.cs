namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Represent the language list.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// English
        /// </summary>
        EN = 0,

        /// <summary>
        /// French
        /// </summary>
        FR,

        /// <summary>
        /// Italian
        /// </summary>
        IT,

        /// <summary>
        /// German
        /// </summary>
        DE,

        /// <summary>
        /// Spanish
        /// </summary>
        ES,

        /// <summary>
        /// Norwegian
        /// </summary>
        NO,

        /// <summary>
        /// Swedish
        /// </summary>
        SV,

        /// <summary>
        /// Finland
        /// </summary>
        FI,

        /// <summary>
        /// Denmark
        /// </summary>
        DA,

        /// <summary>
        /// Dutch
        /// </summary>
        NL,

        /// <summary>
        /// Brazilian Portuguese
        /// </summary>
        PTB,

        /// <summary>
        /// Portuguese (Non Brazil)
        /// </summary>
        PTG,

        /// <summary>
        /// Arabic
        /// </summary>
        AR,

        /// <summary>
        /// Czech
        /// </summary>
        CS,

        /// <summary>
        /// Greek
        /// </summary>
        EL,

        /// <summary>
        /// Hebrew
        /// </summary>
        HE,

        /// <summary>
        /// Hungarian
        /// </summary>
        HU,

        /// <summary>
        /// Polish
        /// </summary>
        PL,

        /// <summary>
        /// Russian
        /// </summary>
        RU,

        /// <summary>
        /// Turkish
        /// </summary>
        TR,

        /// <summary>
        /// Japanese
        /// </summary>
        JP,

        /// <summary>
        /// Korean
        /// </summary>
        KO,

        /// <summary>
        /// Simplified Chinese
        /// </summary>
        CHS,

        /// <summary>
        /// Traditional Chinese
        /// </summary>
        CHT,

        /// <summary>
        /// No specific language
        /// </summary>
        NULLTYPE,
    }
}
