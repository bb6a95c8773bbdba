/*
 * Gives static access to localized and untranslated strings, lazily loaded vector images and a few
 * text helpers. Every string getter reads the NlsResources object set through Nls, so that object
 * must be assigned before any of them is used. The skin set through Skin only changes which key
 * ProductName reads. Each image property parses its XAML resource on first access through
 * LoadDrawingImageFromStream and caches the result in a static field, so later reads return that
 * same DrawingImage.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using Tvsu.Nls;
using Tvsu.Util.Log;
using System.Windows.Markup;
using System.Xml;

namespace Tvsukernel.Logic
{
    public class ResourceManager
    {
        public enum DualSkins { EVRITRA, THINK, OTHER };
        /// <summary>
        /// THINK is the default until Skin is assigned; in the shown code only ProductName looks at
        /// this value.
        /// </summary>
        private static DualSkins dualskins = DualSkins.THINK;
        
        private static ResourceManager.DualSkins ParseRegistryVendor(string vendor)
        {
            try
            {
                return (ResourceManager.DualSkins)Enum.Parse(typeof(ResourceManager.DualSkins), vendor, true);
            }
            catch (Exception e)
            {
                Tvsu.Util.Log.TvsuLogger.Instance.Info("Error parsing DualSkins property. Will use a Think skin.", e);
                return ResourceManager.DualSkins.THINK;
            }
        }
        
        public static ResourceManager.DualSkins Skin { set { ResourceManager.dualskins = value; } }
        
        private static NlsResources nls;
        /// <summary>
        /// Write-only; every string property, GetString and GetNTString dereference this object, so
        /// strings can only be read after it has been set.
        /// </summary>
        public static NlsResources Nls { set { nls = value; } }
        
        public static String WelcomeText { get { return nls.WelcomeText; } }
        public static String WelcomeTextNoScheduler { get { return nls.WelcomeTextNoScheduler; } }
        public static String LicenseNotice { get { return nls.License; } }
        public static String HelpOnline { get { return nls.Help; } }

        public static String ProductName
        {
            get
            {
                // EVRITRA reads SYSTEM_UPDATE_TEXT, while THINK and OTHER both read
                // PRODUCT_NAME_TEXT, both from the untranslated set.
                if (ResourceManager.dualskins.Equals(DualSkins.EVRITRA))
                {
                    return nls.NoTranslatedStrings.GetString("SYSTEM_UPDATE_TEXT");
                }
                else
                {
                    return nls.NoTranslatedStrings.GetString("PRODUCT_NAME_TEXT");
                }
            }
        }

        public static String ActiveUpdateName
        {
            get
            {
                return nls.NoTranslatedStrings.GetString("ACTIVE_UPDATE_TEXT");
            }
        }
        
        static ImageSource processingStatus = null;
        public static ImageSource ProcessingStatus
        {
            get
            {
                // Loaded once on first read, after which every caller shares the cached image;
                // each image property below follows the same pattern with its own resource file.
                if (processingStatus == null)
                {
                    // The relative URI names a XAML file compiled into the Tvsukernel assembly,
                    // and Application.GetResourceStream resolves it to a readable stream.
                    processingStatus = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Processing.xaml", UriKind.Relative)).Stream);
                }
                return processingStatus;
            }
        }
        
        static ImageSource doneStatus = null;
        public static ImageSource DoneStatus
        {
            get
            {
                if (doneStatus == null)
                {
                    doneStatus = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Done.xaml", UriKind.Relative)).Stream);
                }
                return doneStatus;
            }
        }
        
        static ImageSource failedStatus = null;
        public static ImageSource FailedStatus
        {
            get
            {
                if (failedStatus == null)
                {
                    failedStatus = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Failed.xaml", UriKind.Relative)).Stream);
                }
                return failedStatus;
            }
        }
        
        static ImageSource cancellingStatus = null;
        public static ImageSource CancelingStatus
        {
            get
            {
                if (cancellingStatus == null)
                {
                    cancellingStatus = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Cancelling.xaml", UriKind.Relative)).Stream);
                }
                return cancellingStatus;
            }
        }
        
        static ImageSource closingStatus = null;
        public static ImageSource ClosingStatus
        {
            get
            {
                if (closingStatus == null)
                {
                    closingStatus = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Closing.xaml", UriKind.Relative)).Stream);
                }
                return closingStatus;
            }
        }
        
        static System.Drawing.Icon icon = null;
        
        static ImageSource expand = null;
        public static ImageSource Expand
        {
            get
            {
                if (expand == null)
                {
                    expand = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Expand.xaml", UriKind.Relative)).Stream);
                }
                return expand;
            }
        }
        
        static ImageSource expandDisabled = null;
        public static ImageSource ExpandDisabled
        {
            get
            {
                if (expandDisabled == null)
                {
                    expandDisabled = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/ExpandDisabled.xaml", UriKind.Relative)).Stream);
                }
                return expandDisabled;
            }
        }
        
        static ImageSource collapsed = null;
        public static ImageSource Collapse
        {
            get
            {
                if (collapsed == null)
                {
                    collapsed = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/Collapse.xaml", UriKind.Relative)).Stream);
                }
                return collapsed;
            }
        }

        static ImageSource error = null;
        public static ImageSource Error
        {
            get
            {
                if (error == null)
                {
                    error = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/error.xaml", UriKind.Relative)).Stream);
                }
                return error;
            }
        }
        
        static ImageSource info = null;
        public static ImageSource Info
        {
            get
            {
                if (info == null)
                {
                    info = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/info.xaml", UriKind.Relative)).Stream);
                }
                return info;
            }
        }

        static ImageSource question = null;
        public static ImageSource Question
        {
            get
            {
                if (question == null)
                {
                    question = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/question.xaml", UriKind.Relative)).Stream);
                }
                return question;
            }
        }

        static ImageSource warning = null;
        public static ImageSource Warning
        {
            get
            {
                if (warning == null)
                {
                    warning = LoadDrawingImageFromStream(Application.GetResourceStream(new Uri("Tvsukernel;component/ImagesXaml/warning.xaml", UriKind.Relative)).Stream);
                }
                return warning;
            }
        }

        private static DrawingImage LoadDrawingImageFromStream(Stream s)
        {
            // Guard against XML external entities: DTDs are ignored, no resolver is used
            // and entity expansion is limited.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.MaxCharactersFromEntities = 1024;
            var reader = XmlReader.Create(s, settings);
            // The resource's root element must be a DrawingImage; any other root makes this cast
            // throw InvalidCastException.
            return (DrawingImage)XamlReader.Load(reader);
        }
        
        // To be used in NLS tags.
        public static string GetString(string str, params String [] wildcards)
        {
            // The wildcards are handed to the translated set to fill the string's placeholders, as
            // the tab headers do with their row counts.
            return nls.TranslatedStrings.GetString(str, wildcards);
        }

        // To be used to non translated strings.
        public static string GetNTString(string str)
        {
            return nls.NoTranslatedStrings.GetString(str);
        }
        
        public static string GetByteSize(long size)
        {
            string res = String.Empty;
            // Each unit starts at 1024 of the unit below it, and values are shown with two
            // decimals in the current culture; for example, 1536 gives "1.50" with KILOBYTES_TEXT
            // and 5,242,880 gives "5.00" with MEGABYTES_TEXT.
            if (size < 1024)
            {
                // Sizes under 1024 are shown as a whole number, for example 512 passes "512".
                res = GetString("BYTES_TEXT", size.ToString());
            }
            else if (size < 1024 * 1024)
            {
                res = GetString("KILOBYTES_TEXT", String.Format("{0:0.00}",((float)size)/1024));
            }
            else if (size < 1024 * 1024 * 1024)
            {
                res = GetString("MEGABYTES_TEXT", String.Format("{0:0.00}",((((float)size) / 1024) / 1024)));
            }
            else
            {
                // Anything from 1,073,741,824 bytes up lands here; the int product 1024 * 1024 *
                // 1024 still fits in int, so the comparison above does not overflow.
                res = GetString("GIGABYTES_TEXT", String.Format("{0:0.00}",(((((float)size) / 1024) / 1024) / 1024)));
            }
            return res;
        }
        
        public static Size MeasureTextSize(string text, double fontSize)
        {
            // Measures in Segoe UI at normal style, weight and stretch, so the result matches text
            // drawn in that face at the given size, in device-independent units.
            FontFamily font = new FontFamily("Segoe UI");
            // GetText strips line feeds and tabs first, so multi-line input is measured as one
            // joined line.
            FormattedText formattedText = new FormattedText(GetText(text),CultureInfo.CurrentCulture,FlowDirection.LeftToRight,
                 new Typeface(font, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),fontSize,Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }
        
        private static string GetText(string strText)
        {
            string resultStr = "";
            // Only line feed and tab characters are removed, not carriage returns; for example, a,
            // line feed, b, tab, c becomes "abc", and text with neither comes back unchanged.
            if (strText.Contains("\n")||strText.Contains("\t"))
            {
                resultStr = strText.Replace("\n","");
                resultStr = resultStr.Replace("\t","");
            }
            else{
                resultStr = strText;
            }
            return resultStr;
        }
    }
}
