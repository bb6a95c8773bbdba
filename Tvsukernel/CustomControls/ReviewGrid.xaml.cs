using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for ReviewGrid.xaml
    /// </summary>
    public partial class ReviewGrid : UserControl
    {
        private readonly TvsuLogger logger = TvsuLogger.Instance;

        private ArrayList reviewlist;

        /// <summary>
        /// Arrays of the reviewed updates to install and to defer
        /// </summary>
        private Update[] updatestoinstall, updatestodefer;

        private UpdateDetails[] updatedetails;

        private RoutedEventHandler reviewhandler, deferhandler;

        /// <summary>
        /// Initialize the grid
        /// </summary>
        /// <param name="upd">An array of the combined updates</param>
        /// <param name="eh">routed event handler, at least 2 event handler</param>
        public ReviewGrid( UpdateDetails[] upd, RoutedEventHandler[] eh )
        {
            logger.Fine( "Creating Review Grid" );
            updatedetails = upd;
            // eh needs at least two entries: index 0 for review, index 1 for defer.
            reviewhandler = eh[0];
            deferhandler = eh[1];

            // Named elements must exist before AdjustComponent, and reviewlist must exist before
            // UseUpdates adds to it.
            InitializeComponent();
            AdjustComponent();
            UseUpdates();
        }

        /// <summary>
        /// Initialize some variables
        /// </summary>
        private void AdjustComponent()
        {
            logger.Fine( "Adjusting Review Grid" );
            tb_content_none.Text = ResourceManager.GetString( "NO_SELECTIONS_TEXT" );
            reviewlist = new ArrayList();
        }

        /// <summary>
        /// Set how each ReviewText will be accessed
        /// </summary>
        private void SetTabOrder()
        {
            // Indices run in reverse: with three panels the first gets 2, then 1, then 0.
            int res = reviewlist.Count;
            int count = 1;
            foreach( ReviewUpdate r in reviewlist )
            {
                r.TabIndex = res - count++;
            }
        }

        /// <summary>
        /// return the list of updates to install
        /// </summary>
        public Update[] UpdatesToInstall
        {
            get
            {
                // The lists are rebuilt on every read, so they reflect panels removed since the
                // last call.
                ProcessUpdatesToInstallDefer();
                return updatestoinstall;
            }
        }

        /// <summary>
        /// return the list of updates to defer
        /// </summary>
        public Update[] UpdatesToDefer
        {
            get
            {
                ProcessUpdatesToInstallDefer();
                return updatestodefer;
            }
        }

        /// <summary>
        /// return the list of all updates
        /// </summary>
        public Update[] AllUpdates
        {
            get
            {
                ArrayList all = new ArrayList();
                foreach( ReviewUpdate p in reviewlist )
                {
                    foreach( Update u in p.UpdateList )
                    {
                        all.Add( u );
                    }
                }
                return (Update[])( Tools.RemoveRepeatItem( all ) ).ToArray( typeof( Update ) );
            }
        }

        public UpdateDetails[] AllUpdateDetails
        {
            get
            {
                return updatedetails;
            }
        }

        /// <summary>
        /// The review screen has at least one review update panel
        /// </summary>
        public ReviewUpdate[] ReviewUpdatePanels
        {
            get
            {
                return ( reviewlist.ToArray( typeof( ReviewUpdate ) ) ) as ReviewUpdate[];
            }
        }

        /// <summary>
        /// Dynamically update the text of the grid.
        /// </summary>
        public string Text
        {
            get
            {
                return tb_title.Text;
            }

            set
            {
                // Marshalled through the Dispatcher so the title can be set from a non-UI thread;
                // the getter is not marshalled.
                this.Dispatcher.Invoke( new Action( () =>
                    {
                        tb_title.Text = value;
                    } )
                  );
            }
        }

        /// <summary>
        /// set the updates that will be reviewe
        /// </summary>
        private void UseUpdates()
        {
            foreach( UpdateDetails d in updatedetails )
            {
                if( d.Type.Equals( UpdateDetails.ReviewType.IGNORED ) == false )
                {
                    ReviewUpdate ru = new ReviewUpdate( d );
                    ru.SetReviewAction( new RoutedEventHandler( ReviewButtonPressed ) );
                    ru.SetDeferAction( deferhandler );
                    AddUpdate( ru );
                }
            }
            if( reviewlist.Count == 0 )
            {
                AddEmpty();
            }
            SetTabOrder();
        }

        /// <summary>
        /// Add an update item
        /// </summary>
        /// <param name="u"></param>
        private void AddUpdate( ReviewUpdate u )
        {
            // Only the first added panel switches from the empty text to the update list.
            if( !sp_updates.IsVisible )
            {
                sp_updates.Visibility = Visibility.Visible;
                tb_content_none.Height = 0;
            }
            sp_updates.Children.Add( u );
            reviewlist.Add( u );
        }

        private void AddEmpty()
        {
            // Acts only while the empty text is hidden, so repeated calls leave the sizes
            // unchanged.
            if( tb_content_none.Visibility == Visibility.Hidden )
            {
                tb_content_none.Visibility = Visibility.Visible;
                tb_content_none.Height = 40;
                sp_updates.Height = 0;
                this.Height = 65;
            }
        }

        private void RemoveUpdate( ReviewUpdate ru )
        {
            sp_updates.Children.Remove( ru );
            reviewlist.Remove( ru );
            // Marking the details IGNORED means UseUpdates would skip them if the grid were
            // rebuilt from the same array.
            ru.UpdateDetails.Type = UpdateDetails.ReviewType.IGNORED;
            sp_updates.Height -= ru.Height;
            this.Height -= ru.Height;
            if( reviewlist.Count == 0 )
            {
                AddEmpty();
            }
        }

        /// <summary>
        /// Upon review pressed, following components are done for the UpdateDetails:
        /// Type: IGNORED
        /// </summary>
        private void ReviewButtonPressed( object sender, EventArgs args )
        {
            // The sender must be an SUButton whose MyParent is a ReviewUpdate, or the cast throws.
            ReviewUpdate ru = (ReviewUpdate) ( (SUButton) sender ).MyParent;
            RemoveUpdate( ru );
            // The panel is already removed when the handler runs; it receives the panel as sender
            // and null arguments.
            ru.Dispatcher.Invoke( reviewhandler, new object[] { ru, null } );
        }

        /// <summary>
        /// an update can only be from one source, that being install or defer
        /// for all the Updates use User Choice, not required to be processed as
        /// they are already in their correct array
        /// </summary>
        private void ProcessUpdatesToInstallDefer()
        {
            ArrayList inslist = new ArrayList(), deflist = new ArrayList();

            foreach( ReviewUpdate r in reviewlist )
            {
                UpdateDetails.ReviewType type = r.UpdateDetails.Type;
                // Only FORCE and INSTALL panels contribute; panels of any other type add nothing
                // to either list.
                if( type.Equals( UpdateDetails.ReviewType.FORCE ) )
                {
                    foreach( Update u in r.UpdateList )
                    {
                        inslist.Add( u );
                    }
                }
                else if( type.Equals( UpdateDetails.ReviewType.INSTALL ) )
                {
                    foreach( Update u in r.UpdateList )
                    {
                        if( u.Status != UpdateStatus.Installed )
                        {
                            deflist.Add( u );
                        }
                    }
                }
            }

            // The install list is deduplicated before it is used to filter the deferral list.
            inslist = RemoveRepeat( inslist );
            // The deferral list is first deduplicated by string, then stripped of any entry that
            // is the same object as an install entry, so an update present in both ends up only in
            // the install list.
            deflist = RemoveRepeat( RemoveRepeat( deflist ), inslist );

            updatestoinstall = (Update[]) inslist.ToArray( typeof( Update ) );
            updatestodefer = (Update[]) deflist.ToArray( typeof( Update ) );
        }

        /// <summary>
        /// Keeps the first occurrence of each string form and modifies the list in place; for
        /// example A,B,A,C,B becomes A,B,C.
        /// </summary>
        private ArrayList RemoveRepeat( ArrayList arr )
        {
            for( int i = 0; i < arr.Count; i++ )
            {
                for( int j = i + 1; j < arr.Count; j++ )
                {
                    if( arr[i].ToString() == arr[j].ToString() )
                    {
                        arr.RemoveAt( j );
                        // After RemoveAt the next item shifts into slot j, so j is stepped back to
                        // check it too.
                        j--;
                    }
                }
            }
            return arr;
        }

        /// <summary>
        /// Matches by reference, unlike the single-list overload which compares ToString values;
        /// list1 is modified in place.
        /// </summary>
        private ArrayList RemoveRepeat( ArrayList list1, ArrayList list2 )
        {
            for( int i = 0; i < list1.Count; i++ )
            {
                for( int j = 0; j < list2.Count; j++ )
                {
                    if( list1[i] == list2[j] )
                    {
                        list1.RemoveAt( i );
                        // Stepping i back rechecks the item shifted into slot i, and the break
                        // stops after the first match.
                        i--;
                        break;
                    }
                }
            }
            return list1;
        }
    }
}
