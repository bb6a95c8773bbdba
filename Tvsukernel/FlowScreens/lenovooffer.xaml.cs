/*
 * Shows a product offer screen inside a wizard-style frame, where the user picks a yes or no radio
 * choice or declines the offer, and Next is enabled only once one of these is made. Offer text,
 * title, radio labels and image come from the offer package held by EnvironmentManager. The text
 * is chosen for the active language, with English as a fallback. The user's choice and the update
 * lists live in static fields, so they outlive any one instance and can be read by other screens
 * through the static members. A decline is also recorded in the environment's DeclinedOffer
 * string.
 */
#region

using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;
using TextElement = Telrevex.XmlPackageProcessor.TextElement;
using PackageLanguage = Telrevex.XmlPackageProcessor.Language;

#endregion

namespace Tvsukernel.FlowScreens
{
    public partial class EvritraOffer : UserControl, FocusScreen
    {
        private static UpdateDetails[] criticalDetails;
        private static UpdateDetails[] recommendedDetails;
        private static UpdateDetails[] optionalDetails;

        private static UpdateDetails[] allUpdateDetailsFromReviewUpdate;

        private static PickList.PickListMode mode;

        private static long diskSpaceNeeded;

        /// <summary>
        /// Null means no radio choice has been made yet; true and false record the yes and no
        /// choices.
        /// </summary>
        private static bool? bTryForFree;

        private static bool bDeclined;

        public static UpdateDetails[] CriticalDetails
        {
            set { criticalDetails = value; }
            get { return criticalDetails; }
        }

        public static UpdateDetails[] RecommendedDetails
        {
            set { recommendedDetails = value; }
            get { return recommendedDetails; }
        }

        public static UpdateDetails[] OptionalDetails
        {
            set { optionalDetails = value; }
            get { return optionalDetails; }
        }

        public static UpdateDetails[] AllUpdateDetailsFromReviewUpdate
        {
            set { allUpdateDetailsFromReviewUpdate = value; }
            get { return allUpdateDetailsFromReviewUpdate; }
        }

        public static PickList.PickListMode Mode
        {
            set { mode = value; }
            get { return mode; }
        }

        public static long DiskSpaceNeeded
        {
            set { diskSpaceNeeded = value; }
            get { return diskSpaceNeeded; }
        }

        /// <summary>
        /// Returns false both when no choice has been made and when the no choice was picked.
        /// </summary>
        public static bool IsTryForFree()
        {
            if (bTryForFree is true) return true;
            return false;
        }

        public static UpdateDetails[] AllUpdateDetails
        {
            get
            {
                // AddRange needs all three arrays to be assigned; ArrayList.AddRange throws
                // ArgumentNullException for a null collection. The result lists critical, then
                // recommended, then optional entries.
                var list = new ArrayList();
                list.AddRange(criticalDetails);
                list.AddRange(recommendedDetails);
                list.AddRange(optionalDetails);
                return (UpdateDetails[])list.ToArray(typeof(UpdateDetails));
            }
        }

        public static bool BDeclined
        {
            get { return bDeclined; }
            set { bDeclined = value; }
        }

        private readonly TvsuLogger tvsuLog = TvsuLogger.Instance;

        public EvritraOffer()
        {
            // The XAML controls must exist before AdjustComponent and InitializeContent set their
            // state and content.
            InitializeComponent();
            AdjustComponent();
            InitializeContent();
        }

        private void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = true;
            MainFrame.Instance.btn_2.Focusable = true;
            MainFrame.Instance.btn_3.Focusable = true;

            // Restores the radio choice kept in the static field when the screen is built again.
            // With a null value, neither radio button is checked.
            if (bTryForFree is true)
            {
                rb_yes.IsChecked = true;
            }
            else if (bTryForFree is false)
            {
                rb_no.IsChecked = true;
            }

            if (bDeclined)
            {
                rb_yes.IsEnabled = false;
                rb_no.IsEnabled = false;
                cb_decline.IsChecked = true;
            }

            // Next is enabled if the offer was declined or any radio choice exists. The decline
            // handler applies the same rule.
            if (bDeclined || bTryForFree.HasValue)
            {
                SetButton2State(true);
            }
            else
            {
                SetButton2State(false);
            }
        }

        private void InitializeContent()
        {
            var activeLanguage = EnvironmentManager.Instance.ActiveLanguage;
            // English stays in effect if the language cannot be mapped, because the parse
            // exception is swallowed.
            PackageLanguage current = PackageLanguage.EN;

            try
            {
                // The short code PT maps to PTB. Any other code is parsed case-insensitively as an
                // enum name.
                if ("PT" == activeLanguage.ToUpper())
                {
                    current = PackageLanguage.PTB;
                }
                else
                {
                    current = (PackageLanguage)Enum.Parse(typeof(PackageLanguage), activeLanguage, true);
                }
            }
            catch (Exception)
            {
            }

            // The first external file of the offer package is used as the advert image, resolved
            // under the package's local path.
            FileElement fileElement = EnvironmentManager.OfferPackage.Package.Files.Externals[0];

            string imagePath = Path.Combine(EnvironmentManager.OfferPackage.LocalPath, fileElement.Name);

            string description = "";
            string defaultDescription = "";
            string title = "";
            string defaultTitle = "";
            string yesDesc = "";
            string defaultYesDesc = "";
            string noDesc = "";
            string defaultNoDesc = "";

            // The loop stops at the first entry in the current language. An English entry is
            // remembered only if it comes before that match. Example: entries EN, DE with current
            // DE give the DE text. With current FR and no FR entry, the EN text is used.
            foreach (TextElement text in EnvironmentManager.OfferPackage.Package.Summary.Descs)
            {
                if (text.Id == current)
                {
                    description = text.Desc;
                    break;
                }

                if (text.Id == PackageLanguage.EN)
                {
                    defaultDescription = text.Desc;
                }
            }

            // An empty result falls back to the English text, which is itself empty when no
            // English entry was seen.
            if ("" == description)
            {
                description = defaultDescription;
            }

            for (int i = 0; i < EnvironmentManager.OfferPackage.Package.Title.Descs.Length; i++)
            {
                if (current == EnvironmentManager.OfferPackage.Package.Title.Descs[i].Id)
                {
                    title = EnvironmentManager.OfferPackage.Package.Title.Descs[i].Value;
                    break;
                }

                if (EnvironmentManager.OfferPackage.Package.Title.Descs[i].Id == PackageLanguage.EN)
                {
                    defaultTitle = EnvironmentManager.OfferPackage.Package.Title.Descs[i].Value;
                }
            }

            if ("" == title)
            {
                title = defaultTitle;
            }

            // Radio label texts are optional in the package. When either is missing or empty, the
            // built-in resource string is used for it below.
            if (EnvironmentManager.OfferPackage.Package.OfferRadio1 != null)
            {
                foreach (TextElement text in EnvironmentManager.OfferPackage.Package.OfferRadio1.Descs)
                {
                    if (text.Id == current)
                    {
                        yesDesc = text.Desc;
                        break;
                    }

                    if (text.Id == PackageLanguage.EN)
                    {
                        defaultYesDesc = text.Desc;
                    }
                }

                if ("" == yesDesc)
                {
                    yesDesc = defaultYesDesc;
                }
            }

            if (EnvironmentManager.OfferPackage.Package.OfferRadio2 != null)
            {
                foreach (TextElement text in EnvironmentManager.OfferPackage.Package.OfferRadio2.Descs)
                {
                    if (text.Id == current)
                    {
                        noDesc = text.Desc;
                        break;
                    }

                    if (text.Id == PackageLanguage.EN)
                    {
                        defaultNoDesc = text.Desc;
                    }
                }

                if ("" == noDesc)
                {
                    noDesc = defaultNoDesc;
                }
            }

            if ("" == yesDesc)
            {
                rb_yes.Content = ResourceManager.GetString("EvritraOffer_YES");
            }
            else
            {
                // In WPF content, an underscore marks the next letter as an access key. So "(_T)"
                // shows as "(T)" and makes T the keyboard shortcut.
                rb_yes.Content = yesDesc + "(_T)";
            }

            if ("" == noDesc)
            {
                rb_no.Content = ResourceManager.GetString("EvritraOffer_NO");
            }
            else
            {
                rb_no.Content = noDesc + "(_O)";
            }

            tb_title.Text = title;
            BitmapImage bmp = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
            img_ad.Source = bmp;
            cb_decline.Content = ResourceManager.GetString("EvritraOffer_DECLINE");

            bool isNormalText = true;
            // Braces mark hyperlinks, so the split segments alternate between plain text and link
            // parts, starting with plain text. Example: "Read {terms$U} now" yields a run "Read ",
            // a hyperlink "terms" pointing to U, and a run " now".
            string[] splitAryTxt = description.Split(new char[] {'{', '}'});
            tb_description.Inlines.Clear();
            foreach (string item in splitAryTxt)
            {
                if (isNormalText)
                {
                    // Empty segments add nothing but still flip the alternation. This keeps text
                    // that starts or ends with a brace in step, as in "{a}" splitting to "", "a",
                    // "".
                    if (string.Empty != item)
                    {
                        Run run = new Run(item);
                        tb_description.Inlines.Add(run);
                    }

                    isNormalText = false;
                }
                else
                {
                    if (string.Empty != item)
                    {
                        // Inside a link segment, text before the first '$' is the visible label
                        // and text after it is the target.
                        string[] oneHyperlinks = item.Split(new char[] {'$'});
                        Hyperlink hlTemp = new Hyperlink(new Run(oneHyperlinks[0]));
                        if (oneHyperlinks.Length > 1 && string.Empty != oneHyperlinks[1])
                        {
                            try
                            {
                                // UriFormatException derives from FormatException, so a bad target
                                // is logged here. The hyperlink is still added, without a
                                // NavigateUri.
                                hlTemp.NavigateUri = new Uri(oneHyperlinks[1]);
                            }
                            catch (FormatException fe)
                            {
                                tvsuLog.Logger.Log(Level.ERROR, "Invalid Uri Format", fe);
                            }
                        }

                        hlTemp.RequestNavigate += new RequestNavigateEventHandler(hyperlink_RequestNavigate);
                        tb_description.Inlines.Add(hlTemp);
                    }

                    isNormalText = true;
                }
            }
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute URI is passed to the UNC connector as a BrowserRedirect action. Marking
            // the event handled stops further processing of it.
            UNCAuthenticator.UNCConnector.DoEvent(UNCRemoting.UNCAction.BrowserRedirect, e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        public void SetFocusScreen()
        {
        }

        /// <summary>
        /// The handler array must hold at least three entries, in the order back, next and cancel.
        /// A shorter array throws IndexOutOfRangeException.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            // For each button, ClearButtonEvent runs before AddButtonEvent.
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_1);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_1, eh[0]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[2]);

            MainFrame.Instance.btn_1.Content = ResourceManager.GetString("BACK_TEXT", new string[] {"0"});
            MainFrame.Instance.btn_2.Content = ResourceManager.GetString("NEXT_TEXT", new string[] {"0"});
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", new string[] {"0"});
        }

        private void cb_decline_Checked(object sender, RoutedEventArgs e)
        {
            // The handler reads the check box's current state instead of assuming it was just
            // checked, so the same code works for both states.
            if (cb_decline.IsChecked is true)
            {
                rb_yes.IsEnabled = false;
                rb_no.IsEnabled = false;
                bDeclined = true;
            }
            else
            {
                rb_yes.IsEnabled = true;
                rb_no.IsEnabled = true;
                bDeclined = false;
            }

            // The decline list is updated before Next is re-evaluated. Unchecking re-enables the
            // radios, and Next stays enabled only if a radio choice already exists.
            SetDelinedOffer();
            if (bDeclined || bTryForFree.HasValue)
            {
                SetButton2State(true);
            }
            else
            {
                SetButton2State(false);
            }
        }

        private void SetDelinedOffer()
        {
            // DeclinedOffer is a comma-terminated list of offer ids, such as "A,B,".
            if (bDeclined)
            {
                // The id with its trailing comma is appended only when that text is not already
                // present, which avoids duplicate entries.
                if (!EnvironmentManager.Instance.DeclinedOffer.Contains(EnvironmentManager.OfferPackage.Id + ","))
                {
                    EnvironmentManager.Instance.DeclinedOffer =
                        EnvironmentManager.Instance.DeclinedOffer + EnvironmentManager.OfferPackage.Id + ",";
                }
            }
            else
            {
                // Removal strips the final comma, then keeps everything up to and including the
                // last remaining comma. This drops the last entry, so "A,B," becomes "A,B" and
                // then "A,".
                EnvironmentManager.Instance.DeclinedOffer = EnvironmentManager.Instance.DeclinedOffer.Substring(0,
                    EnvironmentManager.Instance.DeclinedOffer.Length - 1);
                EnvironmentManager.Instance.DeclinedOffer = EnvironmentManager.Instance.DeclinedOffer.Substring(0,
                    EnvironmentManager.Instance.DeclinedOffer.LastIndexOf(",") + 1);
            }
        }

        private void rb_yes_Checked(object sender, RoutedEventArgs e)
        {
            bTryForFree = true;
            // Either radio choice is enough to enable Next, whatever the decline state.
            SetButton2State(true);
        }

        private void rb_no_Checked(object sender, RoutedEventArgs e)
        {
            bTryForFree = false;
            SetButton2State(true);
        }

        private void SetButton2State(bool isEnabled)
        {
            // Focus follows the state: Next gets focus when it is usable, otherwise the yes radio
            // button does, so the user is led to make a choice.
            if (isEnabled)
            {
                MainFrame.Instance.btn_2.IsEnabled = true;
                MainFrame.Instance.btn_2.Focus();
            }
            else
            {
                MainFrame.Instance.btn_2.IsEnabled = false;
                rb_yes.Focus();
            }
        }

        private void lenovooffer_loaded(object sender, RoutedEventArgs e)
        {
            // When the control is loaded, focus is set again using the button state
            // AdjustComponent left behind.
            if (MainFrame.Instance.btn_2.IsEnabled)
            {
                MainFrame.Instance.btn_2.Focus();
            }
            else
            {
                rb_yes.Focus();
            }
        }
    }
}
