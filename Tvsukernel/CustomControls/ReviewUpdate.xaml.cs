/*
 * Builds one row of the update review list from an UpdateDetails: it fills in title, vendor,
 * version, sizes and status, shows or collapses the detail link, license link, defer checkbox and
 * status line, and lists hidden or deferred co-requisite updates found by walking
 * Detector.CoreqUpdates recursively. The detailed constructor depends on its order. UseDetails
 * fills the fields and the update list is seeded. AddCoreqPanel then appends co-requisites and
 * sets the flag that AdjustComponent reads, and SetControlAccessibility reads the button text that
 * AdjustComponent set. Owners attach handlers through the Set...Action methods and read results
 * through UpdateDeferStatus and UpdateList, while toggling the defer checkbox rewrites the
 * details' Type.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Nls;
using Tvsukernel.Logic;
using Tvsukernel.FlowScreens;
using Tvsu.Beans;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for ReviewUpdate.xaml
    /// </summary>
    public partial class ReviewUpdate : UserControl
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// The details this row shows. AdjustDefer rewrites their Type whenever the defer checkbox
        /// is checked or unchecked. They stay null when the parameterless constructor is used.
        /// </summary>
        private UpdateDetails updatedetails;
        /// <summary>
        /// AddCoreqPanel sets this once a visible co-requisite row has been added. AdjustComponent
        /// reads it to decide whether the co-requisite caption is shown or collapsed.
        /// </summary>
        private bool isExistCoreqUpdate = false;
        /// <summary>
        /// Holds the main update first, then each hidden or deferred co-requisite not already
        /// selected elsewhere, including co-requisites whose package is marked Hide and so get no
        /// visible row.
        /// </summary>
        private ArrayList updateList;

        public UpdateDetails UpdateDetails
        {
            get { return updatedetails; }
        }

        public Update[] UpdateList
        {
            // Copies the list into a new typed array on every read, so changing the returned array
            // does not change this row's list.
            get { return (Update[])updateList.ToArray(typeof(Update)); }
        }

        /// <summary>
        /// Returns the selected DeferStatus. This does not return null.
        /// Pre-conditions: none.
        /// Post-conditions: A valid DeferStatus has been returned.
        /// </summary>
        public DeferStatus UpdateDeferStatus
        {
            get
            {
                // A disabled checkbox means CANNOTDEFFER whatever its check state; otherwise the
                // check state picks CHECKED or UNCHECKED. For example, enabled and unchecked gives
                // UNCHECKED.
                return (!cb_deferInstall.IsEnabled) ? DeferStatus.CANNOTDEFFER : (!cb_deferInstall.IsChecked.Value) ? DeferStatus.UNCHECKED : DeferStatus.CHECKED;
            }
            set
            {
                // Runs on the UI thread through Dispatcher.Invoke, so callers on other threads may
                // set it. Each status fixes both the enabled and checked state, and any other
                // value changes nothing.
                Dispatcher.Invoke(new Action(() =>
                {
                    switch (value)
                    {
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
                        default:
                            break;
                    }
                }));
            }
        }

        /// <summary>
        /// Use this property to determine if the Update can be removed or unhided 
        /// </summary>
        public bool CanBeOperated
        {
            // The getter reads the button state directly, while the setter marshals the change
            // onto the UI thread.
            get { return btn_removeOrUnhide.IsEnabled; }
            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    btn_removeOrUnhide.IsEnabled = value;
                }));
            }
        }

        /// <summary>
        /// Constructor method. Used specifically for ReviewControls. Must be
        /// called with UpdateDetails.
        /// </summary>
        /// Pre-condition: n/a
        /// Post-condition: ReviewUpdate object created
        public ReviewUpdate()
        {
            // No details or update list are set here; only the text and layout adjustments run.
            InitializeComponent();
            AdjustComponent();
        }

        public ReviewUpdate(UpdateDetails ud)
        {
            InitializeComponent();
            // The details must be stored before UseDetails and AdjustComponent run, because both
            // read them.
            updatedetails = ud;
            UseDetails();
            // The list must exist before AddCoreqPanel appends to it, and the main update is
            // always its first entry.
            updateList = new ArrayList();
            updateList.Add(updatedetails.Update);
            // Only rows for updates that will be installed, whether deferred or not, get a
            // co-requisite panel; HIDDEN rows do not.
            if (updatedetails.Type.Equals(UpdateDetails.ReviewType.VISIBLE)
                || updatedetails.Type.Equals(UpdateDetails.ReviewType.VISIBLESUBSCRIPTION))
                AddCoreqPanel(ud.Update);
            // Runs after AddCoreqPanel so that isExistCoreqUpdate is final when the caption
            // visibility is decided.
            AdjustComponent();
            // Runs last because it reads the button text that SetNLSTexts, called from
            // AdjustComponent, put in place.
            SetControlAccessibility(ud.Update);
        }

        private void SetControlAccessibility(Update up)
        {

            // Each automation name ends with the update title, so the same control in different
            // rows gets a distinct name.
            this.btn_removeOrUnhide.SetValue(AutomationProperties.NameProperty, this.btn_removeOrUnhide.Content.ToString() + "button update title" + up.Title);
            this.hl_viewDetail.SetValue(AutomationProperties.NameProperty, "update title" + up.Title);
            this.hl_viewLicense.SetValue(AutomationProperties.NameProperty, "update title" + up.Title);
            this.cb_deferInstall.SetValue(AutomationProperties.NameProperty, "defer installation (download only) update title" + up.Title);
        }

        public void SetDeferAction(RoutedEventHandler eh)
        {
            // Handlers are added, not replaced, so calling this twice attaches them twice. They
            // fire on every toggle along with AdjustDefer, which AdjustComponent attached.
            cb_deferInstall.Checked += eh;
            cb_deferInstall.Unchecked += eh;
        }

        public void SetDetailsAction(RoutedEventHandler eh)
        {
            hl_viewDetail.Click += eh;
        }

        public void SetDeclineAction(RoutedEventHandler eh)
        {
        }

        public void SetLicenseAction(RoutedEventHandler eh)
        {
            hl_viewLicense.Click += eh;
        }

        public void SetReviewAction(RoutedEventHandler eh)
        {
            btn_removeOrUnhide.Click += eh;
        }

        // used when new controls are added. If this update is a coreq
        // of the new one, disable its removal and, unless the new one
        // is deferred, its deferment
        public void UpdateCoreqAfterNew(UpdateDetails upd)
        {
            // Collects every update reachable through co-requisite links from the newly added
            // update.
            Update[] temp = FindAllCoreqUpdates(upd.Update);
            if (temp != null)
                foreach (Update t in temp)
                    if (updatedetails != upd
                        && updatedetails.Update == t)
                    {
                        // This row's update is needed by the new one, so removal is disabled. If
                        // the new update is deferred (VISIBLESUBSCRIPTION), this one may still be
                        // deferred; otherwise deferral is locked off.
                        btn_removeOrUnhide.IsEnabled = false;
                        if (upd.Type != UpdateDetails.ReviewType.VISIBLESUBSCRIPTION)
                            UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                    }
        }

        /// <summary>
        /// Method to add a bunch of events to the ReviewUpdate all at once.
        /// </summary>
        /// <param name="eh">Array of event handlers</param>
        public void SetUpdateActions(RoutedEventHandler[] eh)
        {
            // Expects an array of at least four handlers. Index 0 goes to the details link, 1 to
            // the license link and 3 to the remove or unhide button.
            hl_viewDetail.Click += eh[0];
            hl_viewLicense.Click += eh[1];
            btn_removeOrUnhide.Click += eh[3];
        }

        private void AdjustDefer(object sender, EventArgs args)
        {
            // Keeps the details' Type in step with the checkbox. Checked means
            // VISIBLESUBSCRIPTION; unchecked or indeterminate means VISIBLE.
            if (cb_deferInstall.IsChecked == true)
                updatedetails.Type = UpdateDetails.ReviewType.VISIBLESUBSCRIPTION;
            else
                updatedetails.Type = UpdateDetails.ReviewType.VISIBLE;
        }

        private void AdjustComponent()
        {
            logger.Finer("Adjusting UpdatePanel");
            SetNLSTexts();
            tb_coreq.Focusable = false;
            if (isExistCoreqUpdate == true)
            {
                tb_coreq.Visibility = Visibility.Visible;                

            }
            else
            {
                // Hidden still reserves layout space in WPF, so the height is also set to zero
                // when there are no co-requisites.
                tb_coreq.Visibility = Visibility.Hidden;               
                tb_coreq.Height = 0;
            }
            
            // These handlers are attached after UseDetails may already have pre-checked the box,
            // so that initial check does not run AdjustDefer.
            cb_deferInstall.Checked += new RoutedEventHandler(AdjustDefer);
            cb_deferInstall.Unchecked += new RoutedEventHandler(AdjustDefer);
        }

        // returns the width of the Remove button for the active language
        private double GetRemoveButtonWidth()
        {
            if ((NlsResources.Instance.ActiveLanguage.ToLower() == "fi") || (NlsResources.Instance.ActiveLanguage.ToLower() == "it"))
            {
                return 150;
            }
            else if ((NlsResources.Instance.ActiveLanguage.ToLower() == "nl") || (NlsResources.Instance.ActiveLanguage.ToLower() == "jp"))
            {
                return 120;
            }
            else
            {
                return 90;
            }
        }
        
        // set all the display values to the correct NLS
        private void SetNLSTexts()
        {
            // Any exception while loading texts is discarded, which leaves the texts set before it
            // in place and the later ones unset.
            try
            {
                logger.Finer("Loading ReviewUpdate NLS Strings");
                cb_deferInstall.Content = ResourceManager.GetString("DEFER_UPDATE_TEXT");
                hl_viewDetail.TextContent = ResourceManager.GetString("VIEW_DETAILS_TEXT");
                hl_viewLicense.TextContent = ResourceManager.GetString("VIEW_LICENSE_TEXT");
                tb_coreq.Text = ResourceManager.GetString("COREQ_PANEL_TEXT", updatedetails.Update.Title);
                tb_coreq.ToolTip = ResourceManager.GetString("COREQ_PANEL_TEXT", updatedetails.Update.Title);               
                // HIDDEN rows offer Unhide, while VISIBLE, VISIBLESUBSCRIPTION and any other type
                // offer Remove.
                switch (updatedetails.Type)
                {
                    case UpdateDetails.ReviewType.VISIBLE:
                    case UpdateDetails.ReviewType.VISIBLESUBSCRIPTION:
                        btn_removeOrUnhide.Content = ResourceManager.GetString("REMOVE_TEXT");
                        break;
                    case UpdateDetails.ReviewType.HIDDEN:
                        btn_removeOrUnhide.Content = ResourceManager.GetString("UNHIDE_TEXT");
                        break;
                    default:
                        btn_removeOrUnhide.Content = ResourceManager.GetString("REMOVE_TEXT");
                        break;
                }
            }
            catch { }
        }

        // from the detail object, customize the flags to appropriately
        // disable and populate the screen
        private void UseDetails()
        {
            logger.Finer("Populating ReviewUpdates with Update details.");
            // Starts with the detail link, license link and defer checkbox hidden and unfocusable,
            // then re-enables them case by case below.
            tb_viewDetail.Visibility = Visibility.Hidden;
            tb_license.Visibility = Visibility.Hidden;
            cb_deferInstall.Visibility = Visibility.Hidden;
            hl_viewDetail.Focusable = false;
            hl_viewLicense.Focusable = false;
            cb_deferInstall.Focusable = false;
            tb_title.Text = updatedetails.Update.Title;
            tb_title.ToolTip = updatedetails.Update.Title;
            tb_manufacture.Text = ResourceManager.GetString(
                "MANUFACTURER_TEXT", updatedetails.Update.Package.Vendor.VendorValue);
            tb_version.Text = ResourceManager.GetString(
                "VERSION_TEXT", updatedetails.Update.Package.Version);
            tb_downloadSize.Text = ResourceManager.GetString(
                "DOWNLOAD_SIZE_TEXT", ResourceManager.GetByteSize(updatedetails.Update.DownloadSize));
            tb_diskspace.Text = ResourceManager.GetString(
                "SIZE_TEXT", ResourceManager.GetByteSize(updatedetails.Update.DiskSpaceNeeded));
            // Only an AVAILABLE update can be deferred. Its status line is hidden and the defer
            // checkbox is shown, already checked when the details say VISIBLESUBSCRIPTION. Any
            // other status shows a status line instead.
            if (updatedetails.Update.Status.Equals(UpdateStatus.AVAILABLE))
            {
                tb_status.Visibility = Visibility.Hidden;
                tb_status.Focusable = false;
                cb_deferInstall.Visibility = Visibility.Visible;
                cb_deferInstall.Focusable = true;
                if (updatedetails.Type.Equals(UpdateDetails.ReviewType.VISIBLESUBSCRIPTION))
                    cb_deferInstall.IsChecked = true;
            }
            else
            {
                tb_status.Text = ResourceManager.GetString(
                    "STATUS_TEXT", GetStatus(updatedetails.Update.Status));
            }
            // The detail link is offered only for HIDDEN rows, and the license link only when the
            // update also has a license available.
            if (updatedetails.Type.Equals(UpdateDetails.ReviewType.HIDDEN))
            {
                tb_viewDetail.Visibility = Visibility.Visible;
                hl_viewDetail.Focusable = true;
                if (updatedetails.Update.LicenseAvailable)
                {
                    tb_license.Visibility = Visibility.Visible;
                    hl_viewLicense.Focusable = true;
                }
            }
            // collapse those elements that stay hidden
            if (tb_viewDetail.Visibility == Visibility.Hidden)
            {
                // Hidden keeps an element's layout slot in WPF, so width, height and margin are
                // zeroed to close the gap it would leave.
                tb_viewDetail.Width = 0;
                tb_viewDetail.Height = 0;
                tb_viewDetail.Margin = new Thickness(0.0);
            }
            if (tb_license.Visibility == Visibility.Hidden)
            {
                tb_license.Width = 0;
                tb_license.Height = 0;
                tb_license.Margin = new Thickness(0.0);
            }
            if (cb_deferInstall.Visibility == Visibility.Hidden)
            {
                cb_deferInstall.Width = 0;
                cb_deferInstall.Height = 0;
                cb_deferInstall.Margin = new Thickness(0.0);
            }
            if (tb_status.Visibility == Visibility.Hidden)
            {
                tb_status.Width = 0;
                tb_status.Height = 0;
                tb_status.Margin = new Thickness(0.0);
            }
            // Each child control records this row, so code that holds only the child can reach its
            // owning ReviewUpdate.
            btn_removeOrUnhide.MyParent = this;
            hl_viewDetail.MyParent = this;
            hl_viewLicense.MyParent = this;
            cb_deferInstall.MyParent = this;
        }

        // convert the UpdateStatus (ENUM) into something
        // meaningful to show to the user
        private string GetStatus(UpdateStatus status)
        {
            // Falls back to the enum's name. Only DEFERRED and HIDDEN are replaced with localized
            // text, so any other status is shown by its raw name.
            string s = Telrevex.Util.EnumName.Of(status);
            switch (status)
            {
                case UpdateStatus.DEFERRED:
                    s = ResourceManager.GetString("DEFERRED_TEXT");
                    break;
                case UpdateStatus.HIDDEN:
                    s = ResourceManager.GetString("HIDDEN_TEXT");
                    break;
                default: break;
            }
            return s;
        }

        // adds one coreq update to the list of coreqs in the panel
        private void AddCoreqUpdate(CoreqUpdate cu)
        {
            // The first row added makes the panel and caption visible. Each row adds 50 to the
            // panel height, so three rows add 150.
            if (sp_coreq.Visibility == Visibility.Hidden)
            {
                sp_coreq.Visibility = Visibility.Visible;
                tb_coreq.Visibility = Visibility.Visible;
            }
            sp_coreq.Children.Add(cu);
            sp_coreq.Height += 50;
        }

        // recursively go thru the update to find the coreq updates
        private Update[] FindAllCoreqUpdates(Update up)
        {
            return FindAllCoreqUpdates(up, new ArrayList());
        }

        /// <summary>
        /// Depth-first walk in which visited holds every update already expanded, so cycles end,
        /// and coreqs is kept free of duplicates with Contains. The start update itself can appear:
        /// if A needs B and B needs A, the result for A is [B, A].
        /// </summary>
        private Update[] FindAllCoreqUpdates(Update up, ArrayList visited)
        {
            ArrayList coreqs = new ArrayList();
            visited.Add(up);
            if (up.Detector != null && up.Detector.CoreqUpdates != null)
                foreach (Update u in up.Detector.CoreqUpdates)
                {
                    if (u != null)
                    {
                        if (!coreqs.Contains(u))
                            coreqs.Add(u);
                        // Only descends into updates that have their own co-requisite list and
                        // have not been expanded yet.
                        if (u.Detector != null && u.Detector.CoreqUpdates != null && !visited.Contains(u))
                        {
                            Update[] updates = FindAllCoreqUpdates(u, visited);
                            if (updates != null)
                                foreach (Update tu in updates)
                                    if (!coreqs.Contains(tu))
                                        coreqs.Add(tu);
                        }
                    }
                }
            // Returns an empty array, never null, when no co-requisites are found.
            return (Update[])coreqs.ToArray(typeof(Update));
        }

        // start only from the review control updates to go thru the
        // coreqs and add the non-visible ones as causes
        private void AddCoreqPanel(Update up)
        {
            // Only co-requisites whose status is HIDDEN or DEFERRED are considered below.
            Update[] updates = FindAllCoreqUpdates(up);
            foreach (Update u in updates)
                if (u.Status == UpdateStatus.HIDDEN || u.Status == UpdateStatus.DEFERRED)
                {
                    // A co-requisite already among the updates selected on the review screen,
                    // compared with Equals, is skipped entirely. When there is no selection,
                    // nothing is skipped.
                    UpdateDetails[] uds = ReviewUpdates.SelectedAllUpdateDetails;
                    if (uds != null)
                    {
                        bool alreadySelected = false;
                        foreach (UpdateDetails ud in uds)
                            if (u.Equals(ud.Update))
                            {
                                alreadySelected = true;
                                break;
                            }
                        if (alreadySelected)
                            continue;
                    }

                    // An update whose package is marked Hide gets no visible row but is still
                    // added to the update list.
                    if (!u.Package.Hide)
                    {
                        CoreqUpdate cu = new CoreqUpdate(u);
                        AddCoreqUpdate(cu);
                        isExistCoreqUpdate = true;
                    }
                    updateList.Add(u);
                }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a visible co-requisite caption, the row's height is fixed at 120.
            if (tb_coreq.Visibility == Visibility.Hidden)
            {
                Height = 120;
            }
        }


    }
}
