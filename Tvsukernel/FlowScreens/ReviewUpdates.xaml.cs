/*
 * Shows the pending updates in three review grids (critical, recommended and optional) and lets
 * the user remove updates or mark them as deferred. The constructor stores the mode, sets up the
 * shared main-frame buttons and texts, and then builds the grids. The grids report back through
 * RemoveUpdateHandle and DeferUpdateHandle, which bring co-requisite parent panels into line with
 * their child panels and refresh the selected count and size line. The aggregate properties join
 * the three grids' lists. The panel list is cached on first read and shrinks as panels are
 * removed.
 */
using static Tvsukernel.FlowScreens.PickList;
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;
using Tvsu.Util;

namespace Tvsukernel.FlowScreens
{
    public partial class ReviewUpdates : UserControl, FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Created in SetUpdates, so every property below that reads the grids works only after the
        /// constructor has finished.
        /// </summary>
        private ReviewGrid criticalgrid;
        private ReviewGrid recommendedgrid;
        private ReviewGrid optionalgrid;
        /// <summary>
        /// Read by SetNLSTexts during construction; assigning Mode later does not re-run
        /// SetNLSTexts.
        /// </summary>
        private PickListMode mode;
        /// <summary>
        /// Counts the entries of AllUpdates whose package is not hidden, so three updates with one
        /// hidden give 2; the merged list is rebuilt on every read.
        /// </summary>
        private int UpdatesCount
        {
            get
            {
                int count = 0;
                Update[] updates = AllUpdates;

                if (updates != null)
                {
                    foreach (Update u in updates)
                        if (!u.Package.Hide)
                            count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Unlike UpdatesCount, this sums DownloadSize over every entry, hidden packages included.
        /// </summary>
        private long UpdatesSize
        {
            get
            {
                long size = 0;
                Update[] updates = AllUpdates;

                if (updates != null)
                {
                    foreach (Update u in updates)
                        size += u.DownloadSize;
                }

                return size;
            }
        }

        /// <summary>
        /// Lazily filled by ReviewUpdatePanels and later shrunk by RemoveUpdateHandle; once filled,
        /// the grids are not asked for their panels again.
        /// </summary>
        private ArrayList allReviewUpdatePanels = null;

        public Update[] UpdatesToInstall
        {
            get
            {
                // Lists are appended in critical, recommended, optional order, then passed through
                // Tools.RemoveRepeatItem before being typed back into an Update array.
                ArrayList arrUpdatesToInstall = new ArrayList();
                // To searching for Duplicate entries in the UpdatesTooInstall..
                arrUpdatesToInstall.AddRange(criticalgrid.UpdatesToInstall);
                arrUpdatesToInstall.AddRange(recommendedgrid.UpdatesToInstall);
                arrUpdatesToInstall.AddRange(optionalgrid.UpdatesToInstall);

                return (Update[])Tools.RemoveRepeatItem(arrUpdatesToInstall).ToArray(typeof(Update));
            }
        }

        public Update[] UpdatesToDefer
        {
            get
            {
                ArrayList defer = new ArrayList();
                defer.AddRange(criticalgrid.UpdatesToDefer);
                defer.AddRange(recommendedgrid.UpdatesToDefer);
                defer.AddRange(optionalgrid.UpdatesToDefer);
                // The three deferred lists are joined and passed through RemoveRepeatItem, then
                // filtered against the install list by the two-argument overload below.
                ArrayList arrUpdatesToDefer = Tools.RemoveRepeatItem(defer);

                // Reading UpdatesToInstall here rebuilds the install list from all three grids
                // again.
                ArrayList install = new ArrayList(UpdatesToInstall);

                arrUpdatesToDefer = Tools.RemoveRepeatItem(arrUpdatesToDefer, install);

                return (Update[])arrUpdatesToDefer.ToArray(typeof(Update));
            }
        }

        public Update[] AllUpdates
        {
            get
            {
                ArrayList all = new ArrayList();
                all.AddRange(criticalgrid.AllUpdates);
                all.AddRange(recommendedgrid.AllUpdates);
                all.AddRange(optionalgrid.AllUpdates);

                return (Update[])Tools.RemoveRepeatItem(all).ToArray(typeof(Update));
            }
        }

        /// <summary>
        /// Unlike AllUpdates, this list does not pass through RemoveRepeatItem, so its length can
        /// differ from AllUpdates.Length.
        /// </summary>
        public UpdateDetails[] AllUpdateDetails
        {
            get
            {
                ArrayList all = new ArrayList();
                all.AddRange(criticalgrid.AllUpdateDetails);
                all.AddRange(recommendedgrid.AllUpdateDetails);
                all.AddRange(optionalgrid.AllUpdateDetails);

                return (UpdateDetails[])all.ToArray(typeof(UpdateDetails));
            }
        }

        public PickListMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance and overwritten each time a screen runs
        /// SetUpdates.
        /// </summary>
        private static  UpdateDetails[] selectedAllUpdateDetails;
        /// <summary>
        /// Each read returns a new array copied from the cache, so loops that index this property
        /// copy the list on every access.
        /// </summary>
        public ReviewUpdate[] ReviewUpdatePanels
        {
            get
            {
                if (allReviewUpdatePanels == null)
                {
                    allReviewUpdatePanels = new ArrayList();
                    allReviewUpdatePanels.AddRange(criticalgrid.ReviewUpdatePanels);
                    allReviewUpdatePanels.AddRange(recommendedgrid.ReviewUpdatePanels);
                    allReviewUpdatePanels.AddRange(optionalgrid.ReviewUpdatePanels);
                }

                return (allReviewUpdatePanels.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[]);
            }
        }

        public static UpdateDetails[] SelectedAllUpdateDetails
        {
            get { return ReviewUpdates.selectedAllUpdateDetails; }

        }

        public void SetFocusScreen()
        {
            // Focuses btn_2, whose caption SetNLSTexts sets to the download or install text.
            MainFrame.Instance.btn_2.Focus();
        }

        /// <summary>
        /// Expects at least three handlers: eh[0] goes to btn_1, eh[1] to btn_2 and eh[2] to btn_3.
        /// Clearing first stops earlier handlers on the shared buttons from firing too. A shorter
        /// array throws IndexOutOfRangeException partway through.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_1);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_1, eh[0]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[2]);
        }

        /// <summary>
        /// Constructor. Create all updates panel, and set all updates in the beginning.
        /// </summary>
        public ReviewUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional, PickListMode m)
        {
            // Set before SetNLSTexts runs, because that method picks the heading and the btn_2
            // caption from it.
            this.mode = m;

            InitializeComponent();

            // All three buttons are enabled here; DiskCheck, run later from SetUpdates, can
            // disable btn_2 again, so this order matters.
            AdjustComponent();

            SetNLSTexts();

            // SetNLSTexts writes a zero placeholder into disksize, and the DiskCheck at the end of
            // SetUpdates replaces it with real figures.
            SetUpdates(critical, recommended, optional);
        }

        private void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;

            MainFrame.Instance.btn_1.Focusable = true;
            MainFrame.Instance.btn_2.Focusable = true;
            MainFrame.Instance.btn_3.Focusable = true;

            MainFrame.Instance.btn_1.IsEnabled = true;
            MainFrame.Instance.btn_2.IsEnabled = true;
            MainFrame.Instance.btn_3.IsEnabled = true;
        }

        /// <summary>
        /// Show the count and size of the selected updates, and disable the next button when none is left.
        /// </summary>
        private void DiskCheck(object sender, EventArgs args)
        {
            // UpdatesCount is read twice in this method, and each read rebuilds the merged update
            // list.
            disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", UpdatesCount + "", ResourceManager.GetByteSize(UpdatesSize));

            // btn_2 is only ever disabled here; AdjustComponent is what enables it.
            if (UpdatesCount == 0)
                MainFrame.Instance.btn_2.IsEnabled = false;
        }

        /// <summary>
        /// Event handling when update be removed from this UI.
        /// </summary>
        private void RemoveUpdateHandle(object sender, EventArgs args)
        {
            // The grid raises this event with the ReviewUpdate panel itself as the sender.
            ReviewUpdate rup = sender as ReviewUpdate;

            // Runs while rup is still in the cached panel list, which is why the co-requisite
            // checks skip rup explicitly.
            UpdateCoreqAfterRemoveUpdate(rup);

            // The cache is non-null here because UpdateCoreqAfterNew reads ReviewUpdatePanels
            // during construction.
            this.allReviewUpdatePanels.Remove(rup);

            DiskCheck(sender, args);
        }

        /// <summary>
        /// For each visible co-requisite parent, looks at the parent's other child panels. The
        /// parent is locked whenever another child panel remains. It is reset to UNCHECKED when no
        /// other child is unchecked and the removed panel was not checked.
        /// </summary>
        private void UpdateCoreqAfterRemoveUpdate(ReviewUpdate rup)
        {
            if (rup.UpdateDetails.Update.Detector != null && rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
            {
                ReviewUpdate[] parentUps = this.FindParentPanel(rup.UpdateDetails.Update);
                if (parentUps != null)
                {
                    for (int i = 0; i < parentUps.Length; i++)
                    {
                        if(parentUps[i] != null) {
                            bool childrenHaveUnchecked = false;
                            bool childrenHaveChecked = false;

                            ReviewUpdate[] children = this.FindChildPanel(parentUps[i].UpdateDetails.Update);

                            // With one child or none, both flags stay false, so the parent is
                            // unlocked and becomes UNCHECKED unless rup was checked.
                            if (children != null && children.Length > 1)
                            {
                                for (int j = 0; j < children.Length; j++)
                                {
                                    if (children[j] != rup)
                                    {
                                        childrenHaveUnchecked = childrenHaveUnchecked || (children[j] != null && children[j].UpdateDeferStatus != DeferStatus.CHECKED);
                                        // Any non-null sibling sets this flag, whatever its defer
                                        // status.
                                        childrenHaveChecked = childrenHaveChecked || (children[j] != null);

                                        // Both flags are already settled, so the remaining
                                        // siblings cannot change the result.
                                        if (childrenHaveUnchecked && childrenHaveChecked)
                                            break;
                                    }

                                }
                            }

                            // Example: parent P has children A and B, B is CHECKED and A is
                            // removed. childrenHaveChecked is true, so P is locked.
                            // childrenHaveUnchecked is false, so if A was unchecked, P becomes
                            // UNCHECKED.
                            parentUps[i].CanBeOperated = childrenHaveChecked ? false : true;

                            if (!childrenHaveUnchecked && rup.UpdateDeferStatus != DeferStatus.CHECKED)
                                parentUps[i].UpdateDeferStatus = DeferStatus.UNCHECKED;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handling when the update will be deferred to install later
        /// </summary>
        private void DeferUpdateHandle(object sender, EventArgs args)
        {
            // The event comes from the panel's checkbox, whose MyParent is the ReviewUpdate panel.
            ReviewUpdate rup = (sender as SUCheckbox).MyParent as ReviewUpdate;
            UpdateCoreqAfterCheckDefer(rup);
        }

        /// <summary>
        /// After a defer checkbox changes, a parent becomes CHECKED only when rup and every other
        /// non-null child are CHECKED. When rup is UNCHECKED or CANNOTDEFFER, the parent is forced
        /// to CANNOTDEFFER. In every other case the parent is left as it is.
        /// </summary>
        private void UpdateCoreqAfterCheckDefer(ReviewUpdate rup)
        {
            if (rup.UpdateDetails.Update.Detector != null && rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
            {
                ReviewUpdate[] parentUps = this.FindParentPanel(rup.UpdateDetails.Update);
                if (parentUps != null) {
                    for (int i = 0; i < parentUps.Length; i++)
                    {
                        if (parentUps[i] != null) {
                            bool childrenAllChecked = rup.UpdateDeferStatus == DeferStatus.CHECKED;
                            ReviewUpdate[] children = this.FindChildPanel(parentUps[i].UpdateDetails.Update);
                            // With one child or none, the loop is skipped and childrenAllChecked
                            // simply mirrors rup's status.
                            if (children != null && children.Length > 1)
                            {
                                for (int j = 0; j < children.Length; j++)
                                {
                                    if (children[j] != rup)
                                    {
                                        childrenAllChecked = childrenAllChecked && (children[j] == null || children[j].UpdateDeferStatus == DeferStatus.CHECKED);

                                        if (!childrenAllChecked)
                                            break;
                                    }

                                }
                            }

                            // Example: P has children A and B, and B is CHECKED. Checking A sets P
                            // to CHECKED, while unchecking A sets P to CANNOTDEFFER.
                            switch (rup.UpdateDeferStatus)
                            {
                                case DeferStatus.CHECKED:                                    
                                    if (childrenAllChecked)
                                        parentUps[i].UpdateDeferStatus = DeferStatus.CHECKED;
                                    break;
                                case DeferStatus.CANNOTDEFFER:
                                case DeferStatus.UNCHECKED:
                                    parentUps[i].UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls UpdateCoreqAfterNew on every panel for every other panel's details, which gives
        /// n×(n−1) calls, so 4 panels make 12. The first read of ReviewUpdatePanels here fills the
        /// panel cache.
        /// </summary>
        private void UpdateCoreqAfterNew()
        {
            for (int i = 0; i < ReviewUpdatePanels.Length; i++)
            {
                for (int j = 0; j < ReviewUpdatePanels.Length; j++)
                {
                    if (i != j)
                        ReviewUpdatePanels[j].UpdateCoreqAfterNew(ReviewUpdatePanels[i].UpdateDetails);
                }
            }
        }


        /// <summary>
        /// Returns the first cached panel whose update equals up under ==, or null when the update
        /// has no panel on this screen.
        /// </summary>
        private ReviewUpdate FindUpdatePanel(Update up)
        {
            for (int i = 0; i < ReviewUpdatePanels.Length; i++)
                if (ReviewUpdatePanels[i].UpdateDetails.Update == up)
                    return ReviewUpdatePanels[i];

            return null;
        }

        /// <summary>
        /// Set updates for the review grids.
        /// </summary> 
        private void SetUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional)
        {
            // Keeps the lists joined in critical, recommended, optional order in the shared static
            // field.
            selectedAllUpdateDetails = Tools.JoinLists(critical, Tools.JoinLists(recommended, optional));
            
            // Each grid receives the remove handler first and the defer handler second. The grids
            // are inserted at index 0 in reverse order, so they end up stacked as critical,
            // recommended, optional above any existing children.
            optionalgrid = new ReviewGrid(optional, new RoutedEventHandler[] { RemoveUpdateHandle, DeferUpdateHandle });
            optionalgrid.Text = ResourceManager.GetString("REVIEW_OPTIONAL_UPDATES_TEXT");
            this.sp_reviewUpdates.Children.Insert(0, optionalgrid);
            recommendedgrid = new ReviewGrid(recommended, new RoutedEventHandler[] { RemoveUpdateHandle, DeferUpdateHandle });
            recommendedgrid.Text = ResourceManager.GetString("REVIEW_RECOMMENDED_UPDATES_TEXT");
            this.sp_reviewUpdates.Children.Insert(0, recommendedgrid);
            criticalgrid = new ReviewGrid(critical, new RoutedEventHandler[] { RemoveUpdateHandle, DeferUpdateHandle });
            criticalgrid.Text = ResourceManager.GetString("REVIEW_CRITICAL_UPDATES_TEXT");
            this.sp_reviewUpdates.Children.Insert(0, criticalgrid);

            // Must run after all three grids exist, since ReviewUpdatePanels reads every grid.
            this.UpdateCoreqAfterNew();

            // Replaces the zero placeholder and disables btn_2 when no visible update remains.
            DiskCheck(this, EventArgs.Empty);
        }

        /// <summary>
        /// For each co-requisite of up, takes its panel if one is shown; otherwise it recurses into
        /// that co-requisite's own co-requisites to find the nearest shown ancestors. It returns an
        /// empty array rather than null when nothing is found.
        /// </summary>
        private ReviewUpdate[] FindParentPanel(Update up)
        {
            ArrayList parents = new ArrayList();

            if (up.Detector != null && up.Detector.CoreqUpdates != null)
            {
                for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
                {
                    ReviewUpdate rup = FindUpdatePanel(up.Detector.CoreqUpdates[i]);

                    if (rup != null)
                        parents.Add(rup);
                    else
                    {
                        ReviewUpdate[] rups = FindParentPanel(up.Detector.CoreqUpdates[i]);

                        // The recursive call always returns an array, so no null check is needed.
                        if (rups.Length != 0)
                            parents.AddRange(rups);
                    }

                }
            }

            return (parents.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[]);
        }

        /// <summary>
        /// Mirrors FindParentPanel but walks ChildUpdates, so children without a panel are replaced
        /// by their nearest shown descendants.
        /// </summary>
        private ReviewUpdate[] FindChildPanel(Update up)
        {
            ArrayList children = new ArrayList();

            if (up.Detector != null && up.Detector.ChildUpdates != null)
            {
                for (int i = 0; i < up.Detector.ChildUpdates.Length; i++)
                {
                    ReviewUpdate rup = FindUpdatePanel(up.Detector.ChildUpdates[i]);

                    if (rup != null)
                        children.Add(rup);
                    else
                    {
                        ReviewUpdate[] rups = FindChildPanel(up.Detector.ChildUpdates[i]);

                        if (rups.Length != 0)
                            children.AddRange(rups);
                    }

                }
            }

            return (children.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[]);
        }

        private void SetNLSTexts()
        {
            // NORMAL mode shows the review heading and a Download button; any other mode shows the
            // deferred heading and an Install button.
            if (this.mode.Equals(PickListMode.NORMAL))
            {
                this.tb_title.Text = ResourceManager.GetString("REVIEW_UPDATES_HEADING_TEXT");
                MainFrame.Instance.btn_2.Content = ResourceManager.GetString("DOWNLOAD_TEXT");
            }
            else
            {
                this.tb_title.Text = ResourceManager.GetString("REVIEW_DEFERRED_UPDATES_HEADING_TEXT");
                MainFrame.Instance.btn_2.Content = ResourceManager.GetString("INSTALL_TEXT");
            }

            MainFrame.Instance.btn_1.Content = ResourceManager.GetString("BACK_TEXT", "0");
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", "0");
            // A zero count and size placeholder, which DiskCheck overwrites once the grids have
            // been built.
            disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", "0", ResourceManager.GetByteSize(0));


        }
    }
}
