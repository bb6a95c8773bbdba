/*
 * Shows a list of pending updates in three tabs (Critical, Recommended, Optional) chosen by
 * package severity, drives the main frame's buttons, and keeps co-requisite links between updates
 * consistent as the user checks, unchecks or defers them. One constructor starts from raw Update
 * objects and also picks at most one offer package; the other starts from UpdateDetails for a
 * review pass. Both call InitializeComponent, then AdjustComponent to register this screen's
 * handlers on every tab, and only then SetUpdates, so tab callbacks fire into a ready screen. The
 * tabs then call back into DiskCheck, HideCheck, CoreqUpdatesCheck, OnCheckAllUpdates and
 * OnDeferUpdate. The co-requisite logic walks Detector.CoreqUpdates upward to parent panels and
 * Detector.ChildUpdates downward to child panels, sharing two lists of blocked titles between
 * CanUncheckUpdate and OnCheckAllUpdates.
 */
#pragma warning disable 0664
using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel;
using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using Tvsu.Environment;
using Win32 = Microsoft.Win32;
using SeverityEnum = Telrevex.XmlPackageProcessor.SeverityType;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for PickList.xaml
    /// </summary>
    public partial class PickList : UserControl, FocusScreen
    {
        #region member variables

        Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Titles (with version text) of updates that an uncheck-all on a tab could not uncheck;
        /// CanUncheckUpdate fills it, and OnCheckAllUpdates reports and then clears it.
        /// </summary>
        ArrayList CannotUncheckUpdates = new ArrayList();

        /// <summary>
        /// Titles of the checked child updates on other tabs that blocked those uncheck-all
        /// entries; OnCheckAllUpdates shows a warning only when this list is non-empty.
        /// </summary>
        ArrayList CannotUncheckUpdatesChilds = new ArrayList();
                
        /// <summary>
        /// Set only by the Update[] constructor and read by SetUpdates(false); the review
        /// constructor leaves it null.
        /// </summary>
        private Tvsu.Beans.Update[] updatearray;

        /// <summary>
        /// Set only by the review constructor and read by SetUpdates(true).
        /// </summary>
        private Tvsu.Util.UpdateDetails[] updatedetails;

        /// <summary>
        /// NORMAL filters out hidden, canceled and deferred updates and allows offer selection;
        /// DEFER shows canceled and deferred updates too.
        /// </summary>
        public enum PickListMode { NORMAL, DEFER }

        private PickListMode mode;

        /// <summary>
        /// Taken from eh[2] in SetActions and invoked by HideCheck once every tab is empty, so
        /// SetActions must run before an update can be hidden.
        /// </summary>
        private RoutedEventHandler emptypicklist;

        private ArrayList _updatePanels;

        /// <summary>
        /// Rebuilt on every read by concatenating the panels of Critical, Recommended and Optional
        /// in that order; nothing is cached between reads.
        /// </summary>
        private ArrayList AllUpdatePanels
        {
            get
            {
                this._updatePanels = new ArrayList();
                this._updatePanels.AddRange(this.tab_Critical.UpdatesList);
                this._updatePanels.AddRange(this.tab_Recommended.UpdatesList);
                this._updatePanels.AddRange(this.tab_Optional.UpdatesList);
                return this._updatePanels;
            }
        }

        public UpdateDetails[] CriticalDetails
        {
            get
            {
                return tab_Critical.UpdateDetails;
            }
        }

        public UpdateDetails[] RecommendedDetails
        {
            get
            {
                return tab_Recommended.UpdateDetails;
            }
        }

        public UpdateDetails[] OptionalDetails
        {
            get
            {
                return tab_Optional.UpdateDetails;
            }
        }

        /// <summary>
        /// Totals of the three tabs, so an empty tab adds zero.
        /// </summary>
        public long DiskSpaceNeeded
        {
            get
            {
                return tab_Critical.DiskSpaceNeeded + tab_Recommended.DiskSpaceNeeded + tab_Optional.DiskSpaceNeeded;
            }
        }

        public long DownloadSize
        {
            get
            {
                return tab_Critical.DownloadSize + tab_Recommended.DownloadSize + tab_Optional.DownloadSize;
            }
        }

        public PickListMode Mode
        {
            get
            {
                return mode;
            }
        }

        /// <summary>
        /// Read from eh[4] in the Update[] constructor, so that caller must pass at least five
        /// handlers.
        /// </summary>
        private RoutedEventHandler showurl;

        /// <summary>
        /// True only while the review constructor runs SetUpdates, which makes
        /// UpdateCoreqUpdateDeferStatus return at once in NORMAL mode while the tabs are being
        /// filled.
        /// </summary>
        private bool IsReviewUpdates;

        #endregion

        #region constructors

        public PickList(Update[] ud, RoutedEventHandler[] eh, PickListMode m)
        {
            this.updatearray = ud;
            this.mode = m;
            InitializeComponent();
            AdjustComponent();
            // The caller's handlers are copied and RemoveCoreqs is appended, so each tab receives
            // one more handler than was passed in, in the same order.
            ArrayList tmp = new ArrayList(eh);
            RoutedEventHandler h = new RoutedEventHandler(RemoveCoreqs);
            tmp.Add(h);
            showurl = eh[4];
            SetUpdateActions((RoutedEventHandler[])tmp.ToArray(typeof(RoutedEventHandler)));

            if (updatearray != null)
            {
                // In NORMAL mode a hidden package is marked CANCELED on the Update object itself,
                // so the status remains after this screen is gone.
                foreach (Update update in updatearray)
                {
                    if (mode == PickListMode.NORMAL
                        && update.Package.Hide)
                        update.Status = UpdateStatus.CANCELED;
                }
            }
                

            // false selects the updatearray branch, which also resets and picks the offer package.
            SetUpdates(false);

            //Check if SU service is running
            CheckServiceStatus();
        }

        public PickList(Tvsu.Util.UpdateDetails[] ud, RoutedEventHandler[] eh, PickListMode m)
        {
             // The review path never sets updatearray or showurl; it fills the tabs from the
             // details instead.
             this.updatedetails = ud;
             this.mode = m;
             InitializeComponent();
             AdjustComponent();
             ArrayList tmp = new ArrayList(eh);
             RoutedEventHandler h = new RoutedEventHandler(RemoveCoreqs);
             tmp.Add(h);
             SetUpdateActions((RoutedEventHandler[])tmp.ToArray(typeof(RoutedEventHandler)));
             // The flag brackets SetUpdates so that only defer propagation triggered during the
             // initial fill is suppressed, not later user actions.
             IsReviewUpdates = true;
             SetUpdates(true);
             IsReviewUpdates = false;

             //Check if SU service is running
             CheckServiceStatus();
        }

        #endregion

        /// <summary>
        /// select a suitable tab and set focus on a button
        /// </summary>
        public void SetFocusScreen()
        {
            // Prefers the first tab, in Critical, Recommended, Optional order, that has a checked
            // update and focuses Next (btn_2). Failing that, it takes the first tab with valid
            // updates; Critical still focuses btn_2, but the other two focus btn_3. Example:
            // nothing checked, Critical has 0 valid and Recommended has 3 valid gives index 1 with
            // btn_3 focused. With no valid updates anywhere, neither the selection nor the focus
            // changes.
            if (tab_Critical.UpdatesCheckedCount > 0)
            {
                tabControl1.SelectedIndex = 0;
                MainFrame.Instance.btn_2.Focus();
            }
            else if (tab_Recommended.UpdatesCheckedCount > 0)
            {
                tabControl1.SelectedIndex = 1;
                MainFrame.Instance.btn_2.Focus();
            }
            else if (tab_Optional.UpdatesCheckedCount > 0)
            {
                tabControl1.SelectedIndex = 2;
                MainFrame.Instance.btn_2.Focus();
            }
            else
            {
                if (tab_Critical.ValidUpdatesCount > 0)
                {
                    tabControl1.SelectedIndex = 0;
                    MainFrame.Instance.btn_2.Focus();
                }
                else if (tab_Recommended.ValidUpdatesCount > 0)
                {
                    tabControl1.SelectedIndex = 1;
                    MainFrame.Instance.btn_3.Focus();
                }
                else if (tab_Optional.ValidUpdatesCount > 0)
                {
                    tabControl1.SelectedIndex = 2;
                    MainFrame.Instance.btn_3.Focus();
                }
            }
        }

        /// <summary>
        /// Replaces any earlier handlers on btn_2 and btn_3 with eh[0] and eh[1] and keeps eh[2]
        /// for the empty-list case, so eh needs at least three entries.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[0]);
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[1]);
            emptypicklist = eh[2];
            MainFrame.Instance.btn_2.Content = ResourceManager.GetString("NEXT_TEXT", new string[] { "0" });
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", new string[] { "0" });
        }

        /// <summary>
        /// Shows only btn_2 and btn_3 and starts Next disabled; SetUpdates and DiskCheck enable it
        /// later once a checked update exists.
        /// </summary>
        private void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = true;
            MainFrame.Instance.btn_3.Focusable = true;
            MainFrame.Instance.btn_3.IsEnabled = true;

            SetNLSTexts();

            //Disable next button as default, when one of updates is checked
            //next button is enabled automatically
            MainFrame.Instance.btn_2.IsEnabled = false;
            // Every tab gets the same five handlers, so each handler has to work out the calling
            // panel or tab from the sender rather than assume one tab.
            tab_Critical.SetDiskHandler(new RoutedEventHandler(DiskCheck));
            tab_Recommended.SetDiskHandler(new RoutedEventHandler(DiskCheck));
            tab_Optional.SetDiskHandler(new RoutedEventHandler(DiskCheck));
            
            tab_Critical.SetHideCheckHandler(new RoutedEventHandler(HideCheck));
            tab_Recommended.SetHideCheckHandler(new RoutedEventHandler(HideCheck));
            tab_Optional.SetHideCheckHandler(new RoutedEventHandler(HideCheck));
            
            tab_Critical.SetCoreqCheckHandler(new RoutedEventHandler(CoreqUpdatesCheck));
            tab_Recommended.SetCoreqCheckHandler(new RoutedEventHandler(CoreqUpdatesCheck));
            tab_Optional.SetCoreqCheckHandler(new RoutedEventHandler(CoreqUpdatesCheck));

            tab_Critical.SetCheckAllHandler(new RoutedEventHandler(OnCheckAllUpdates));
            tab_Recommended.SetCheckAllHandler(new RoutedEventHandler(OnCheckAllUpdates));
            tab_Optional.SetCheckAllHandler(new RoutedEventHandler(OnCheckAllUpdates));

            tab_Critical.SetDeferHandler(new RoutedEventHandler(OnDeferUpdate));
            tab_Recommended.SetDeferHandler(new RoutedEventHandler(OnDeferUpdate));
            tab_Optional.SetDeferHandler(new RoutedEventHandler(OnDeferUpdate));

        }

        /// <summary>
        /// Any failure in the resource lookups is swallowed, so the texts after the failing call
        /// keep whatever the XAML set.
        /// </summary>
        private void SetNLSTexts()
        {
            try
            {
                tb_title.Text = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");
                String extras = ResourceManager.GetString("EXTRAS_TEXT");
                String extrasdesc = ResourceManager.GetString("EXTRAS_AD");
                if (extras.Length > 0)
                {
                }
                // Resource keys, not translated text, are assigned here; SetUpdates and HideCheck
                // later copy each tab's TabName into the tab headers.
                tab_Critical.TabName = "CRITICAL_TAB_TEXT";
                tab_Recommended.TabName = "RECOMMENDED_TAB_TEXT";
                tab_Optional.TabName = "OPTIONAL_TAB_TEXT";
                // Starts the summary at zero updates and a zero byte size; DiskCheck replaces it
                // whenever a tab reports a change.
                tb_selectedupdate.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", new string[] { "0", ResourceManager.GetByteSize(0) });
            }
            catch { }
        }

        /// <summary>
        /// Sums checked counts and sizes over all three tabs. Example: 2 checked Critical updates
        /// totalling 10 MB plus 1 Optional update of 5 MB give "3" and the formatted size of 15 MB.
        /// Next is enabled exactly when the total count is above zero.
        /// </summary>
        private void DiskCheck(object sender, EventArgs args)
        {
            int n = 0;
            long size = 0;

            n += tab_Critical.UpdatesCheckedCount;
            n += tab_Recommended.UpdatesCheckedCount;
            n += tab_Optional.UpdatesCheckedCount;

            size += tab_Critical.UpdatesSize;
            size += tab_Recommended.UpdatesSize;
            size += tab_Optional.UpdatesSize;

            tb_selectedupdate.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", new string[] { n.ToString(), ResourceManager.GetByteSize(size) });

            if (n == 0)
                MainFrame.Instance.btn_2.IsEnabled = false;
            else
                MainFrame.Instance.btn_2.IsEnabled = true;     
        }

        /// <summary>
        /// Refreshes the headers first, because hiding changes the per-tab counts that the header
        /// text reflects.
        /// </summary>
        private void HideCheck(object sender, EventArgs args)
        {
            tabCriticalHeader.Header = tab_Critical.TabName;
            tabRecommendedHeader.Header = tab_Recommended.TabName;
            tabOptionalHeader.Header = tab_Optional.TabName;

            //if no updates are left after uncheck hideupdates return to update list
            if (tab_Critical.UpdateDetails.Length + tab_Recommended.UpdateDetails.Length + tab_Optional.UpdateDetails.Length == 0)
            {
                // Runs the stored handler synchronously on the UI dispatcher with a two-element
                // array of nulls as its sender and event arguments.
                this.Dispatcher.Invoke(this.emptypicklist, new object[2]);
            }
        }

        #region Coreq Defer
        /// <summary>
        /// True when every child panel is either unchecked (Checked == false) or has defer status
        /// CHECKED. A checked or indeterminate (null) child without deferral, or a null entry,
        /// gives false and stops the loop. No children gives true. Example: A unchecked and B
        /// checked and deferred gives true; adding C checked and not deferred gives false.
        /// </summary>
        private Boolean GetChildAllDefer(Update up)
        {
            Boolean IsAllChildDefer = true;
            UpdatePanel[] tempchildpanel = FindChildPanel(up);
            if (tempchildpanel != null)
            {
                for (int i = 0; i < tempchildpanel.Length; i++)
                {
                    UpdatePanel _upp = tempchildpanel[i];
                    if (IsAllChildDefer)
                    {
                        if (_upp == null || (_upp.Checked != false && _upp.UpdateDeferStatus != DeferStatus.CHECKED))
                        {
                            IsAllChildDefer = false;
                        }
                    }
                    else
                    {
                        IsAllChildDefer = false;
                    }
                    if (IsAllChildDefer == false) break;
                }
            }
            return IsAllChildDefer;
        }

        /// <summary>
        /// Pushes a child's defer state up to its co-requisite (parent) panels. A parent may be
        /// deferred only when none of its still-selected children must install now.
        /// </summary>
        private void UpdateCoreqUpdateDeferStatus(UpdatePanel upp, Boolean isDeferCtrl)
        {
            //this function is for parent update's defer status
            if (IsReviewUpdates && mode == PickListMode.NORMAL)
                return;
            
            if (upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null)
            {
                UpdatePanel[] parentpanels = FindParentPanel(upp.Update);
                foreach (UpdatePanel _upp in parentpanels)
                {
                    if (_upp == null) continue;
                    // For a child that is checked or indeterminate: CHECKED is copied to the
                    // parent only if all of the parent's children are deferred or unchecked;
                    // UNCHECKED or CANNOTDEFFER makes the parent CANNOTDEFFER. Any other status,
                    // such as RESTRICTED, leaves the parent unchanged.
                    if (upp.Checked == true || upp.Checked == null)
                    {
                        switch (upp.UpdateDeferStatus)
                        {
                            case DeferStatus.CHECKED:
                                if (!GetChildAllDefer(_upp.UpdateDetails.Update))
                                {
                                    continue;
                                }
                                _upp.UpdateDeferStatus = DeferStatus.CHECKED;
                                break;
                            case DeferStatus.UNCHECKED:
                            case DeferStatus.CANNOTDEFFER:
                                _upp.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                                break;
                        }
                    }
                    else
                    {
                        // For an unchecked child, the caller decides the rule: the uncheck path
                        // (isDeferCtrl false) re-evaluates the parent from its remaining children,
                        // and the defer path only ever sets the parent to deferred.
                        UpdatePanel[] childpanels = FindChildPanel(_upp.UpdateDetails.Update);
                        if (isDeferCtrl == false)
                        {
                            if (childpanels != null)
                            {
                                for (int i = 0; i < childpanels.Length; i++)
                                {
                                    UpdatePanel tempcpl = childpanels[i];
                                    // Skips children that are unchecked; indeterminate (null)
                                    // children still count as selected.
                                    if (tempcpl.Checked == false && tempcpl.Checked != null) continue;
                                    if (tempcpl.UpdateDeferStatus == DeferStatus.UNCHECKED || tempcpl.UpdateDeferStatus == DeferStatus.RESTRICTED)
                                    {
                                        // One selected child that is not deferred, or is
                                        // RESTRICTED, pins the parent to CANNOTDEFFER. The return
                                        // also ends the loop, so the remaining parents are not
                                        // re-evaluated.
                                        _upp.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                                        return;
                                    }
                                }
                                // Reached when no selected child blocks deferral; a parent with no
                                // child panels also ends up UNCHECKED.
                                _upp.UpdateDeferStatus = DeferStatus.UNCHECKED;
                            }
                        }
                        else
                        {
                            // Only an unchecked child that still carries defer status CHECKED
                            // marks the parent deferred; otherwise the parent's status is left as
                            // it was.
                            bool childtoBedefered = false;
                            if (childpanels != null)
                            {
                                for (int i = 0; i < childpanels.Length; i++)
                                {
                                    UpdatePanel tempcpl = childpanels[i];
                                    if (tempcpl.Checked == false && tempcpl.Checked != null && tempcpl.UpdateDeferStatus == DeferStatus.CHECKED)
                                    {
                                        childtoBedefered = true;
                                        break;
                                    }
                                }
                            }
                            if (childtoBedefered)
                            {
                                _upp.UpdateDeferStatus = DeferStatus.CHECKED;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sender must be an SUCheckbox whose MyParent is an UpdatePanel; unlike
        /// CoreqUpdatesCheck, a failed cast here is not caught.
        /// </summary>
        private void OnDeferUpdate(object sender, EventArgs args)
        {
            UpdatePanel upp =
                (UpdatePanel)((SUCheckbox)sender).MyParent;
            UpdateCoreqUpdateDeferStatus(upp, true);
        }
        #endregion

        /// <summary>
        /// Runs after a tab's check-all or uncheck-all. If CanUncheckUpdate collected blocked
        /// children during it, a single warning lists the blocked updates and then the children to
        /// uncheck first. The finally block empties both lists whether or not the warning appeared,
        /// so each uncheck-all starts fresh.
        /// </summary>
        private void OnCheckAllUpdates(object sender, EventArgs args)
        {
            try
            {
                if (this.CannotUncheckUpdatesChilds.Count > 0)
                {
                    string uncheckString = null;
                    string updatemessage = null;

                    for (int i = 0; i < this.CannotUncheckUpdates.Count; i++)
                    {
                        // Concatenating onto null yields a leading newline, so one entry "A - v1"
                        // becomes "\nA - v1".
                        uncheckString = uncheckString + "\n" + (string)this.CannotUncheckUpdates[i];
                    }
                    for (int i = 0; i < this.CannotUncheckUpdatesChilds.Count; i++)
                    {
                        updatemessage = updatemessage + "\n" + (string)this.CannotUncheckUpdatesChilds[i];
                    }

                    Messages.ShowStaticMessage(Tvsu.Nls.NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] +
                                              "\n" + uncheckString + "\n\n" + Tvsu.Nls.NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"] + "\n" + updatemessage, "Evritra System Update", Tvsukernel.Dialogs.Messages.MessageType.WARNING, false);
                    return;

                }
            }
            finally
            {
                this.CannotUncheckUpdates.Clear();
                this.CannotUncheckUpdatesChilds.Clear();
            }

        }

        /// <summary>
        /// find the panels of the coreq updates
        /// </summary>
        private UpdatePanel[] FindParentPanel(Update up)
        {
            ArrayList ups = new ArrayList();

            if (up.Detector != null && up.Detector.CoreqUpdates != null)
            {
                for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
                {
                    UpdatePanel upp = FindUpdatePanel(up.Detector.CoreqUpdates[i]);
                    if (upp != null)
                    {
                        ups.Add(upp);
                    }
                    else
                    {
                        UpdatePanel[] temppanels = this.FindParentPanel(up.Detector.CoreqUpdates[i]);
                        if (temppanels.Length > 0)
                        {
                            ups.AddRange(temppanels);
                        }
                    }
                }   
            }
                        
            return ups.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
        }

        /// <summary>
        /// find the panels of the child updates
        /// </summary>
        private UpdatePanel[] FindChildPanel(Update up)
        {
            ArrayList ups = new ArrayList();

            if (up.Detector != null && up.Detector.ChildUpdates != null)
            {
                for (int i = 0; i < up.Detector.ChildUpdates.Length; i++)
                {
                    UpdatePanel upp = FindUpdatePanel(up.Detector.ChildUpdates[i]);

                    if (upp != null)
                    {
                        ups.Add(upp);
                    }
                    else
                    {
                        UpdatePanel[] temppanel = this.FindChildPanel(up.Detector.ChildUpdates[i]);
                        if (temppanel.Length > 0)
                        {
                            ups.AddRange(temppanel);
                        }
                    }
                }
            }

            return ups.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
        }

        /// <summary>
        /// Checking (or an indeterminate state) forces every parent panel to Indeterminate, meaning
        /// included because a child needs it. Parents become CANNOTDEFFER unless the child itself
        /// is deferred. Unchecking first asks CanUncheckUpdate and only then releases parents
        /// through UncheckCoreqUpdates. Every exception is swallowed, so a failure midway leaves
        /// the panels partly updated.
        /// </summary>
        private void CoreqUpdatesCheck(object sender, EventArgs args)
        {
            try
            {
                UpdatePanel upp =
                    (UpdatePanel)((SUCheckbox)sender).MyParent;
                if (upp.Checked == true || upp.Checked == null)
                {
                    if (upp.Update.Detector != null &&
                        upp.Update.Detector.CoreqUpdates != null &&
                        upp.Update.Detector.CoreqUpdates.Length > 0)
                    {
                          UpdatePanel[] parentpanels = FindParentPanel(upp.Update);                          

                          for (int i = 0; i < parentpanels.Length; i++)
                          {

                                    parentpanels[i].UpdateCheckState = CheckState.Indeterminate;

                                    //a deferred update leaves the defer status of its coreqs as it is
                                  if (upp.UpdateDeferStatus != DeferStatus.CHECKED)
                                      parentpanels[i].UpdateDeferStatus = DeferStatus.CANNOTDEFFER;

                          }
                    }
                }
                else
                {
                    if (CanUncheckUpdate(upp) == true)
                    {
                        UncheckCoreqUpdates(upp);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether upp may be unchecked given its selected children. During a tab's
        /// uncheck-all, only selected children on other tabs block; their titles are queued for
        /// OnCheckAllUpdates and upp is reset to Indeterminate. Otherwise any selected child
        /// blocks, and a warning lists those children at once. Example: unchecking X while its
        /// child Y on another tab is checked, outside an uncheck-all, puts X back to Indeterminate,
        /// lists "Y - version text" and returns false. With no Detector, the result is true.
        /// </summary>
        private Boolean CanUncheckUpdate(UpdatePanel upp)
        {
            // MyParent is cast directly to Tab, so a parent of another type throws
            // InvalidCastException.
            Tab tabpanel = upp.MyParent != null ? (Tab)upp.MyParent : null;

            Boolean canuncheck = true;
            
            if (upp.Update.Detector != null)
            {
                ArrayList SelectedChildUpdate = new ArrayList();
                UpdatePanel[] childpanels = FindChildPanel(upp.Update);
                foreach (UpdatePanel temppanel in childpanels)
                {
                    if (tabpanel != null && tabpanel.isUncheckAll == true)
                    {
                        // Children on the same tab are ignored because the same uncheck-all clears
                        // them as well.
                        if (temppanel != null && temppanel.MyParent != tabpanel)
                        {
                            if (temppanel.Checked == false && temppanel.Checked != null) continue;
                            canuncheck = false;
                            CannotUncheckUpdatesChilds.Add(temppanel.Update.Title + " - "
                                                                 + ResourceManager.GetString("VERSION_TEXT", new string[] { temppanel.Update.Package.Version }));
                        }

                    }
                    else
                    {
                        if (temppanel != null)
                        {
                            if (temppanel.Checked == false && temppanel.Checked != null) continue;
                            SelectedChildUpdate.Add(temppanel.Update.Title + " - "
                                                            + ResourceManager.GetString("VERSION_TEXT", new string[] { temppanel.Update.Package.Version }));
                        }
                    }
                }


                if (tabpanel != null && tabpanel.isUncheckAll == true)
                {
                    if (!canuncheck)
                    {
                        CannotUncheckUpdates.Add(upp.Update.Title + " - "
                                                 + ResourceManager.GetString("VERSION_TEXT", new string[] { upp.Update.Package.Version }));
                        upp.UpdateCheckState = CheckState.Indeterminate;
                    }
                }
                else if (SelectedChildUpdate.Count > 0)
                {
                    upp.UpdateCheckState = CheckState.Indeterminate;
                    string uncheckString = null;
                    
                    for (int i = 0; i < SelectedChildUpdate.Count; i++)
                    {
                        uncheckString = uncheckString + "\n" + (string)SelectedChildUpdate[i];
                    }
                    Messages.ShowStaticMessage(Tvsu.Nls.NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] +
                                              "\n" + Tvsu.Nls.NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"] + "\n" + uncheckString, "Evritra System Update", Tvsukernel.Dialogs.Messages.MessageType.WARNING, false);
                    canuncheck = false;


                }

            }

            return canuncheck;
        }

        /// <summary>
        /// After upp is unchecked, its parents' defer states are refreshed and each parent is then
        /// unchecked unless another child still selects it. In an uncheck-all, parents on the same
        /// tab are skipped because the tab clears them itself.
        /// </summary>
        private void UncheckCoreqUpdates(UpdatePanel upp)
        {
            Tab tabpanel = upp.MyParent != null ? (Tab)upp.MyParent : null;

            if (upp.Update.Detector != null &&
                upp.Update.Detector.CoreqUpdates != null &&
                upp.Update.Detector.CoreqUpdates.Length > 0)
            {
                //Set parent's defer status to cannot defer
                this.UpdateCoreqUpdateDeferStatus(upp, false);
                UpdatePanel[] parentpanels = FindParentPanel(upp.Update);

                foreach (UpdatePanel _upp in parentpanels)
                {
                    if (_upp == null) continue;

                    if (tabpanel != null && tabpanel.isUncheckAll == true && tabpanel == (Tab)_upp.MyParent) continue;
                    Boolean uncheckParent = false;
                    Boolean allcheildUndefer = true;
                    UpdatePanel[] childpanels = FindChildPanel(_upp.UpdateDetails.Update);

                    // Children are examined only when a parent has more than one. With zero or one
                    // child, uncheckParent stays false and the parent is unchecked.
                    if (childpanels != null && childpanels.Length > 1)
                    {
                        for (int i = 0; i < childpanels.Length; i++)
                        {
                            UpdatePanel tempchildpanel = childpanels[i];

                            if (!uncheckParent)
                            {
                                // Once any child is checked or indeterminate, uncheckParent
                                // latches true and keeps the parent. Example: parent P with A just
                                // unchecked and B checked stays checked; with B unchecked too, P
                                // is unchecked.
                                if (tempchildpanel == null || tempchildpanel.Checked == false)
                                {
                                    uncheckParent = false;
                                }
                                else
                                    uncheckParent = true;
                            }
                            else
                            {
                                uncheckParent = true;
                            }
                            // Stays true only while every non-null child is unchecked or deferred;
                            // it then releases a CANNOTDEFFER parent back to UNCHECKED below.
                            if (allcheildUndefer)
                            {
                                if (tempchildpanel != null && (tempchildpanel.Checked != false &&
                                tempchildpanel.UpdateDeferStatus != DeferStatus.CHECKED))
                                {
                                    allcheildUndefer = false;
                                }
                            }
                        }
                    }
                    if (!uncheckParent)
                    {
                        _upp.UpdateCheckState = CheckState.Unchecked;

                        
                    }
                    if (_upp.UpdateDeferStatus == DeferStatus.CANNOTDEFFER && allcheildUndefer)
                    {
                        _upp.UpdateDeferStatus = DeferStatus.UNCHECKED;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by reference equality on the Update object, so a different instance with
        /// the same data will not match. Returns null for updates that have no panel. Each access
        /// to AllUpdatePanels rebuilds the list.
        /// </summary>
        private UpdatePanel FindUpdatePanel(Tvsu.Beans.Update up)
        {
            for (int i = 0; i < AllUpdatePanels.Count; i++)
            {
                if (((UpdatePanel)AllUpdatePanels[i]).Update == up)
                    return (UpdatePanel)AllUpdatePanels[i];
            }
            return null;
        }

        /// <summary>
        /// All three tabs receive the same array, so a handler index means the same action on every
        /// tab.
        /// </summary>
        private void SetUpdateActions(RoutedEventHandler[] eh)
        {
            this.tab_Critical.SetActions(eh);
            this.tab_Recommended.SetActions(eh);
            this.tab_Optional.SetActions(eh);
        }

        /// <summary>
        /// details selects the source array. Both branches skip hidden packages and, in NORMAL
        /// mode, canceled and deferred ones. Severity picks the tab, with OBSOLESCENT joining
        /// Optional, and any severity without a case is dropped. Afterwards each tab recounts
        /// itself, Next is enabled if anything is checked, and the headers are refreshed.
        /// </summary>
        private void SetUpdates(bool details)
        {

            if (details)
            {
                if (updatedetails != null)
                {
                    foreach (UpdateDetails up in this.updatedetails)
                    {
                        if (up.Update.Package.Hide) continue;
                        if (this.mode == PickListMode.NORMAL &&
                            (up.Update.Status == UpdateStatus.CANCELED
                            || up.Update.Status == UpdateStatus.DEFERRED))
                            continue;

                        switch ((int)up.Update.Package.Severity.Type)
                        {
                            case (int)SeverityEnum.CRITICAL:
                                this.tab_Critical.AddUpdate(up);
                                break;
                            case (int)SeverityEnum.RECOMMENDED:
                                this.tab_Recommended.AddUpdate(up);
                                break;
                            case (int)SeverityEnum.OPTIONAL:
                            case (int)SeverityEnum.OBSOLESCENT:
                                this.tab_Optional.AddUpdate(up);
                                break;
                        }
                    }
                }
            }
            else
            {
                if (updatearray != null)
                {
                    // The shared offer state is cleared before scanning, so when no offer
                    // qualifies, OfferPackage ends up null.
                    EnvironmentManager.OfferPackage = null;

                    EvritraOffer.BDeclined = false;

                    Dictionary<string, Update> hashoffer = new Dictionary<string, Update>();

                    foreach (Update up in this.updatearray)
                    {
                        if (up.Package.Hide) continue;
                        if (this.mode == PickListMode.NORMAL &&
                            (up.Status == UpdateStatus.CANCELED
                            || up.Status == UpdateStatus.DEFERRED))
                            continue;

                        switch ((int)up.Package.Severity.Type)
                        {
                            case (int)SeverityEnum.CRITICAL:
                                this.tab_Critical.AddUpdate(up);
                                break;
                            case (int)SeverityEnum.RECOMMENDED:
                                this.tab_Recommended.AddUpdate(up);
                                break;
                            case (int)SeverityEnum.OPTIONAL:
                                this.tab_Optional.AddUpdate(up);
                                break;
                            case (int)SeverityEnum.OBSOLESCENT:
                                this.tab_Optional.AddUpdate(up);
                                break;
                            // Offer packages never go into a tab. In NORMAL mode with offers
                            // enabled, those not already declined are collected by Id, and for a
                            // duplicate Id the first one seen is kept.
                            case (int)SeverityEnum.OFFER:

                                if (this.mode == PickListMode.NORMAL && EnvironmentManager.IsOfferEnabled())
                                {
                                    //if the offer package is not in declienedOffer, add it to offer list          
                                    if (EnvironmentManager.Instance.DeclinedOffer == null ||
                                        !EnvironmentManager.Instance.DeclinedOffer.Contains((up.Id)))
                                    {
                                        if (!hashoffer.ContainsKey(up.Id))
                                        {
                                            hashoffer.Add(up.Id, up);
                                        }
                                    }
                                }
                                break;

                        }
                    }

                    //pick the offer package with the smallest OfferOrderID

                    if (this.mode == PickListMode.NORMAL && EnvironmentManager.IsOfferEnabled())
                    {
                        // Keeps the offer with the smallest OfferOrderID. Example: offers with
                        // order 3 and 1 pick the one with 1. On a tie, the offer met first during
                        // dictionary enumeration wins.
                        Update temppackage = null;
                        foreach (Update up in hashoffer.Values)
                        {
                            if (temppackage == null || up.Package.OfferOrderID < temppackage.Package.OfferOrderID)
                            {
                                temppackage = up;
                            }
                        }

                        if (temppackage != null)
                        {
                            EnvironmentManager.OfferPackage = temppackage;
                        }
                    }
                }
            }

            //set update tabcontrol check view status and tab's numbers of updates
            this.tab_Critical.CheckUpdate(this, EventArgs.Empty);
            this.tab_Recommended.CheckUpdate(this, EventArgs.Empty);
            this.tab_Optional.CheckUpdate(this, EventArgs.Empty);

            //Find if any updates has been checked, and enable "next" button.
            if (this.tab_Critical.UpdatesCheckedCount > 0 ||
                this.tab_Recommended.UpdatesCheckedCount > 0 ||
                this.tab_Optional.UpdatesCheckedCount > 0)
                MainFrame.Instance.btn_2.IsEnabled = true;

            //after update the tab list, the title string should update too.
            tabCriticalHeader.Header = tab_Critical.TabName;
            tabRecommendedHeader.Header = tab_Recommended.TabName;
            tabOptionalHeader.Header = tab_Optional.TabName;

        }

        /// <summary>
        /// Builds four lookup tables keyed by each description's Id in upper case: expanded URL
        /// paths, extra image file names, summaries capped at 400 characters and titles capped at
        /// 40. Hashtable.Add throws on a repeated key. Url, Summary and Title must be present,
        /// while ExtrasImages may be null.
        /// </summary>
        private void FillTable(Telrevex.XmlPackageProcessor.PackageElement package)
        {
            urlTb = new Hashtable();
            imgTb = new Hashtable();
            smTb = new Hashtable();
            ttTb = new Hashtable();
            for (int i = 0; i < package.Url.Descs.Length; i++)
            {
                string tpath = Tvsu.Gur.PathExpander.getExpandedPath(package.Url.Descs[i].Desc);
                urlTb.Add(package.Url.Descs[i].Id.ToString().ToUpper(), tpath);
            }
            if (package.ExtrasImages != null
                && package.ExtrasImages.ImageFiles.Length > 0)
            {
                for (int i = 0; i < package.ExtrasImages.ImageFiles.Length; i++)
                {
                    imgTb.Add(package.ExtrasImages.ImageFiles[i].Id.ToString().ToUpper(), package.ExtrasImages.ImageFiles[i].Name);
                }

            }
            for (int i = 0; i < package.Summary.Descs.Length; i++)
            {
                string summary = AdjustSummaryText(package.Summary.Descs[i].Desc);
                smTb.Add(package.Summary.Descs[i].Id.ToString().ToUpper(), summary);
            }
            for (int i = 0; i < package.Title.Descs.Length; i++)
            {
                string tt = AdjustTitleText(package.Title.Descs[i].Value);
                ttTb.Add(package.Title.Descs[i].Id.ToString().ToUpper(), tt);
            }
        }

        /// <summary>
        /// Trims, collapses every whitespace run (including newlines and tabs) to one blank, then
        /// cuts to 400 characters with StringUtil.GetSubString. Example: "  a \n\t b " becomes "a
        /// b".
        /// </summary>
        private string AdjustSummaryText(string summary)
        {
            int _maxLength = 400;
            //trim both ends
            summary = summary.Trim();
            //collapse whitespace runs into a single blank
            summary = System.Text.RegularExpressions.Regex.Replace(summary, @"\s+", " ");
            if (summary != null && !summary.Equals("")
                && summary.Length > _maxLength)
            {
                summary = StringUtil.GetSubString(summary, _maxLength);
            }
            return summary;
        }

        /// <summary>
        /// Same normalisation as AdjustSummaryText, with a 40-character cap for titles.
        /// </summary>
        private string AdjustTitleText(string title)
        {
            int _maxLength = 40;
            //trim both ends
            title = title.Trim();
            //collapse whitespace runs into a single blank
            title = System.Text.RegularExpressions.Regex.Replace(title, @"\s+", " ");
            if (title != null && !title.Equals("")
                && title.Length > _maxLength)
            {
                title = StringUtil.GetSubString(title, _maxLength);
            }
            return title;
        }

        private Hashtable urlTb;

        private Hashtable imgTb;

        private Hashtable smTb;

        private Hashtable ttTb;

        private void RemoveCoreqs(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Walks ChildUpdates recursively and hides each child's panel on the tab for its severity.
        /// OBSOLESCENT children keep their panels, because only three severities are matched. The
        /// recursion continues through children that have no panel, and up.Detector must not be
        /// null.
        /// </summary>
        private void RemoveDependentPackages(Update up)
        {
            Update[] childs = up.Detector.ChildUpdates;
            if (childs != null && childs.Length > 0)
            {
                for (int i = 0; i < childs.Length; i++)
                {
                    UpdatePanel updatepanel = FindUpdatePanel(childs[i]);
                    if (updatepanel != null)
                    {
                        switch ((int)childs[i].Package.Severity.Type)
                        {
                            case (int)SeverityEnum.CRITICAL:
                                this.tab_Critical.HideUpdate(updatepanel);
                                break;
                            case (int)SeverityEnum.RECOMMENDED:
                                this.tab_Recommended.HideUpdate(updatepanel);
                                break;
                            case (int)SeverityEnum.OPTIONAL:
                                this.tab_Optional.HideUpdate(updatepanel);
                                break;
                        }
                    }
                    this.RemoveDependentPackages(childs[i]);
                }
            }
        }

        /// <summary>
        /// The check runs on a thread-pool thread so that the UI thread is not blocked while the
        /// service is queried.
        /// </summary>
        private void CheckServiceStatus()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(CheckServiceThread));
        }

        /// <summary>
        /// Waits 500 ms, then queries the service on the local machine ("." means local). It asks
        /// for a start only when the service is neither Running nor StartPending. Any exception,
        /// such as the service not existing, is swallowed, so a failed check is silent.
        /// </summary>
        private void CheckServiceThread(object state)
        {
            System.Threading.Thread.Sleep(500);
            try
            {
                using (ServiceController sc = new ServiceController("SUService", "."))
                {
                    if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
                    {                        
                        Tools.StartService();
                    }
                }
            }
            catch
            {
            }

        }        


    }
}
