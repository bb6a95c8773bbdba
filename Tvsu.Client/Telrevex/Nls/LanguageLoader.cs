using System;
using System.Globalization;
using System.IO;

namespace Telrevex.Nls
{
    /// <summary>
    /// Chooses the language of the user interface among the language folders of the translated resources:
    /// the override when given, else the operating system's language, else the default one, else English.
    /// </summary>
    public class LanguageLoader
    {
        private const string ENGLISH = "EN";
        private static readonly string[] SUPPORTED = { "EN", "FR", "IT", "DE", "ES", "NO", "SV", "FI", "DA", "NL", "PTB", "PTG", "AR",
            "CS", "EL", "HE", "HU", "PL", "RU", "TR", "JP", "KO", "CHS", "CHT" };

        private string activeLanguage;
        private string defaultLanguage;
        private string osLanguage;
        private LanguageType languageLoadedType = LanguageType.Error;

        public LanguageLoader(string languagesFolder, string defaultLanguage)
            : this(languagesFolder, defaultLanguage, null)
        {
        }

        public LanguageLoader(string languagesFolder, string defaultLanguage, string languageOverride)
        {
            this.defaultLanguage = defaultLanguage;
            this.osLanguage = ToLanguageCode(CultureInfo.CurrentUICulture);

            string[] candidates = { languageOverride, osLanguage, defaultLanguage, ENGLISH };
            LanguageType[] types = { LanguageType.Override, LanguageType.OS, LanguageType.Default, LanguageType.English };
            for (int i = 0; i < candidates.Length; i++)
            {
                if (candidates[i] != null && candidates[i].Trim().Length > 0
                    && Directory.Exists(Path.Combine(languagesFolder, candidates[i].Trim().ToUpperInvariant())))
                {
                    activeLanguage = candidates[i].Trim().ToUpperInvariant();
                    languageLoadedType = types[i];
                    return;
                }
            }
            throw new LanguageNotFoundException("No language folder was found in " + languagesFolder);
        }

        public string ActiveLanguage
        {
            get { return activeLanguage; }
        }

        public string DefaultLanguage
        {
            get { return defaultLanguage; }
        }

        public string OSLanguage
        {
            get { return osLanguage; }
        }

        public LanguageType LanguageLoadedType
        {
            get { return languageLoadedType; }
        }

        /// <summary>
        /// The readme and license documents are shown in the interface's language.
        /// </summary>
        public string LanguageForReadmeAndLicense
        {
            get { return activeLanguage; }
        }

        // The vendor's language code of a culture: the first two letters of its Windows three-letter name when
        // supported, CHS/CHT for the Chinese cultures, PTB/PTG for Portuguese, else English.
        private static string ToLanguageCode(CultureInfo culture)
        {
            string tla = culture.ThreeLetterWindowsLanguageName.ToUpperInvariant();
            int lcid = culture.LCID;
            if (lcid == 0x0C04 || lcid == 0x1404 || lcid == 0x0404)
            {
                return "CHT";
            }
            if (lcid == 0x0804 || lcid == 0x1004)
            {
                return "CHS";
            }
            if (tla == "PTB" || tla == "PTG")
            {
                return tla;
            }
            string code = tla.Length >= 2 ? tla.Substring(0, 2) : tla;
            return Array.IndexOf(SUPPORTED, code) >= 0 ? code : ENGLISH;
        }
    }
}
