/*
 * Lazily builds one shared instance that picks the active UI language and loads its string tables.
 * A LanguageLoader rooted at resources\translated chooses the language, taking the environment's
 * language override into account when it is non-empty. The constructor copies the result into
 * activeLanguage and back into EnvironmentManager.ActiveLanguage, then loads the untranslated and
 * translated string repositories. The path properties then build locations under
 * resources\translated\<active language>. License reads and filters a text file and fills in a
 * {tag} from the untranslated strings.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telrevex.Nls;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.Util.Log;

namespace Tvsu.Nls
{
    /// <summary>
    /// This class find the necesary language resouces that is supported and load it in memory 
    /// </summary>
    public class NlsResources
    {

        /// <summary>
        /// Stays null until the first Instance read; if the constructor throws, it stays null and
        /// the next read tries again.
        /// </summary>
        private static NlsResources instance = null;

        private LanguageLoader langLoader;

        private StringRepository noTranslatedStrings;
        private StringRepository translatedStrings;

        private string activeLanguage;

        EnvironmentManager env = EnvironmentManager.Instance;
        TvsuLogger tvsuLogger = TvsuLogger.Instance;
        /// <summary>
        /// Readme/license language reported by the loader, filled in by the constructor and
        /// returned by LanguageForReadmeAndLicense.
        /// </summary>
        string lps = "";

        private static readonly string translatedFolder = "translated";
        private static readonly string noTranslatedFolder = "noTranslated";
        private static readonly string tsFile = "strings\\TranslatedResources.rpo";
        private static readonly string ntsFile = "strings\\NoTranslatedResources.rpo";
        private static readonly string licenseFile = "strings\\LicenseNotice.txt";
        private static readonly string welcomeFile = "strings\\welcome.rtf";
        private static readonly string welcomeNSFile = "strings\\welcomens.rtf";
        /// <summary>
        /// Computed once, when the type is initialized, from the install directory known at that
        /// moment.
        /// </summary>
        private static readonly string resourcesDir = Tvsu.Environment.EnvironmentManager.InstallDirectory + "\\resources";
        private const String ENGLISH_CODE = "EN";

        private NlsResources()
        {
            this.tvsuLogger.Logger.Log(Level.INFO, "Starting the instance of NLS@Runtime");

            try
            {
                // An empty override uses the two-argument loader with DefaultLanguage as a string;
                // otherwise the override is passed as a third argument.
                if(env.LanguageOverride.Length != 0)
                    langLoader = new LanguageLoader(resourcesDir + "\\" + translatedFolder, env.DefaultLanguage, env.LanguageOverride);
                else
                    langLoader = new LanguageLoader(resourcesDir + "\\" + translatedFolder, env.DefaultLanguage.ToString());


                // Must be set before loadResources, because the translated repository path
                // contains the active language folder.
                activeLanguage = langLoader.ActiveLanguage;
                env.ActiveLanguage = langLoader.ActiveLanguage;
                lps = langLoader.LanguageForReadmeAndLicense;
                this.loadResources();
            }
            catch (Exception e)
            {
                this.tvsuLogger.Logger.Log(Level.SEVERE, "Error loading NLS at runtime", e);
                // Callers only ever see these two NLS exception types: they are rethrown as is,
                // and any other failure is wrapped in a LanguageNotFoundException.
                if (e is LanguageNotFoundException || e is ResourceNotLoadedException)
                {
                    throw e; //Any exception related with NLS must be repeated
                }
                else
                {
                    throw new LanguageNotFoundException("An error occured loading NLS", e);  //Error in NLS
                }
            }
            this.tvsuLogger.Logger.Log(Level.INFO, "\nThe active language is: " + this.langLoader.ActiveLanguage +
                                                    "\nThe default language is: " + this.langLoader.DefaultLanguage +
                                                    "\nThe OS language is: " + this.langLoader.OSLanguage +
                                                    "\nThe language loaded type is: " + this.langLoader.LanguageLoadedType);
        }



        public static NlsResources Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NlsResources();
                }

                return instance;
            }

        }

        /// <summary>
        /// Gets the translated strings
        /// </summary>
        public StringRepository TranslatedStrings
        {
            get
            {
                return translatedStrings;
            }
        }



        /// <summary>
        /// Gets the  no translated strings
        /// </summary>
        public StringRepository NoTranslatedStrings
        {
            get
            {
                return noTranslatedStrings;
            }
        }

        /// <summary>
        /// Gets the license notice string
        /// </summary>
        public String License
        {
            get
            {
                // The license file is read and parsed again on every get; nothing is cached.
                return loadLicense(resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + licenseFile);
            }
        }

        /// <summary>
        /// Gets the welcome message string
        /// </summary>
        public String WelcomeText
        {
            get
            {
                // Returns the file path, not the RTF contents, so the caller must load the file
                // itself.
                return resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + welcomeFile;
            }
        }

        /// <summary>
        /// Gets the no-scheduler welcome message string
        /// </summary>
        public String WelcomeTextNoScheduler
        {
            get
            {
                return resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + welcomeNSFile;
            }
        }

        public string Help
        {
            get 
            {
                string helpfile =  resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\help\\" + env.HelpFileName;
                // The EN fallback path is returned without an existence check; for example, with
                // active language FR and no French file, the result is
                // resources\translated\EN\help\<HelpFileName> even if that file is also absent.
                if (System.IO.File.Exists(helpfile)) return helpfile;
                // ELSE, try to find the file in EN directory...
                return resourcesDir + "\\" + translatedFolder + "\\" + ENGLISH_CODE + "\\help\\" + env.HelpFileName;
            }
        }

        /// <summary>
        /// Gets the active language in the system
        /// </summary>
        public string ActiveLanguage
        {
            get
            {
                return activeLanguage;
            }
        }

        /// <summary>
        /// Gets the Os language of the system
        /// </summary>
        public string OsLanguage
        {
            get
            {
                return langLoader.OSLanguage;
            }
        }

        /// <summary>
        /// Gets the language of the license document and the readmefile
        /// </summary>
        public String LanguageForReadmeAndLicense
        {
            get { return lps; }
        }

        /// <summary>
        /// Reads with the system default encoding and joins lines without separators. Text from the
        /// first '#' onward is dropped, so "Terms # note" gives "Terms ". An empty line becomes two
        /// newlines, which makes a paragraph break.
        /// </summary>
        private String loadLicense(String file)
        {
            System.Text.StringBuilder Lic = null;
            String result = null;
            System.IO.StreamReader fileReader = null;
            try
            {
                Lic = new System.Text.StringBuilder();
                fileReader = new System.IO.StreamReader(file, System.Text.Encoding.Default);
                string s = "";
                while ((s = fileReader.ReadLine()) != null)
                {
                    // The '#' position is taken before the empty check, so a line holding only a
                    // comment becomes empty text and adds nothing, not a paragraph break.
                    int indexOfFirstCommentary = s.IndexOf("#");
                    if (s.Equals(""))
                    {
                        s = System.Environment.NewLine + System.Environment.NewLine;
                    }

                    if (indexOfFirstCommentary >= 0)
                    {
                        s = s.Substring(0, indexOfFirstCommentary);
                    }

                    Lic.Append(s);
                }

                fileReader.Close();

                //Replacing all tags
                string str2Retrieve = null;
                string tag = null;

                // Each match overwrites tag and str2Retrieve, so only the last {key} found is
                // looked up. For "{A} x {B}", only "{B}" is replaced. A bare "{}" has length 2 and
                // leaves str2Retrieve unchanged.
                foreach (Match ret in Regex.Matches(Lic.ToString(), @"{\S*}"))
                {
                    tag = ret.Value;
                    if (tag.Length - 2 > 0)
                    {
                        str2Retrieve = tag.Substring(1, tag.Length - 2);
                    }
                }

                result = Lic.ToString();
                if (tag != null && str2Retrieve != null)
                {
                    // String.Replace swaps every occurrence of that tag for the value stored under
                    // the key in the untranslated repository.
                    result = Lic.ToString().Replace(tag, this.NoTranslatedStrings[str2Retrieve]);
                }



            }
            catch (Exception e)
            {
                // When reading fails, null is returned. When the lookup fails after result was
                // set, the text is returned with the tag left in.
                this.tvsuLogger.Severe("Error loading license file", e);
            }
            finally
            {
                // Also reached after the explicit Close above; the reader is closed here as well
                // when the read loop throws.
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }

            return result;
        }

        private void loadResources()
        {
            // Loaded first, because the translated repository receives it through
            // NoTranslatedStrings, which returns this field.
            noTranslatedStrings = new StringRepository(resourcesDir + "\\" + noTranslatedFolder + "\\" + ntsFile);
            translatedStrings = new StringRepository(resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + tsFile, NoTranslatedStrings);
        }

        /// <summary>
        /// This test entry point must show a message that indicate the active language and a literal in the right language
        /// </summary>
        public static void Main()
        {
            // Reading Instance runs the constructor, which has already written the active language
            // into the environment that is printed next.
            NlsResources instancia = Instance;
            Console.WriteLine(instancia.env.ActiveLanguage);

            MessageBox.Show(instancia.License);
        }
    }
}
