/*
 * Lists hidden updates in three tabs by severity and lets the user restore them one at a time. The
 * constructor stores the updates and the row action handlers. SetUpdates then wraps each update in
 * a ReviewUpdate row whose review button is routed to UnhideUpdate. Unhiding removes the row,
 * refreshes the tab counts and raises the pending critical count for critical updates. Once no
 * rows remain, it calls the handler given through SetActions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using Tvsu.Beans;
using Tvsu.Environment;
using System.Collections.Generic;
using Tvsukernel.CustomControls;
using Tvsu.Util;

namespace Tvsukernel.FlowScreens
{
	public partial class HiddenUpdates: UserControl, FocusScreen
	{
        TvsuLogger logger = TvsuLogger.Instance;
        EnvironmentManager env = EnvironmentManager.Instance;

        /// <summary>
        /// Handlers passed unchanged to every row through SetUpdateActions; they must be stored
        /// before SetUpdates builds the rows.
        /// </summary>
        RoutedEventHandler[] updateactions = null;
        /// <summary>
        /// Invoked when the last hidden row is restored; only SetActions sets it, so SetActions
        /// must run before the user can empty all three tabs.
        /// </summary>
        RoutedEventHandler showhidden = null;
        
        Update[] updatedetails = null;
        
        public HiddenUpdates()
        {
			this.InitializeComponent();
        }
        
        public HiddenUpdates(Update[] ud, RoutedEventHandler[] eh)
        {
            updatedetails = ud;
            updateactions = eh;

			// InitializeComponent must run before SetNLSTexts and SetUpdates, because both write
			// to the named XAML elements it creates.
			this.InitializeComponent();

            SetNLSTexts();
            SetUpdates();
        }
        
        public void SetFocusScreen()
        {
            // Selects the first tab that has rows; when all three are empty it still falls back to
            // the optional tab at index 2.
            if(sp_critical_updates.Children.Count>0)
                tabControl1.SelectedIndex = 0;
            else if(sp_recommended_updates.Children.Count>0) 
                tabControl1.SelectedIndex = 1;
            else
                tabControl1.SelectedIndex = 2;
        }
        
        public void SetActions(RoutedEventHandler[] eh)
        {
            showhidden = eh[0];
        }
        
        private void SetUpdates()
        {
            if (updatedetails != null)
            {
                foreach (Update aux in updatedetails)
                {
                    UpdateDetails ud = new UpdateDetails(aux);
                    ud.Type = UpdateDetails.ReviewType.HIDDEN;
                    // Severities other than these three cases are dropped, so such an update gets
                    // no row and adds nothing to any tab count.
                    switch (aux.Package.Severity.Type)
                    {
                        case Telrevex.XmlPackageProcessor.SeverityType.CRITICAL:
                            AddUpdate(sp_critical_updates, ud);
                            break;
                        case Telrevex.XmlPackageProcessor.SeverityType.RECOMMENDED:
                            AddUpdate(sp_recommended_updates, ud);
                            break;
                        case Telrevex.XmlPackageProcessor.SeverityType.OPTIONAL:
                            AddUpdate(sp_optional_updates, ud);
                            break;
                    }
                }
            }
            
            // Headers show the row counts as the wildcard; for example, two critical rows pass "2"
            // into CRITICAL_TAB_TEXT.
            tabCriticalHeader.Header = ResourceManager.GetString("CRITICAL_TAB_TEXT", sp_critical_updates.Children.Count.ToString());
            tabRecommendedHeader.Header = ResourceManager.GetString("RECOMMENDED_TAB_TEXT", sp_recommended_updates.Children.Count.ToString());
            tabOptionalHeader.Header = ResourceManager.GetString("OPTIONAL_TAB_TEXT", sp_optional_updates.Children.Count.ToString());
        }
        
        private void SetNLSTexts()
        {
            tb_title.Text = ResourceManager.GetString("RESTORE_UPDATES_HEADING_TEXT");
        }
        
        private void AddUpdate(StackPanel p, UpdateDetails ud)
        {
            ReviewUpdate rv = new ReviewUpdate(ud);
            rv.SetUpdateActions(updateactions);
            rv.SetReviewAction(UnhideUpdate);
            p.Children.Add(rv);
            // The panel height is kept by hand as the sum of its row heights; UnhideUpdate
            // subtracts the same amount when a row leaves.
            p.Height += rv.Height;
        }
        
        private void UnhideUpdate(Object sender, EventArgs args)
        {
            // The sender is the row's button. MyParent leads back to the ReviewUpdate that owns
            // it, and that row's Parent is the stack panel AddUpdate put it in.
            ReviewUpdate ru = (ReviewUpdate)((SUButton)sender).MyParent;
            Panel p = (Panel)ru.Parent;
            
            p.Children.Remove(ru);
            
            p.Height -= ru.Height;
            
            int countCritical = sp_critical_updates.Children.Count;
            int countRecommended = sp_recommended_updates.Children.Count;
            int countOptional = sp_optional_updates.Children.Count;

            if (countCritical + countRecommended + countOptional == 0)
            {
                // Dispatcher.Invoke runs the handler synchronously with a null sender and null
                // args, so the handler must not depend on either.
                this.Dispatcher.Invoke(showhidden, new object[] { null, null });
            }
            else
            {
                tabCriticalHeader.Header = ResourceManager.GetString("CRITICAL_TAB_TEXT", sp_critical_updates.Children.Count.ToString());
                tabRecommendedHeader.Header = ResourceManager.GetString("RECOMMENDED_TAB_TEXT", sp_recommended_updates.Children.Count.ToString());
                tabOptionalHeader.Header = ResourceManager.GetString("OPTIONAL_TAB_TEXT", sp_optional_updates.Children.Count.ToString());
            }

            // Each restored critical update raises the pending critical counter by one; the check
            // below only keeps the counter from going under zero.
            if (ru.UpdateDetails.Update.Package != null && ru.UpdateDetails.Update.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.CRITICAL)
            {
                env.NumberOfCriticalPending += 1;
                if (env.NumberOfCriticalPending < 0)
                {
                    env.NumberOfCriticalPending = 0;
                }
            }
        }
        
        void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            MainFrame.Instance.btn_1.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;

            tabControl1.Focus();
        }
    }
}
