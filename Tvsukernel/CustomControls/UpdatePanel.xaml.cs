/*
 * A WPF row that shows one update with a title checkbox, a defer checkbox, an expander of details
 * and links. The constructor that takes an UpdateDetails fills the texts from it and shows or
 * hides parts by the update status. The two checkbox handlers write the chosen review type (NONE
 * for install, DEFER or HIDE) back into that same UpdateDetails object. Callers attach their own
 * handlers through the Set*Action methods. Property setters run through Dispatcher.Invoke, and the
 * height follows the expander state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Util;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for UpdatePanel.xaml
    /// </summary>
    public partial class UpdatePanel : UserControl
    {      
        /// <summary>
        /// Set only in UseDetails. It is false for EXPIRED, NOTSUPPORTED and INVALID, and true for
        /// every other status. With the parameterless constructor it stays false.
        /// </summary>
        private bool validupdate;
        /// <summary>
        /// Assigned only by the UpdateDetails constructor. Most members dereference it, so they
        /// need that constructor.
        /// </summary>
        private UpdateDetails updatedetails;
        /// <summary>
        /// Stored for callers; no code in this class reads it.
        /// </summary>
        private object myParent;

        #region Properties
        public object MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }
        /// <summary>
        /// Maps the three-state title checkbox to CheckState, where a null IsChecked means
        /// Indeterminate.
        /// </summary>
        public FlowScreens.CheckState UpdateCheckState
        {
            get
            {
                if (cb_title.IsChecked == null)
                    return FlowScreens.CheckState.Indeterminate;
                else if ( cb_title.IsChecked == true)
                    return FlowScreens.CheckState.Checked;
                else
                    return FlowScreens.CheckState.Unchecked;
            }
            set
            {
                // Invoke runs the delegate on the control's UI thread and waits for it, so the
                // change is done before the setter goes on.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    if (value == FlowScreens.CheckState.Indeterminate)
                        cb_title.IsChecked = null;
                    else
                        if (value == FlowScreens.CheckState.Checked)
                            cb_title.IsChecked = true;
                        else
                            cb_title.IsChecked = false;
                }));
                // The hide link is usable when the title is checked or unchecked, but not when it
                // is indeterminate.
                hl_hide.IsEnabled = (cb_title.IsChecked != null);
            }
        }


        /// <summary>
        /// A disabled defer box reads as CANNOTDEFFER whatever its check mark. Setting RESTRICTED
        /// takes the CANNOTDEFFER case because both have the value zero.
        /// </summary>
        public DeferStatus UpdateDeferStatus
        {
            get
            {
                if (!cb_deferInstall.IsEnabled)
                    return DeferStatus.CANNOTDEFFER;
                else if (cb_deferInstall.IsChecked != true)
                    return DeferStatus.UNCHECKED;
                else
                    return DeferStatus.CHECKED;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    switch (value)
                    {
                        // Clearing the mark as well as disabling it keeps the box from holding a
                        // deferral that the user cannot undo.
                        case DeferStatus.CANNOTDEFFER:
                            cb_deferInstall.IsEnabled = false;
                            cb_deferInstall.IsChecked = false;
                            break;
                        case DeferStatus.CHECKED:
                            cb_deferInstall.IsEnabled = true;
                            cb_deferInstall.IsChecked = true;
                            break;
                        case DeferStatus.UNCHECKED:
                            cb_deferInstall.IsEnabled = true;
                            cb_deferInstall.IsChecked = false;
                            break;
                    }
                }));
            }
        }

        public UpdateDetails UpdateDetails
        {
            get
            {
                return updatedetails;
            }
        }

        public Tvsu.Beans.Update Update
        {
            get { return updatedetails.Update; }
        }

        /// <summary>
        /// The setter only changes the box for VALID, DEFERRED or HIDDEN updates. For example, an
        /// EXPIRED update ignores the value and keeps its current state.
        /// </summary>
        public bool? Checked
        {
            get
            {
                return cb_title.IsChecked;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    if (updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.VALID)
                        || updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.DEFERRED)
                        || updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.HIDDEN))
                        cb_title.IsChecked = value;
                }));
            }
        }

        /// <summary>
        /// The setter keeps UpdateDetails.Expanded in step with the expander.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return ep_detail.IsExpanded;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    ep_detail.IsExpanded = value;
                    updatedetails.Expanded = value;
                }));
            }
        }
        public bool ValidUpdate
        {
            get { return validupdate; }
        }
        #endregion
        #region initiation
        private TvsuLogger logger = TvsuLogger.Instance;

        public UpdatePanel()
        {
            InitializeComponent();
            AdjustComponent();
        }
        /// <summary>
        /// updatedetails must be assigned before UseDetails, because UseDetails reads it
        /// throughout. AdjustComponent then loads the localized texts.
        /// </summary>
        public UpdatePanel(UpdateDetails ud)
        {
            InitializeComponent();
            updatedetails = ud;
            UseDetails();
            AdjustComponent();
            SetControlAccessibility(ud.Update);
        }
        private void SetControlAccessibility(Tvsu.Beans.Update up)
        {
            // The title is appended with no separator, so the name reads "...update title"
            // followed directly by the title.
            this.cb_deferInstall.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "defer installation (download only) update title" + up.Title);
            this.hl_viewdetail.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "view details update title" + up.Title);
            this.hl_viewLicense.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "view license update title" + up.Title);
            this.hl_hide.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "do not show this update update title" + up.Title);
        }
        #endregion

        #region Actions Setup Methods
        /// <summary>
        /// Each caller handler is attached to all three title states. SynchronizeBoxPackage is
        /// added after them, so it runs after the caller's handlers on the same event. Until this
        /// method is called, the title box never updates the review type.
        /// </summary>
        public void SetCheckUpdateAction(RoutedEventHandler[] eh)
        {
            for (int i = 0; i < eh.Length; i++)
            {
                cb_title.Checked += eh[i];
                cb_title.Indeterminate += eh[i];
                cb_title.Unchecked += eh[i];
            }
            cb_title.Checked += SynchronizeBoxPackage;
            cb_title.Indeterminate += SynchronizeBoxPackage;
            cb_title.Unchecked += SynchronizeBoxPackage;
        }
        /// <summary>
        /// The same handler receives both Expanded and Collapsed, so it has to read the expander
        /// state to tell them apart.
        /// </summary>
        public void SetExpandUpdateAction(RoutedEventHandler eh)
        {
            ep_detail.Expanded += eh;
            ep_detail.Collapsed += eh;
        }
        /// <summary>
        /// Adds the caller's handlers and then SynchronizeBox to both transitions of the defer box.
        /// </summary>
        public void SetDeferAction(RoutedEventHandler[] eh)
        {
            for (int i = 0; i < eh.Length; i++)
            {
                cb_deferInstall.Checked += eh[i];
                cb_deferInstall.Unchecked += eh[i];
            }
            cb_deferInstall.Checked += SynchronizeBox;
            cb_deferInstall.Unchecked += SynchronizeBox;
        }
        public void SetDetailsAction(RoutedEventHandler eh)
        {
            hl_viewdetail.Click += eh;
        }
        public void SetHideAction(RoutedEventHandler[] eh)
        {
            for (int i = 0; i < eh.Length; i++)
            {
                hl_hide.Click += eh[i];
            }
        }
        public void SetLicenseAction(RoutedEventHandler eh)
        {
            hl_viewLicense.Click += eh;
        }
        public void SetUrlAction(RoutedEventHandler eh)
        {
        }
        #endregion

        #region Setting Component
        /// <summary>
        /// Runs for both constructors. Here the defer box gets its SynchronizeBox subscription even
        /// when no defer actions are set.
        /// </summary>
        private void AdjustComponent()
        {

            
            logger.Finer("Adjusting UpdatePanel");
            SetNLSTexts();
            cb_deferInstall.Checked += SynchronizeBox;
            cb_deferInstall.Unchecked += SynchronizeBox;
        }
        private void SetNLSTexts()
        {
            // If a resource lookup throws, the assignments after it are skipped and those controls
            // keep their XAML content.
            try
            {
                logger.Finer("Loading UpdatePanel NLS Strings");
                cb_deferInstall.Content = ResourceManager.GetString("DEFER_UPDATE_TEXT");
                hl_viewdetail.TextContent = ResourceManager.GetString("VIEW_DETAILS_TEXT");
                hl_viewdetail.ToolTip = ResourceManager.GetString("VIEW_DETAILS_TEXT");
                hl_viewLicense.TextContent = ResourceManager.GetString("VIEW_LICENSE_TEXT");
                hl_viewLicense.ToolTip = ResourceManager.GetString("VIEW_LICENSE_TEXT");
                hl_hide.TextContent = ResourceManager.GetString("HIDE_UPDATE_TEXT");
            }
            catch { }
        }
        private void UseDetails()
        {
            logger.Finer("Populating UpdatePanel with Update details.");
            cb_title.TextContent = updatedetails.Update.Title;
            
            cb_title.ToolTip = updatedetails.Update.Title;
            // GetString with a second argument inserts the value into the localized text.
            tb_manufacture.Text = ResourceManager.GetString("MANUFACTURER_TEXT", updatedetails.Update.Package.Vendor.VendorValue);
            tb_version.Text = ResourceManager.GetString("VERSION_TEXT", updatedetails.Update.Package.Version);
            // The installed version is shown only when DetectVersion is set and InstalledVersion
            // is non-empty. Otherwise the line is collapsed and taken out of keyboard focus.
            if (updatedetails.Update.Package.DetectVersion != null)
            {
                string iv = updatedetails.Update.Package.InstalledVersion;
                if (iv != null && iv.Length > 0)
                {
                    tb_versionInstalled.Text = ResourceManager.GetString("INSTALLED_VERSION_TEXT", iv);
                    tb_versionInstalled.ToolTip = tb_versionInstalled.Text;
                }
                else
                {
                    tb_versionInstalled.Visibility = Visibility.Collapsed;
                    tb_versionInstalled.Focusable = false;
                }
            }
            else
            {
                tb_versionInstalled.Visibility = Visibility.Collapsed;
                tb_versionInstalled.Focusable = false;
            }
            tb_downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", 
                ResourceManager.GetByteSize(updatedetails.Update.DownloadSize));
            tb_diskspace.Text = ResourceManager.GetString("SIZE_TEXT",
                ResourceManager.GetByteSize(updatedetails.Update.DiskSpaceNeeded));
                        
            
            // A VALID update needs no status line. Every other status shows its status text, and
            // loses the defer box and the hide link, including DEFERRED and HIDDEN.
            if (updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.VALID))
            {
                tb_status.Visibility = Visibility.Collapsed;
                tb_status.Focusable = false;
                validupdate = true;
            }
            else
            {
                // These three statuses cannot be acted on, so the title box and the whole panel
                // are disabled through EnableUpdate.
                if (updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.EXPIRED)
                    || updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.NOTSUPPORTED)
                     || updatedetails.Update.Status.Equals(Tvsu.Beans.UpdateStatus.INVALID))
                {
                    validupdate = false;
                    EnableUpdate = false;
                }
                else
                {
                    validupdate = true;
                }
                tb_status.Text = ResourceManager.GetString("STATUS_TEXT", GetStatus(updatedetails.Update.Status));

                cb_deferInstall.Visibility = Visibility.Collapsed;
                cb_deferInstall.Focusable = false;
                tb_hide.Visibility = Visibility.Collapsed;
                hl_hide.Focusable = false;
            }
            if (!updatedetails.Update.LicenseAvailable)
            {
                tb_viewLicense.Visibility = Visibility.Collapsed;
                hl_viewLicense.Focusable = false;
            }
            // These blocks act only on Visibility.Hidden, which keeps layout space. Zeroing the
            // size and margin frees that space. UseDetails itself only ever sets Collapsed.
            if (tb_hide.Visibility == Visibility.Hidden)
            {
                tb_hide.Width = 0;
                tb_hide.Height = 0;
                tb_hide.Margin = new Thickness(0, 0, 0, 0);
            }
            if (tb_viewLicense.Visibility == Visibility.Hidden)
            {
                tb_viewLicense.Width = 0;
                tb_viewLicense.Height = 0;
                tb_viewLicense.Margin = new Thickness(0, 0, 0, 0);
            }
            if (tb_status.Visibility == Visibility.Hidden)
            {
                tb_status.Width = 0;
                tb_status.Height = 0;
                tb_status.Margin = new Thickness(0, 0, 0, 0);
            }
            if (cb_deferInstall.Visibility == Visibility.Hidden)
            {
                cb_deferInstall.Width = 0;
                cb_deferInstall.Height = 0;
                cb_deferInstall.Margin = new Thickness(0, 0, 0, 0);
            }
            

            
            // Gives each child control a reference back to this panel, so code that holds one of
            // those controls can reach the panel.
            cb_title.MyParent = this;
            hl_viewdetail.MyParent = this;

            hl_viewLicense.MyParent = this;
            hl_hide.MyParent = this;
            cb_deferInstall.MyParent = this;
            

        }
        /// <summary>
        /// Runs when the defer box changes. If defer is checked, the type becomes DEFER and the
        /// title is forced to checked. If defer is unchecked, the type is NONE when the title is
        /// checked or indeterminate, and HIDE when it is unchecked. Example: ticking defer on an
        /// unchecked update checks the title. SynchronizeBoxPackage then sees title true and defer
        /// true, matches neither branch, and the type stays DEFER.
        /// </summary>
        private void SynchronizeBox(object sender, EventArgs args)
        {
            if (cb_deferInstall.IsChecked == true)
            {
                updatedetails.Type = UpdateDetails.ReviewType.DEFER;
                if (cb_title.IsChecked == false)
                    cb_title.IsChecked = true;
                logger.Info("Selected to defer: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
            }
            else if ((cb_title.IsChecked == true) || (cb_title.IsChecked == null))
            {
                updatedetails.Type = UpdateDetails.ReviewType.NONE;
                logger.Info("Selected to install: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
            }
            else
            {
                updatedetails.Type = UpdateDetails.ReviewType.HIDE;
            }            
        }
        /// <summary>
        /// Unchecking the title while defer is checked clears defer and stops. Clearing defer fires
        /// SynchronizeBox, which sets HIDE because the title is now unchecked. A checked or
        /// indeterminate title with defer unchecked gives NONE. A checked title with defer checked
        /// leaves the type unchanged.
        /// </summary>
        private void SynchronizeBoxPackage(object sender, EventArgs args) //this is used when any package is unchecked, or checked
        {
            if (cb_title.IsChecked == false && cb_deferInstall.IsChecked == true)
            {
                cb_deferInstall.IsChecked = false;
                return;
            }

            if ((cb_title.IsChecked == true || cb_title.IsChecked == null) && (cb_deferInstall.IsChecked == false))
            {
                updatedetails.Type = UpdateDetails.ReviewType.NONE;
                logger.Info("Selected to install: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
            }
            else if (cb_title.IsChecked == false)
                updatedetails.Type = UpdateDetails.ReviewType.HIDE;
        }
        private string GetStatus(Tvsu.Beans.UpdateStatus status)
        {
            // Starts from the value EnumName.Of gives, and replaces it with localized text for
            // four statuses. VALID and INVALID keep that starting value.
            string rValue = Telrevex.Util.EnumName.Of(status);
            switch (status)
            {
                case Tvsu.Beans.UpdateStatus.DEFERRED:
                    rValue = ResourceManager.GetString("DEFERRED_TEXT");
                    break;
                case Tvsu.Beans.UpdateStatus.HIDDEN:
                    rValue = ResourceManager.GetString("HIDDEN_TEXT");
                    break;
                case Tvsu.Beans.UpdateStatus.EXPIRED:
                    rValue = ResourceManager.GetString("EXPIRED_TEXT");
                    break;
                case Tvsu.Beans.UpdateStatus.NOTSUPPORTED:
                    rValue = ResourceManager.GetString("NOT_SUPPORTED_TEXT");
                    break;
            }
            return rValue;
        }
        #endregion

        /// <summary>
        /// The getter reads only the title box. The setter disables or enables the title box and
        /// the whole panel together.
        /// </summary>
        private bool EnableUpdate
        {
            get { return cb_title.IsEnabled; }
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    
                    cb_title.IsEnabled = value;
                    SUUpdatePanel.IsEnabled  = value;
                }));
            }
        }

        /// <summary>
        /// 28 is the collapsed height. If the expander is already open when loaded, the expanded
        /// height is applied at once instead of waiting for an event.
        /// </summary>
        private void SUUpdatePanel_Loaded(object sender, RoutedEventArgs e)
        {
            ep_detail.ExpandDirection = ExpandDirection.Down;
            ep_detail.Expanded += new RoutedEventHandler(ep_detail_Expanded);
            ep_detail.Collapsed += new RoutedEventHandler(ep_detail_Collapsed);
            if (!ep_detail.IsExpanded)
                this.Height = 28;
            else
                ep_detail_Expanded(null, null);
            // Reads updatedetails, so loading needs the UpdateDetails constructor.
            ep_detail.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "expander update title " +  updatedetails.Update.Title);
        }
        void ep_detail_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Height = 28;
        }
        /// <summary>
        /// Only Visibility.Hidden lowers the height; a Collapsed control counts as shown. With
        /// status and defer both Hidden the height is 120, with one Hidden it is 140, and otherwise
        /// 170.
        /// </summary>
        public void ep_detail_Expanded(object sender, RoutedEventArgs e)
        {
            if (tb_status.Visibility == Visibility.Hidden && cb_deferInstall.Visibility == Visibility.Hidden)
                this.Height = 120;
            else if (tb_status.Visibility == Visibility.Hidden || cb_deferInstall.Visibility == Visibility.Hidden)
                this.Height = 140;
            else
                this.Height = 170;
        }

    }
}
