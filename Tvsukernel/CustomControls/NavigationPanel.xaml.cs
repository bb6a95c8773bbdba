/*
 * Drives a navigation column of six NavigationItem controls. The constructor fills their localized
 * captions and makes rows taller for long captions. The host then attaches one click handler per
 * item through SetActions and sets DisableItems to say which screen is active. Each DisableItems
 * assignment first undoes the bold or visibility effects of the previous value, then sets
 * IsEnabled on every item for the new value, then applies the scheduler lock mode stored by
 * ShowOptions. That mode is read only inside the setter, so ShowOptions must precede the
 * DisableItems assignment it should affect.
 */
using System.Windows.Controls;
using Tvsu.Util.Log;
using static Tvsu.Util.Tools;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for NavigationPanel.xaml
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        /// <summary>
        /// Screen states accepted by DisableItems; each one decides which items are enabled, and
        /// some also bold or restore an item.
        /// </summary>
        public enum DisableOptions
        {
            /// <summary>
            /// Welcome screen: the welcome item is disabled as the current screen and the other
            /// five are enabled.
            /// </summary>
            Welcome,
            /// <summary>
            /// Search in progress: every item is disabled, with the get-new-updates item recorded
            /// as the current one.
            /// </summary>
            Searching,
            Summary,
            Deferred,
            /// <summary>
            /// The deferred-updates item is disabled as the current screen while the rest stay
            /// enabled.
            /// </summary>
            NoneDeferred,
            /// <summary>
            /// Like Summary, but the install-deferred item is bolded instead of the get-new-updates
            /// item.
            /// </summary>
            DeferredSummary,
            Scheduler,
            History,
            Hidden,
            /// <summary>
            /// Disables all six items without marking any as current.
            /// </summary>
            All,
            None
        }

        /// <summary>
        /// Item keys understood by IsItemEnabled, one per navigation item, in the same order as the
        /// handlers passed to SetActions.
        /// </summary>
        public enum NavigationItems
        {
            Welcome,
            Search,
            Defer,
            Scheduler,
            History,
            Hidden
        }

        /// <summary>
        /// Holds the last item passed to SetNonClickableItem, that is, the item of the current
        /// screen.
        /// </summary>
        private NavigationItem currenthiddenitem;

        private readonly TvsuLogger logger = TvsuLogger.Instance;

        private readonly int gap = 5;

        /// <summary>
        /// Starts at None, which the reset step of the DisableItems setter treats as having nothing
        /// to undo.
        /// </summary>
        private DisableOptions disableitems = DisableOptions.None;

        /// <summary>
        /// Scheduler lock mode set by ShowOptions; until then it keeps the enum's default value.
        /// </summary>
        private SchedulerLockOption showingmode;

        public NavigationPanel()
        {
            InitializeComponent();
            // Captions are set before sizing so AdjustComponentSize measures the texts as they
            // stand after SetNLSTexts.
            SetNLSTexts();
            AdjustComponentSize();
        }

        /// <summary>
        /// Each item's caption is measured at font size 13; if it is wider than 145 units, its grid
        /// row is given a fixed height of 55. Items whose caption fits keep the row height from the
        /// XAML.
        /// </summary>
        private void AdjustComponentSize()
        {
            if(ResourceManager.MeasureTextSize(navi_welcome.Text, 13).Width > 145)
            {
                RowDefinition_2.Height = new System.Windows.GridLength(55);
            }
            if(ResourceManager.MeasureTextSize(navi_GetNewUpdate.Text, 13).Width > 145)
            {
                RowDefinition_3.Height = new System.Windows.GridLength(55);
            }
            if(ResourceManager.MeasureTextSize(navi_InstallDeferredUpdate.Text, 13).Width > 145)
            {
                RowDefinition_4.Height = new System.Windows.GridLength(55);
            }
            if(ResourceManager.MeasureTextSize(navi_ScheduleUpdate.Text, 13).Width > 145)
            {
                RowDefinition_5.Height = new System.Windows.GridLength(55);
            }
            if (ResourceManager.MeasureTextSize(navi_ViewHistory.Text, 13).Width > 145)
            {
                RowDefinition_6.Height = new System.Windows.GridLength(55);
            }
            if (ResourceManager.MeasureTextSize(navi_RestoreHiddenUpdate.Text, 13).Width > 145)
            {
                RowDefinition_7.Height = new System.Windows.GridLength(55);
            }
            }

        /// <summary>
        /// Fills each item's caption from ResourceManager and stores a fixed English description in
        /// its Tag, which is not localized.
        /// </summary>
        private void SetNLSTexts()
        {
            try
            {
                logger.Fine("Setting Navigation Panel NLS Strings");
                navi_welcome.navi_text.Text = ResourceManager.GetString("WELCOME_TEXT");
                navi_welcome.Tag = "welcome navigation item, to activate press space bar";

                navi_GetNewUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_GET_NEW_TEXT");
                navi_GetNewUpdate.Tag = "get new updates navigation item, to activate press space bar";

                navi_InstallDeferredUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_INSTALL_DEFERRED_TEXT");
                navi_InstallDeferredUpdate.Tag = "install deferred updates navigation item, to activate press space bar";

                tb_advanced.Text = ResourceManager.GetString("ADVANCED_TEXT");

                navi_ScheduleUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_SCHEDULE_UPDATES_TEXT");
                navi_ScheduleUpdate.Tag = "schedule update navigation item under advanced category, to activate press space bar";

                navi_ViewHistory.navi_text.Text = ResourceManager.GetString("NAVIGATION_VIEW_HISTORY_TEXT");
                navi_ViewHistory.Tag = "view installation history navigation item under advanced category, to activate press space bar";

                navi_RestoreHiddenUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_RESTORE_HIDDEN_TEXT");
                navi_RestoreHiddenUpdate.Tag = "restore hidden updates navigation item under advanced category, to activate press space bar";
            }
            catch { }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the item's layout space. Turning off Focusable stops
        /// keyboard focus from landing on the invisible item.
        /// </summary>
        private void HideScheduleItem()
        {
            navi_ScheduleUpdate.Visibility = System.Windows.Visibility.Hidden;
            navi_ScheduleUpdate.Focusable = false;
        }

        /// <summary>
        /// Marks the item for the current screen as disabled and remembers it in currenthiddenitem.
        /// </summary>
        private void SetNonClickableItem( NavigationItem itemtoreplace )
        {
            currenthiddenitem = itemtoreplace;
            itemtoreplace.IsEnabled = false;
        }

        public DisableOptions DisableItems
        {
            get
            {
                return disableitems;
            }

            // Three steps in order: undo visual changes of the old value, apply enabled states of
            // the new one, then let the scheduler lock override. The old value must still be in
            // disableitems during the first step, so it is stored only at the end.
            set
            {
                //reset
                switch( disableitems )
                {
                    case DisableOptions.Welcome:
                        navi_welcome.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case DisableOptions.Summary:
                        navi_GetNewUpdate.Bold = false;
                        break;

                    case DisableOptions.NoneDeferred:
                        navi_InstallDeferredUpdate.Bold = false;
                        navi_InstallDeferredUpdate.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case DisableOptions.DeferredSummary:
                        navi_InstallDeferredUpdate.Bold = false;
                        break;

                    case DisableOptions.Scheduler:
                        navi_ScheduleUpdate.Bold = false;
                        navi_ScheduleUpdate.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case DisableOptions.History:
                        navi_ViewHistory.Bold = false;
                        navi_ViewHistory.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case DisableOptions.Hidden:
                        navi_RestoreHiddenUpdate.Bold = false;
                        navi_RestoreHiddenUpdate.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case DisableOptions.All:
                        //do nothing, no item is disable
                        break;

                    case DisableOptions.None:
                        //do nothing, no item is disable
                        break;
                }

                //initialize which item
                switch( value )
                {
                    case DisableOptions.Welcome:
                        SetNonClickableItem( navi_welcome );

                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;

                        break;

                    case DisableOptions.Searching:
                        navi_welcome.IsEnabled = false;
                        SetNonClickableItem( navi_GetNewUpdate );
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;

                    case DisableOptions.Summary:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        // Summary keeps every item clickable and highlights get-new-updates in
                        // bold instead of disabling it.
                        navi_GetNewUpdate.Bold = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;

                    case DisableOptions.Deferred:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        SetNonClickableItem( navi_InstallDeferredUpdate );
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;

                    case DisableOptions.NoneDeferred:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        //default
                        SetNonClickableItem( navi_InstallDeferredUpdate );
                        navi_ScheduleUpdate.IsEnabled = true;

                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;

                    case DisableOptions.DeferredSummary:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.Bold = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;

                    case DisableOptions.Scheduler:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        SetNonClickableItem( navi_ScheduleUpdate );
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;

                    case DisableOptions.History:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        //current screen
                        SetNonClickableItem( navi_ViewHistory );
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;

                    case DisableOptions.Hidden:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;

                        SetNonClickableItem( navi_RestoreHiddenUpdate );
                        // Besides disabling the restore-hidden item, this case also makes the
                        // welcome item visible.
                        navi_welcome.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case DisableOptions.All:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;

                    case DisableOptions.None:
                        //default
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                }

                // Runs after the switch so it overrides any case that just enabled the schedule
                // item. Negotiation disables the item but leaves it visible.
                if( showingmode == SchedulerLockOption.Negotiation )
                {
                    navi_ScheduleUpdate.IsEnabled = false;
                }
                else if( showingmode == SchedulerLockOption.Scheduler )
                {
                    // In Scheduler mode the schedule item is disabled, hidden and unfocusable. The
                    // history and restore items are moved to grid rows 5 and 6. Repeating this on
                    // every set gives the same result.
                    navi_ScheduleUpdate.IsEnabled = false;
                    navi_ScheduleUpdate.Visibility = System.Windows.Visibility.Hidden;
                    navi_ScheduleUpdate.Focusable = false;

                    Grid.SetRow( navi_ViewHistory, 5 );
                    Grid.SetRow( navi_RestoreHiddenUpdate, 6 );
                }

                //set current value
                disableitems = value;
            }
        }

        /// <summary>
        /// Set the scheduler item option
        /// </summary>
        /// <param name="option"></param>
        public void ShowOptions( SchedulerLockOption option )
        {
            // Only stores the mode and hides the item; disabling the schedule item and moving rows
            // wait for the next DisableItems assignment.
            showingmode = option;
            if( option == SchedulerLockOption.Scheduler )
            {
                HideScheduleItem();
            }
        }

        /// <summary>
        /// Set the scheduler item option; the enabled flag has no effect
        /// </summary>
        /// <param name="option"></param>
        public void ShowOptions( SchedulerLockOption option, bool enabled )
        {
            // Same as the single-argument overload; the enabled argument is ignored.
            showingmode = option;
            if( option == SchedulerLockOption.Scheduler )
            {
                HideScheduleItem();
            }
        }

        /// <summary>
        /// Add click actions to each item
        /// </summary>
        /// <param name="eh"></param>
        public void SetActions( System.Windows.RoutedEventHandler[] eh )
        {
            // The array needs at least six handlers, in the order welcome, get new, install
            // deferred, schedule, history, restore hidden. A shorter array throws
            // IndexOutOfRangeException partway, leaving earlier items wired. Handlers are added
            // with +=, so calling this twice makes each click run both sets.
            navi_welcome.Click += eh[0];
            navi_GetNewUpdate.Click += eh[1];
            navi_InstallDeferredUpdate.Click += eh[2];
            navi_ScheduleUpdate.Click += eh[3];
            navi_ViewHistory.Click += eh[4];
            navi_RestoreHiddenUpdate.Click += eh[5];
        }

        /// <summary>
        /// check if the item is enabled
        /// </summary>
        /// <param name="which"></param>
        /// <returns></returns>
        public bool IsItemEnabled( NavigationItems which )
        {
            // Stays false for any value outside the six named members, since no case matches it.
            bool result = false;
            switch( which )
            {
                case NavigationItems.Welcome:
                    result = navi_welcome.IsEnabled;
                    break;

                case NavigationItems.Search:
                    result = navi_GetNewUpdate.IsEnabled;
                    break;

                case NavigationItems.Defer:
                    result = navi_InstallDeferredUpdate.IsEnabled;
                    break;

                case NavigationItems.Scheduler:
                    // Reports IsEnabled only; a schedule item hidden in Scheduler mode is also
                    // disabled, so it reads false.
                    result = navi_ScheduleUpdate.IsEnabled;
                    break;

                case NavigationItems.History:
                    result = navi_ViewHistory.IsEnabled;
                    break;

                case NavigationItems.Hidden:
                    result = navi_RestoreHiddenUpdate.IsEnabled;
                    break;
            }
            return result;
        }
    }
}
