/*
 * Shows the end-of-session results for an update run. The constructor takes a ResultsInfo,
 * replaces its AC-power-ignored list with EnvironmentManager's, and calls AdjustComponent once.
 * AdjustComponent logs a summary, collapses count lines whose count is zero, adds one panel per
 * failed update and per canceled or ignored update, and then sets the localized count texts. The
 * order matters because the panel loop fills canceledIgnoredCount before SetNLSTexts reads it. A
 * failed update with a manual installer gets a link; clicking it runs that installer from the
 * update's folder, then invalidates the egather cache and restores the working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tvsu.Beans;
using Tvsu.Egather;
using Tvsu.Environment;
using Tvsu.GenericPackageInstaller;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;
using Environment_ =System.Environment;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for Results.xaml
    /// </summary>
    public partial class Results : UserControl, FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// AdjustComponent changes this object as well as reading it: it sets
        /// IgnoredUpdatesDueToACNotPlugged and turns a null list into an empty array.
        /// </summary>
        private ResultsInfo info;

        // Count of canceled updates plus updates ignored due to ac not plugged
        private int canceledIgnoredCount = 0;

        public Results(ResultsInfo info)
        {
            this.info = info;

            // Whatever the caller set here is overwritten. The value may be null, which later code
            // handles.
            this.info.IgnoredUpdatesDueToACNotPlugged = EnvironmentManager.UpdatesToIgnoreDueToNoACPower;

            // The tb_ and sp_ controls used by AdjustComponent are created here, so this call must
            // come first.
            InitializeComponent();

            AdjustComponent();
        }

        private void AdjustComponent()
        {
            // Adjust main window buttonbar
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            // Hidden rather than Collapsed, so the buttonbar keeps its layout space. Clearing
            // Focusable keeps keyboard focus off the hidden buttons.
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;

            // Readme test log info need to be filled with the failed updates

            var notInstalledSb = new StringBuilder();

            // Each list is written as a count line followed by one id per line, indented four
            // spaces. A null list writes "0". For example, canceled ids A and B give "2\n    A\n
            // B\n". The failed block is then appended after it in the same builder.
            if (info.CanceledUpdates != null)
            {
                notInstalledSb.Append(info.CanceledUpdates.Length + "\n");
                foreach (Update u in info.CanceledUpdates)
                {
                    notInstalledSb.Append("    " + u.Id + "\n");
                }
            }
            else
            {
                notInstalledSb.Append(0 + "\n");
            }


            if (info.FailedUpdates != null)
            {
                notInstalledSb.Append(info.FailedUpdates.Length + "\n");
                foreach (Update u in info.FailedUpdates)
                {
                    notInstalledSb.Append("    " + u.Id + "\n");
                }
            }
            else
            {
                notInstalledSb.Append(0 + "\n");
            }

            var ignored = new StringBuilder();


            // Same count-then-ids format as above, kept in a separate builder for its own log
            // line.
            if (info.IgnoredUpdatesDueToACNotPlugged != null)
            {
                ignored.Append(info.IgnoredUpdatesDueToACNotPlugged.Length + "\n");
                foreach (Update u in info.IgnoredUpdatesDueToACNotPlugged)
                {
                    ignored.Append("    " + u.Id + "\n");
                }
            }
            else
            {
                ignored.Append(0 + "\n");
            }
            // Installed, Deferred, Download Failed and Hidden are appended as the values of their
            // ResultsInfo members, and the two builders are appended as their built text.
            logger.Info("System updated: \n\n" +
                        "\tInstalled=" + info.InstalledUpdates +
                        "\n\tNot Installed=" + notInstalledSb +
                        "\n\tCancelled due to no AC power=" + ignored +
                        "\n\tDeferred=" + info.DeferredUpdates +
                        "\n\tDownload Failed=" + info.DownloadFailedUpdates +
                        "\n\tCanceled=" + info.CanceledUpdates +
                        "\n\tHidden=" + info.HiddenUpdates);


            // This runs while IgnoredUpdatesDueToACNotPlugged may still be null, so ArrangeItems
            // does its own null checks.
            ArrangeItems();


            // Add failed and marked as canceled to the "not installed" panels
            if (info.IgnoredUpdatesDueToACNotPlugged == null)
            {
                // Enumerable.Concat throws on a null argument, so null is replaced with an empty
                // array before the merge.
                info.IgnoredUpdatesDueToACNotPlugged = new Update[0];
            }
            Update[] canceled = (info.CanceledUpdates ?? new Update[0]).Concat(info.IgnoredUpdatesDueToACNotPlugged).ToArray();


            if (info.FailedUpdates != null)
            {
                foreach (Update u in info.FailedUpdates)
                {
                    AddFailedInstallPanel(u);
                }
            }

            if (canceled.Length > 0)
            {
                // Distinct compares by Update's equality, which is reference equality unless
                // Update overrides it. Example: canceled [A, B] and ignored [B], where both B
                // entries are the same object, give three merged entries but two panels and a
                // count of 2.
                foreach (Update u in canceled.Distinct().ToArray())
                {
                    canceledIgnoredCount++;

                    AddCanceledInstallPanel(u);
                }
            }

            SetNLSTexts();
        }

        /// <summary>
        /// Each count picks the singular resource key when it is exactly 1 and the plural key
        /// otherwise, including 0, with the number passed as the argument.
        /// </summary>
        private void SetNLSTexts()
        {
            tb_header.Text = ResourceManager.GetString("RESULTS_HEADING_TEXT");

            tb_title.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT");

            if (info.InstalledUpdates == 1)
            {
                tb_sucess.Text = ResourceManager.GetString("RESULTS_INSTALLED_TEXT", info.InstalledUpdates.ToString());
            }
            else
            {
                tb_sucess.Text = ResourceManager.GetString("RESULTS_INSTALLED_PLURAL_TEXT", info.InstalledUpdates.ToString());
            }

            int failedCount = info.FailedUpdates == null ? 0 : info.FailedUpdates.Length;

            if (failedCount == 1)
            {
                tb_failedInstall.Text = ResourceManager.GetString("RESULTS_FAILED_TEXT", failedCount.ToString());
            }
            else
            {
                tb_failedInstall.Text = ResourceManager.GetString("RESULTS_FAILED_PLURAL_TEXT", failedCount.ToString());
            }

            // This uses the deduplicated count from the AdjustComponent loop, so this method must
            // run after that loop.
            if (canceledIgnoredCount == 1)
            {
                tb_canceled.Text = ResourceManager.GetString("RESULTS_CANCELED_TEXT", canceledIgnoredCount.ToString());
            }
            else
            {
                tb_canceled.Text = ResourceManager.GetString("RESULTS_CANCELED_PLURAL_TEXT", canceledIgnoredCount.ToString());
            }

            if (info.DeferredUpdates == 1)
            {
                tb_defer.Text = ResourceManager.GetString("RESULTS_DEFERRED_TEXT", info.DeferredUpdates.ToString());
            }
            else
            {
                tb_defer.Text = ResourceManager.GetString("RESULTS_DEFERRED_PLURAL_TEXT", info.DeferredUpdates.ToString());
            }

            if (info.DownloadFailedUpdates == 1)
            {
                tb_failedDownload.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_TEXT", info.DownloadFailedUpdates.ToString());
            }
            else
            {
                tb_failedDownload.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_PLURAL_TEXT", info.DownloadFailedUpdates.ToString());
            }

            if (info.HiddenUpdates == 1)
            {
                tb_hidden.Text = ResourceManager.GetString("RESULTS_HIDDEN_TEXT", info.HiddenUpdates.ToString());
            }
            else
            {
                tb_hidden.Text = ResourceManager.GetString("RESULTS_HIDDEN_PLURAL_TEXT", info.HiddenUpdates.ToString());
            }
        }

        /// <summary>
        /// Each count line with a count of zero is hidden and its Height is set to 0. Hidden alone
        /// would still reserve the line's space, so the zero height is what closes the gap.
        /// </summary>
        private void ArrangeItems()
        {
            tb_defer.Visibility = info.DeferredUpdates > 0 ? Visibility.Visible : Visibility.Hidden;
            if (tb_defer.Visibility == Visibility.Hidden)
            {
                tb_defer.Height = 0;
            }

            tb_failedDownload.Visibility = info.DownloadFailedUpdates > 0 ? Visibility.Visible : Visibility.Hidden;
            if (tb_failedDownload.Visibility == Visibility.Hidden)
            {
                tb_failedDownload.Height = 0;
            }

            tb_hidden.Visibility = info.HiddenUpdates > 0 ? Visibility.Visible : Visibility.Hidden;
            if (tb_hidden.Visibility == Visibility.Hidden)
            {
                tb_hidden.Height = 0;
            }

            tb_sucess.Visibility = info.InstalledUpdates > 0 ? Visibility.Visible : Visibility.Hidden;
            if (tb_sucess.Visibility == Visibility.Hidden)
            {
                tb_sucess.Height = 0;
            }

            tb_failedInstall.Visibility = (info.FailedUpdates != null && info.FailedUpdates.Length > 0) ? Visibility.Visible : Visibility.Hidden;
            if (tb_failedInstall.Visibility == Visibility.Hidden)
            {
                tb_failedInstall.Height = 0;
                // With no failed updates, the manual-install list is collapsed too.
                sp_manuallInstall.Height = 0;
            }

            int ignoredCount = info.IgnoredUpdatesDueToACNotPlugged == null ? 0 : info.IgnoredUpdatesDueToACNotPlugged.Length;
            // Visibility uses the plain sum of canceled and ignored lengths, with no Distinct,
            // unlike the count shown in the text.
            tb_canceled.Visibility = ((info.CanceledUpdates == null ? 0 : info.CanceledUpdates.Length) + ignoredCount > 0) ? Visibility.Visible : Visibility.Hidden;


            if (tb_canceled.Visibility == Visibility.Hidden)
            {
                tb_canceled.Height = 0;
            }
        }

        #region IMemberFocus Members

        /// <summary>
        /// No-op implementation of the FocusScreen member.
        /// </summary>
        public void SetFocusScreen()
        {
        }


        #endregion

        #region IComponent Members

        /// <summary>
        /// No-op; this screen does not take the actions passed in.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {

        }

        #endregion

        private void AddFailedInstallPanel(Update u)
        {
            var tbUpdateName = new TextBlock();
            var tbHyperLink = new TextBlock();
            var hlLink = new SUHyperLink();
            var mPanel = new StackPanel();

            // Update name
            tbUpdateName.Name = "tb_UpdateName";
            tbUpdateName.HorizontalAlignment = HorizontalAlignment.Left;
            tbUpdateName.Text = u.Title;
            tbUpdateName.ToolTip = u.Title;

            // Hyperlink to run manual installation of the update
            hlLink.Name = "hl_InstallLink";
            hlLink.Inlines.Clear();
            hlLink.Inlines.Add(ResourceManager.GetString("RESULTS_MANUALINSTALL_LINK_TEXT"));
            // The Update travels in Tag so the click handler can get it back from the sender.
            hlLink.Tag = u;
            hlLink.Click += hl_InstallLink_Click;
            tbHyperLink.Name = "tb_InstallLink";
            tbHyperLink.HorizontalAlignment = HorizontalAlignment.Left;
            tbHyperLink.Inlines.Clear();
            tbHyperLink.Inlines.Add(hlLink);

            // The link is added only when the package has a manual installer and the update's id
            // is not in the signature-failed list; otherwise the panel shows just the name.
            if (u.Package.ManualInstall != null && !EnvironmentManager.UpdatesSignatureFailed.Contains(u.Id))
            {
                mPanel.Children.Insert(0, tbHyperLink);
            }

            // The name is inserted at index 0 after the link, so it ends up above the link.
            mPanel.Children.Insert(0, tbUpdateName);
            mPanel.Margin = new Thickness(0, 0, 0, 10);
            mPanel.Name = "manualPanel";

            // Each panel is inserted at index 0, so failed updates appear in reverse order of
            // FailedUpdates.
            sp_manuallInstall.Children.Insert(0, mPanel);
        }

        private void AddIgnoredInstallPanel(Update u)
        {
            var tbUpdateName = new TextBlock();

            // Update name
            tbUpdateName.Name = "tb_UpdateName";
            tbUpdateName.HorizontalAlignment = HorizontalAlignment.Left;
            tbUpdateName.Text = u.Title;
            tbUpdateName.ToolTip = u.Title;
        }

        private void AddCanceledInstallPanel(Update u)
        {
            var tbUpdateName = new TextBlock();

            // Update name
            tbUpdateName.Name = "tb_UpdateName";
            tbUpdateName.HorizontalAlignment = HorizontalAlignment.Left;
            tbUpdateName.Text = u.Title;
            tbUpdateName.ToolTip = u.Title;

            // Inserting at index 0 shows the updates in reverse order of the distinct merged list.
            sp_canceledInstall.Children.Insert(0, tbUpdateName);
        }



        private void hl_InstallLink_Click(object sender, EventArgs e)
        {
            SUHyperLink hlLink = (SUHyperLink)sender;
            if (hlLink.Tag != null)
            {
                Update update = (Update)hlLink.Tag;

                // ManualInstall is checked again here, since the Tag could hold an update without
                // a manual installer.
                if (update != null && update.Package.ManualInstall != null)
                {
                    ManualInstallUpdate(update);
                }
            }
        }

        private void ManualInstallUpdate(Update update)
        {
            // The installer is obtained outside the try block, so an exception here propagates
            // before the working directory changes.
            GenericPackageInstaller gpi = GenericPackageInstallerFactory.GetManualInstaller(update);

            string oldLocation = Environment_.CurrentDirectory;

            try
            {
                // PRELOAD updates use ServerURL as the working directory; every other repository
                // type uses LocalPath.
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                {
                    Environment_.CurrentDirectory = update.ServerURL;

                }
                else
                {
                    Environment_.CurrentDirectory = update.LocalPath;
                }

                int exitCode = 0;
                gpi.InstallUpdate(ref exitCode);
            }
            catch (FileNotFoundException)
            {
                // A missing file is logged without the update title; any other exception is logged
                // with the title and the exception.
                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, string.Format("File not found"));
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, string.Format("Unknown error ocurred while installing {0}", update.Title), ex);
            }
            finally
            {
                //Invalidating egather cache
                EgatherManager.InvalidateEgather();

                // The finally block runs whether the install succeeds or throws. Because the
                // current directory is process-wide, it is always put back.
                Environment_.CurrentDirectory = oldLocation;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus goes to the header once the control is loaded.
            tb_header.Focus();
        }
    }
}
