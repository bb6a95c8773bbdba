/*
 * Shows the update history in a sortable list view, together with the types it needs: MiniUpdate
 * rows that flatten each update into display strings, and a SortAdorner that draws the sort arrow
 * on a column header. The constructor loads the localized texts before building rows, because
 * MiniUpdate reads its status text from static fields that SetNLSTexts fills. On load the list is
 * sorted by date. Each header click sorts a copy of the items and swaps it in as the list's
 * ItemsSource.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using Tvsu.Beans;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;

namespace Tvsukernel.FlowScreens
{
    public partial class History : UserControl, FocusScreen
    {
        public ObservableCollection<MiniUpdate> UpdateCollection
        {
            get{ return updateCollection;}
        }
        
        TvsuLogger logger = TvsuLogger.Instance;
        
        /// <summary>
        /// Static so that ParseStatus, which MiniUpdate calls without an instance, can read them;
        /// they stay null until some History instance has run SetNLSTexts.
        /// </summary>
        static String installedtext;
        static String installfailedtext;
        static String downloadfailedtext;
        static String canceledtext;

        /// <summary>
        /// The header and arrow of the current sort; both stay null until the first SortClick,
        /// which the Loaded handler triggers.
        /// </summary>
        GridViewColumnHeader _CurSortCol = null;
        SortAdorner _CurAdorner = null;
        
        ObservableCollection<MiniUpdate> updateCollection = new ObservableCollection<MiniUpdate>();

        public History(Update[] ud)
        {
            this.InitializeComponent();

            SetNLSTexts();
            BindingData(ud);
        }
        
        public static String ParseStatus(UpdateStatus status)
        {
            // Statuses outside the four cases show the literal "Unknown", which is not localized.
            String strstatus = "Unknown";
            switch(status)
            {
                case UpdateStatus.INSTALLED:
					strstatus = installedtext;
					break;
                case UpdateStatus.FAILED_INSTALL:
					strstatus = installfailedtext;
					break;
                case UpdateStatus.DOWNLOAD_FAIL:
					strstatus = downloadfailedtext;
					break;
                case UpdateStatus.CANCELED:
					strstatus = canceledtext;
					break;
            }

            return strstatus;
        }

        public void SetFocusScreen()
        {
            lv_history.Focus();
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            
        }
        
        private void SetNLSTexts()
        {
            tb_title.Text = ResourceManager.GetString("HISTORY_HEADING_TEXT");
            head_name.Content = ResourceManager.GetString("NAME_TEXT");
            head_version.Content = ResourceManager.GetString("HISTORY_VERSION_TEXT");
            head_date.Content = ResourceManager.GetString("DATE_TEXT");
            head_status.Content = ResourceManager.GetString("HISTORY_STATUS_TEXT");
            
            installedtext = ResourceManager.GetString("INSTALLED_TEXT");
            installfailedtext = ResourceManager.GetString("INSTALL_FAILED_TEXT");
            downloadfailedtext = ResourceManager.GetString("DOWNLOAD_FAILED_TEXT");
            canceledtext = ResourceManager.GetString("CANCELED_TEXT");
        }
        
        private void BindingData(Update[] updates)
        {            
            // MiniUpdate reads each update's Package.Version, so every update passed in must have
            // a Package.
            foreach (Update aux in updates)
            {
                updateCollection.Add(new MiniUpdate(aux));
            }
        }
        
        void SortClick(Object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader col = sender as GridViewColumnHeader;
            String sortBy = (col.Tag as String);

            // True means ascending. A newly clicked column always starts ascending; clicking the
            // same column again flips the direction it last showed, for example ascending becomes
            // descending.
            bool dir = true;
             // Sort
            if (_CurSortCol != null)
            {
                // The old arrow is taken off the header first. Its Direction is still read below,
                // because the adorner object itself remains usable after removal.
                AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
            }
            if (_CurSortCol == col)
            {
                dir = (_CurAdorner.Direction == ListSortDirection.Descending);
            }
          
            // Version and date are both strings that sort wrongly as plain text, for example
            // "1.10" before "1.9", or 01/01 of one year before 12/31 of the year before, so they
            // get their own comparers; any other column goes to PropertyComparer with the header's
            // Tag text.
            IComparer<MiniUpdate> comparer;          
            switch (sortBy)
            {
                case "UpdateVersion":
                    comparer = new VersionComparer();
                    break;
                case "Date":
                    comparer = new DateTimeComparer();
                    break;
                default:
                    comparer = new PropertyComparer<MiniUpdate>(sortBy);
                    break;           
            }
            // Sorts a copy and assigns a new collection, so after the first sort the list no
            // longer shows updateCollection itself; the cast requires ItemsSource to already be an
            // ObservableCollection of MiniUpdate.
            List<MiniUpdate> sorted = ((ObservableCollection<MiniUpdate>)lv_history.ItemsSource).ToList();           
            sorted.Sort(comparer);
            if (!dir)
            {
                // Descending order is produced by reversing the ascending result rather than by
                // using a reversed comparer.
                sorted.Reverse();
            }            
            ObservableCollection<MiniUpdate> auxList = new ObservableCollection<MiniUpdate>(sorted);
            lv_history.ItemsSource = auxList;
            // Save current sort
            _CurSortCol = col;
            // The arrow records the direction just applied, and the next click on this same header
            // reads it to toggle.
            _CurAdorner = new SortAdorner(_CurSortCol, dir ? ListSortDirection.Ascending : ListSortDirection.Descending);
            AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);           
        }

        void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            MainFrame.Instance.btn_1.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;

            //By default Date order sorted is shown.
            SortClick(head_date, null);

            tb_title.Focus();
        }
    }
    
    public class MiniUpdate
    {
        string name;
        string updateVersion;
        string date;
        string status;

        /// <summary>
        /// The single-argument DateTime constructor treats InstallDate as ticks; in the custom
        /// format, '/' and ':' become the current culture's date and time separators.
        /// </summary>
        public MiniUpdate(Update ud){
            name = ud.Title;
            updateVersion = ud.Package.Version;
            DateTime time = new DateTime(ud.InstallDate);
            date = time.ToString("MM/dd/yyyy HH:mm:ss");
            // Reads History's static status texts, so those texts must be loaded before any
            // MiniUpdate is built or they come back null.
            status = History.ParseStatus(ud.Status);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string UpdateVersion
        {
            get { return updateVersion; }
            set { updateVersion = value; }
        }
        
        public string Date
        {
            get { return date; }
            set { date = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public override string ToString()
        {
            return ("name" + name + "version" + updateVersion + "date" + date + "status" + status );
        }
    }
    
    public class SortAdorner : Adorner
    {
        public SortAdorner(UIElement element, ListSortDirection dir) : base(element) { Direction = dir; }

        /// <summary>
        /// Both shapes are 10-by-5 triangles: _AscGeometry points down and _DescGeometry points up.
        /// </summary>
        static readonly Geometry _AscGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        static readonly Geometry _DescGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");
        
        public ListSortDirection Direction { get; private set; }
        
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Headers under 20 pixels wide get no arrow. Otherwise the arrow is drawn 15 pixels
            // from the right edge and centred vertically; for example, a 100-by-25 header places
            // it at (85, 10).
            if (AdornedElement.RenderSize.Width < 20)
                return;

            dc.PushTransform(new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2));
            // Ascending draws the up-pointing _DescGeometry, and descending draws the
            // down-pointing _AscGeometry.
            dc.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? _DescGeometry : _AscGeometry);
            dc.Pop();
        }
    }
}
