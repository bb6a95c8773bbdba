namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Represent the language list.
    /// </summary>
    public enum NativeLanguage
    {
        /// <summary>
        /// Arabic, Ara
        /// </summary>
        ARA = 1025,

        /// <summary>
        /// Bulgarian, Bgr
        /// </summary>
        BGR = 1026,

        /// <summary>
        /// Chinese Traditional
        /// </summary>
        CHT = 1028,

        /// <summary>
        /// Czech, Csy
        /// </summary>
        CSY = 1029,

        /// <summary>
        /// Danish, Dan
        /// </summary>
        DAN = 1030,

        /// <summary>
        /// German, Deu
        /// </summary>
        DEU = 1031,

        /// <summary>
        /// Greek, Ell
        /// </summary>
        ELL = 1032,

        /// <summary>
        /// English, Enu
        /// </summary>
        ENU = 1033,

        /// <summary>
        /// Finnish, Fin
        /// </summary>
        FIN = 1035,

        /// <summary>
        /// French, Fra
        /// </summary>
        FRA = 1036,

        /// <summary>
        /// Hebrew, Heb
        /// </summary>
        HEB = 1037,

        /// <summary>
        /// Hungarian, Hun
        /// </summary>
        HUN = 1038,

        /// <summary>
        /// Italian, Ita
        /// </summary>
        ITA = 1040,

        /// <summary>
        /// Japanese, Jpn
        /// </summary>
        JPN = 1041,

        /// <summary>
        /// Korean, Kor
        /// </summary>
        KOR = 1042,

        /// <summary>
        /// Dutch, Nld
        /// </summary>
        NLD = 1043,

        /// <summary>
        /// Norwegian (Bokmal), Nor
        /// </summary>
        NOR = 1044,

        /// <summary>
        /// Polish, Plk
        /// </summary>
        PLK = 1045,

        /// <summary>
        /// Portuguese (Brazilian), Ptb
        /// </summary>
        PTB = 1046,

        /// <summary>
        /// Romanian, Rom
        /// </summary>
        ROM = 1048,

        /// <summary>
        /// Russian, Rus
        /// </summary>
        RUS = 1049,

        /// <summary>
        /// Slovak, Sky
        /// </summary>
        SKY = 1051,

        /// <summary>
        /// Swedish, Sve
        /// </summary>
        SVE = 1053,

        /// <summary>
        /// Thai, Tha
        /// </summary>
        THA = 1054,

        /// <summary>
        /// Turkish, Trk
        /// </summary>
        TRK = 1055,

        /// <summary>
        /// Ukrainian, Ukr
        /// </summary>
        UKR = 1058,

        /// <summary>
        /// Slovenian, Slv
        /// </summary>
        SLV = 1060,

        /// <summary>
        /// Estonian, Eti
        /// </summary>
        ETI = 1061,

        /// <summary>
        /// Latvian, Lvi
        /// </summary>
        LVI = 1062,

        /// <summary>
        /// Lithuanian, Lth
        /// </summary>
        LTH = 1063,

        /// <summary>
        /// Chinese Simplified, Chs
        /// </summary>
        CHS = 2052,

        /// <summary>
        /// Portuguese, Ptg
        /// </summary>
        PTG = 2070,

        /// <summary>
        /// Serbian (Latin), Srl
        /// </summary>
        SRL = 2074,

        /// <summary>
        /// Chinese Hong Kong, Zhh
        /// </summary>
        ZHH = 3076,

        /// <summary>
        /// Spanish, Esn
        /// </summary>
        ESN = 3082,

        /// <summary>
        /// Croatian, Hrb
        /// </summary>
        HRB = 4122,
    }
}
