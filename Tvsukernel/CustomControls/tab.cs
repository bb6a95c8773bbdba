/*
 * Shows one group of updates as a list of UpdatePanel rows, with a select-all checkbox and an
 * expand/collapse-all toggle kept in step with the rows. Each panel is held in two parallel
 * collections, the visual sp_updateList.Children and the ArrayList updatelist, and some panels are
 * also indexed by update id in a hashtable. AddUpdate builds a panel and, through InitUpdatePanel,
 * hands it the handlers stored earlier by the Set* methods. Because those handler values are
 * copied at that moment, the Set* methods must run before AddUpdate. Panels report back through
 * CheckUpdate, ExpandCollapseUpdate and HideUpdate, and the properties total counts and sizes over
 * checked or valid panels.
 */
namespace Tvsukernel.CustomControls
{
    using Tvsukernel.FlowScreens;
    using Tvsukernel.Logic;

    using System;
    using System.Collections;
    
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;

    using Tvsu.Beans;
    using Tvsu.Environment;
    using Tvsu.Util;
    using Tvsu.Util.Log;

    using Telrevex.XmlPackageProcessor;

	/// <summary>
    /// Interaction logic for Tab.xaml
    /// </summary>
    public partial class Tab : UserControl
    {
        #region Members
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Shared environment singleton; HideUpdate lowers its count of pending critical updates.
        /// </summary>
        private Tvsu.Environment.EnvironmentManager env = Tvsu.Environment.EnvironmentManager.Instance;
		
		private SeverityType severitytype;

        /// <summary>
        /// Panels in insertion order; it holds the same panels as sp_updateList.Children because
        /// InitUpdatePanel adds to both and HideUpdate removes from both, so properties may total
        /// over either one.
        /// </summary>
        private ArrayList updatelist;
        /// <summary>
        /// Keyed by update Id. Hashtable.Add throws ArgumentException if the same id is added
        /// twice.
        /// </summary>
        private Hashtable updatehash;

        /// <summary>
        /// A resource key, not display text; the TabName getter turns it into the shown title.
        /// </summary>
        private string tabname = string.Empty;

        /// <summary>
        /// Handlers stored by the Set* methods and SetActions, then passed to each new panel in
        /// InitUpdatePanel.
        /// </summary>
        private RoutedEventHandler diskCheckHandler;
        private RoutedEventHandler coreqCheckHandler;
        private RoutedEventHandler deferHandler;
        private RoutedEventHandler detailshandler;
        private RoutedEventHandler licensehandler;
        private RoutedEventHandler urlhandler;
        private RoutedEventHandler hidehandler;
        private RoutedEventHandler coreqhandler;
        private RoutedEventHandler hideCheckHandler;

        /// <summary>
        /// State of the expand/collapse-all toggle. ExpandCollapseAll flips it, and
        /// ExpandCollapseUpdate sets it when every panel or no panel is expanded.
        /// </summary>
        private bool expandedall;
        /// <summary>
        /// True only while SelectDeselectAll is unchecking panels, so handlers that run during that
        /// loop can read it through isUncheckAll.
        /// </summary>
        private bool inUncheckAll;
        #endregion

        #region Properties		
		public int UpdateCount
        {
            get
            {
                return updatelist.Count;
            }
        }
		
        /// <summary>
        /// Counts every panel whose Checked is not false, walking the visual children.
        /// </summary>
        public int UpdatesCheckedCount
        {
            get
            {
                int total = 0;
                foreach (UpdatePanel p in sp_updateList.Children)
                {
                    if (p.Checked != false)
                    {
                        total ++;
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// Sums the same values as DownloadSize, but walks sp_updateList.Children instead of
        /// updatelist.
        /// </summary>
        public long UpdatesSize
        {
            get
            {
                long totalsize = 0;
                foreach (UpdatePanel p in sp_updateList.Children)
                {
                    if (p.Checked != false)
                    {
                        totalsize += p.Update.DownloadSize;
                    }
                }
                return totalsize;
            }
        }
        /// <summary>
        /// Get the name of this tab
        /// </summary>
        public string TabName
        {
            get
            {
                // The resource string is formatted with the valid-update count, so a tab with
                // three valid panels passes "3" as the argument.
                return ResourceManager.GetString(tabname, new string[] { ValidUpdatesCount.ToString() });
            }
            set
            {
                this.tabname = value;
            }
        }
		
        /// <summary>
        /// Casts every child to UpdatePanel, so any other kind of child would throw
        /// InvalidCastException.
        /// </summary>
        public int ValidUpdatesCount
        {
            get
            {
                int count = 0;
                foreach (Object c in sp_updateList.Children)
                {
                    if (((UpdatePanel)c).ValidUpdate)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public Tvsu.Util.UpdateDetails[] UpdateDetails
        {
            get
            {
                // The array is sized with the same ValidUpdate filter that fills it, so i never
                // passes its end. For example, five panels with three valid ones give a length of
                // 3, in display order.
                UpdateDetails[] list =  new UpdateDetails[ValidUpdatesCount];

                int i = 0;
                foreach (UpdatePanel p in sp_updateList.Children)
                {
                    if (p.ValidUpdate)
                    {
                        list[i++] = p.UpdateDetails;
                    }
                } 
 
                return list;
            }
        }
		
		public long DiskSpaceNeeded
        {
            get
            {
                long spaceNeeded = 0;
                // Totals only checked panels, e.g. two checked panels needing 100 and 250 give
                // 350.
                foreach (UpdatePanel p in updatelist)
                {
                    if (p.Checked != false)
                    {
                        spaceNeeded += p.Update.DiskSpaceNeeded;
                    }
                }
                return spaceNeeded;
            }
        }
		
		public long DownloadSize
        {
            get
            {
                long spaceNeeded = 0;
                foreach (UpdatePanel p in updatelist)
                {                    
					if (p.Checked != false)
					{
                        spaceNeeded += p.Update.DownloadSize;
					}
                }
                return spaceNeeded;
            }
        }

        public ArrayList UpdatesList
        {
            get
            {
                return updatelist;
            }
        }

        public bool isUncheckAll
        {
            get
            {
                return inUncheckAll;
            }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// InitializeComponent must come before AdjustComponent, which uses the named XAML elements
        /// and creates the collections.
        /// </summary>
        public Tab()
        {
            logger.Fine("Creating Pick List Tab");
            this.InitializeComponent(); 
			this.AdjustComponent();
        }
		
		public Tab(SeverityType type)
        {
            logger.Fine("Creating Pick List Tab");
			this.severitytype = type;
            this.InitializeComponent();
            this.AdjustComponent();
        }
        #endregion

        #region Public
		public void HideUpdate(UpdatePanel upp)
        {            
            // Removing the panel from both collections first means the CheckUpdate call below
            // recomputes select-all over the remaining panels only.
            if (upp != null)
            {
                sp_updateList.Children.Remove(upp);
                updatelist.Remove(upp);
                upp.Checked = false;
                CheckUpdate(this, EventArgs.Empty);

                // Once the last panel is gone, the list-wide controls go back to the disabled
                // state set in AdjustComponent.
                if (updatelist.Count == 0)
                {
                    cb_selectAll.IsEnabled = false;
                    tb_expander.IsEnabled = false;
                    img_expand_collapse.IsEnabled = false;
                    img_expand_collapse.Source = ResourceManager.ExpandDisabled;
                }

				if (upp.Update.Package != null && upp.Update.Package.Severity.Type == SeverityType.CRITICAL)
				{
                    env.NumberOfCriticalPending--;
					// The decrement is clamped so the shared counter never drops below zero.
					if (env.NumberOfCriticalPending < 0)
					{
						env.NumberOfCriticalPending = 0;
					}
				}
            }
            
            // Focus moves to the help button even when upp is null.
            Keyboard.Focus(MainFrame.Instance.BtnHelp);
        }
		
		/// <summary>
		/// A panel counts when it is expanded or invalid, so invalid panels never stop an "all
		/// expanded" result. Example: four panels, one invalid and three expanded, give 4 == 4, so
		/// the toggle switches to collapse-all. Any mixed count leaves the toggle unchanged.
		/// </summary>
		public void ExpandCollapseUpdate(object sender, RoutedEventArgs args)
        {
            int count = 0;
            foreach (UpdatePanel p in sp_updateList.Children)
            {
                if ((p.ep_detail.IsExpanded) || !p.ValidUpdate)
                {
                    count++;
                }
            }
            if (count == updatelist.Count)
            {
                this.tb_expander.Text = ResourceManager.GetString("COLLAPSE_ALL_TEXT");
                this.tb_expander.SetValue(AutomationProperties.NameProperty, "COLLAPSE ALL to activate press space bar");
                this.img_expand_collapse.Source = ResourceManager.Collapse;
                this.expandedall = true;
            }
            else if (count == 0)
            {
                this.tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
                this.tb_expander.SetValue(AutomationProperties.NameProperty, "EXPAND ALL to activate press space bar");
                this.img_expand_collapse.Source = ResourceManager.Expand;
                this.expandedall = false;
            }
        }

        /// <summary>
        /// Invalid panels count as checked. Example: three panels, one invalid and two checked,
        /// give 3 == 3, so select-all becomes checked. With no panels, 0 == 0 also checks it.
        /// </summary>
        public void CheckUpdate(object sender,EventArgs args)
        {
            int count = 0;
            foreach (UpdatePanel p in sp_updateList.Children)
            {
                if (p.Checked != false || !(p.ValidUpdate))
                {
                    count++;
                }
            }
            if (count == updatelist.Count)
            {
                cb_selectAll.IsChecked = true;                
            }
            else
            {
                this.cb_selectAll.IsChecked = false;
            }
        }
		
		public void SetDiskHandler(RoutedEventHandler eh)
        {
            this.diskCheckHandler = eh;
        }

        /// <summary>
        /// Handlers run in subscription order, so this one runs after SelectDeselectAll, which
        /// AdjustComponent attached first.
        /// </summary>
        public void SetCheckAllHandler(RoutedEventHandler eh)
        {
            //Appending instead of overriding
            this.cb_selectAll.Click += eh;
        }

        public void SetCoreqCheckHandler(RoutedEventHandler eh)
        {
            this.coreqCheckHandler = eh;
        }

        public void SetDeferHandler(RoutedEventHandler eh)
        {
            this.deferHandler = eh;
        }

        public void SetHideCheckHandler(RoutedEventHandler eh)
        {
            this.hideCheckHandler = eh;
        }
		
		/// <summary>
		/// Reads indexes 0, 1, 2, 4 and 5 and ignores index 3. An array shorter than six elements
		/// throws IndexOutOfRangeException.
		/// </summary>
		public void SetActions(RoutedEventHandler[] eh)
        {
            this.detailshandler = eh[0];
            this.licensehandler = eh[1];
            this.hidehandler = eh[2];
            this.urlhandler = eh[4];
            this.coreqhandler = eh[5];
        }
		
        public void AddUpdate(Update ud)
        {
            UpdatePanel up = new UpdatePanel(new UpdateDetails(ud));
            this.InitUpdatePanel(up);
            // Only Validated or ActionNeeded updates are indexed by id, while every update still
            // gets a panel.
            if (ud.Status.Equals(UpdateStatus.Validated) || ud.Status.Equals(UpdateStatus.ActionNeeded))
            {
                this.updatehash.Add(ud.Id, up);
            }
            this.SetTabOrder();
            this.tb_expander.IsEnabled = true;
            this.img_expand_collapse.Source = ResourceManager.Expand;

            // Select-all and the expand image are enabled only by a valid panel, so a tab holding
            // just invalid updates keeps its checkbox disabled.
            if (up.ValidUpdate)
            {
                this.cb_selectAll.IsEnabled = true;
                this.tb_expander.IsEnabled = true;
                this.img_expand_collapse.IsEnabled = true;
                this.img_expand_collapse.Source = ResourceManager.Expand;
            }

            // Critical packages start checked. This happens after InitUpdatePanel, so the panel
            // already has its check actions.
            if (ud.Package.Severity.Type == SeverityType.CRITICAL)
            {
                up.Checked = true;
            }
        }

        /// <summary>
        /// Restores a reviewed entry: every entry is indexed by id, and its selected, deferred and
        /// expanded states are reapplied.
        /// </summary>
        public void AddUpdate(UpdateDetails ud)
        {
            UpdatePanel up = new UpdatePanel(ud);
            this.InitUpdatePanel(up);
            this.updatehash.Add(ud.Update.Id, up);
            this.SetTabOrder();
            this.tb_expander.IsEnabled = true;
            this.cb_selectAll.IsEnabled = true;
            this.img_expand_collapse.IsEnabled = true;
            this.img_expand_collapse.Source = ResourceManager.Expand;

            if (ud.Type.Equals(Tvsu.Util.UpdateDetails.ReviewType.Selected))
            {
                up.Checked = true;
            }
            else if (ud.Type.Equals(Tvsu.Util.UpdateDetails.ReviewType.Deferred))
            {
                up.UpdateDeferStatus = DeferStatus.CHECKED;
            }

            up.Expanded = ud.Expanded;
            // Brings the expand/collapse-all toggle into line with the expansion just restored;
            // the null args are not read.
            ExpandCollapseUpdate(this, null);
        }
        #endregion

        #region Private
        /// <summary>
        /// Wires the header controls and leaves them disabled until the first AddUpdate enables
        /// them.
        /// </summary>
        private void AdjustComponent()
        {
            this.logger.Fine("Adjusting Tab");

            this.SetNLSTexts();

            this.tb_expander.MouseLeftButtonDown += ExpandCollapseAll;
            this.tb_expander.KeyDown += new KeyEventHandler(tb_expander_KeyDown);
            this.img_expand_collapse.MouseLeftButtonDown += ExpandCollapseAll;
            this.cb_selectAll.Click += SelectDeselectAll;

            this.tb_expander.IsEnabled = false;
            this.cb_selectAll.IsEnabled = false;
            this.img_expand_collapse.IsEnabled = false;
            this.img_expand_collapse.Source = ResourceManager.ExpandDisabled;
            this.updatelist = new ArrayList();
            this.updatehash = new Hashtable();
        }

        private void tb_expander_KeyDown(object sender, KeyEventArgs e)
        {
                // Space and Return toggle the same as a mouse click, so the toggle text can be
                // used from the keyboard.
                if (e.Key == Key.Space || e.Key == Key.Return)
                {
                    this.ExpandCollapseAll(null, null);
                }
        }

        private void SetNLSTexts()
        {
            // If a resource lookup throws, English fallback labels are used. The automation name
            // is set before the lookup, so it stays even then.
            try
            {
                this.logger.Fine("Adjusting Tab NLS Strings");
                this.tb_expander.SetValue(AutomationProperties.NameProperty, "EXPAND ALL to activate press space bar");
                this.tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
                this.cb_selectAll.Content = ResourceManager.GetString("SELECT_ALL_TEXT");
            }
            catch (Exception)
            {
                this.tb_expander.Text = "Expand all";
                this.cb_selectAll.Content = "Select all";
            }
        }

        /// <summary>
        /// Numbers panels in reverse, so three panels get 2, 1 and 0 and the first one added gets
        /// the highest index. It reruns over the whole list after each add.
        /// </summary>
        private void SetTabOrder()
        {
            int total = updatelist.Count;
            int tabIndex = 1;
            foreach (UpdatePanel p in updatelist)
            {
                p.TabIndex = total - tabIndex++;
            }
        }
        
        /// <summary>
        /// Applies one state to every panel, invalid ones included, based only on the stored flag
        /// and not on how each panel is currently expanded.
        /// </summary>
        private void ExpandCollapseAll(object sender, EventArgs args)
        {
            if (this.expandedall)
            {
                foreach (object up in updatelist)
                {
                    ((UpdatePanel)up).Expanded = false;
                }
                this.tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
                this.tb_expander.SetValue(AutomationProperties.NameProperty, "EXPAND ALL to activate press space bar");
                this.img_expand_collapse.Source = ResourceManager.Expand;
                this.expandedall = false;
            }
            else
            {
                foreach (object up in updatelist)
                {
                    ((UpdatePanel)up).Expanded = true;
                }
                this.tb_expander.Text = ResourceManager.GetString("COLLAPSE_ALL_TEXT");
                this.tb_expander.SetValue(AutomationProperties.NameProperty, "COLLAPSE ALL to activate press space bar");                
                this.img_expand_collapse.Source = ResourceManager.Collapse;
                this.expandedall = true;               
            }
            this.tb_expander.Focus();
        }

        // Event from LeftClick on "select all" or "deselect all"
        private void SelectDeselectAll(object sender, EventArgs args)
        {
            // By the time Click fires, the checkbox has already toggled, so this reads the new
            // state the user chose.
            bool selectme = this.cb_selectAll.IsChecked.Value;
            this.inUncheckAll = !selectme;

            try
            {
                // Only panels whose state differs are changed, through UpdateCheckState rather
                // than Checked.
                foreach (UpdatePanel p in updatelist)
                {
                    if (selectme && p.Checked == false)
                    {
                        p.UpdateCheckState = CheckState.Checked;
                    }
                    else if (!selectme && p.Checked != false)
                    {
                        p.UpdateCheckState = Tvsukernel.FlowScreens.CheckState.Unchecked;
                    }
                }
            }
            finally
            {
                // Runs even if a panel handler throws, so the flag never stays set after the loop.
                this.inUncheckAll = false;
                this.cb_selectAll.Focus();
            }
        }

        private void HideUpdate(object sender, EventArgs args)
        {
            // The sender must be an SUHyperLink whose MyParent is the panel; any other sender
            // throws InvalidCastException.
            UpdatePanel upp = (UpdatePanel)((SUHyperLink)sender).MyParent;
            HideUpdate(upp);
        }
        
        /// <summary>
        /// Each action array is passed in a set order; on a check, for example, the panel gets the
        /// co-requisite handler, then this tab's CheckUpdate, then the disk handler. Null handler
        /// fields are passed as they are.
        /// </summary>
        private void InitUpdatePanel(UpdatePanel u)
        {
            u.SetExpandUpdateAction(this.ExpandCollapseUpdate);
            u.SetDetailsAction(this.detailshandler);
            u.SetCheckUpdateAction(new RoutedEventHandler[] {
            this.coreqCheckHandler,
            this.CheckUpdate,
            this.diskCheckHandler });
            u.SetHideAction(new RoutedEventHandler[] {
            this.hidehandler,
            this.HideUpdate,
            this.hideCheckHandler,
            this.coreqhandler });
            u.SetDeferAction(new RoutedEventHandler[] { this.deferHandler });
            u.SetLicenseAction(this.licensehandler);
            u.SetUrlAction(this.urlhandler);

            // Gives the panel a reference back to this tab before it joins both collections.
            u.MyParent = this;

            this.sp_updateList.Children.Add(u);

            this.updatelist.Add(u);
        }
		#endregion
    }
}
