/*
 * Code-behind for a debugger control that shows the layout info tree of a screen picked from a
 * list. The code here keeps one ScreenLayoutInfoNodeViewModel as InfoTree and resyncs it in place
 * rather than replacing it. Choosing a view sets ScreenLayoutView, which syncs InfoTree from that
 * view's CurrentLayoutInfo, and Refresh syncs it again on demand. Views exposes the static
 * ScreenView.Screens collection.
 */
using System.Windows;
using System.Windows.Controls;
using Weltezo.Screens.Layout.Wpf;
using System.Collections.ObjectModel;

namespace Weltezo.Screens.Layout.Debugger
{
    /// <summary>
    /// Interaction logic for ScreenLayoutTreeView.xaml
    /// </summary>
    public partial class ScreenLayoutTreeView : System.Windows.Controls.UserControl
    {
        #region Static defs
        /// <summary>
        /// This default instance is created once at registration; each ScreenLayoutTreeView
        /// sets its own instance in its constructor, and syncing mutates that in place.
        /// </summary>
        public static DependencyProperty InfoTreeProperty
            = DependencyProperty.Register("InfoTree",
                typeof(ScreenLayoutInfoNodeViewModel),
                typeof(ScreenLayoutTreeView),
                new PropertyMetadata(new ScreenLayoutInfoNodeViewModel(null)));
        #endregion

        #region Fields
        private IScreenLayoutView screenLayoutView;
        #endregion

        #region Constructor

        public ScreenLayoutTreeView()
        {
            // Set before InitializeComponent so this control has its own instance instead of the
            // default from the registration metadata.
            InfoTree = new ScreenLayoutInfoNodeViewModel(null);
            InitializeComponent();
        }

        #endregion

        #region Properties
        public IScreenLayoutView ScreenLayoutView
        {
            get
            {
                return screenLayoutView;
            }
            set
            {
                // A resync happens only when a different view is assigned; picking the same view
                // again leaves the tree unchanged until Refresh.
                if (screenLayoutView != value)
                {
                    screenLayoutView = value;

                    if (screenLayoutView != null)
                    {
                        InfoTree.SyncWithInfoNode(screenLayoutView.CurrentLayoutInfo);
                    }
                    else
                    {
                        // Without a view, the tree is synced against a new node built from null,
                        // not against null itself.
                        InfoTree.SyncWithInfoNode(new ScreenLayoutInfoNode(null));
                    }
                }
            }
        }
        public ScreenLayoutInfoNodeViewModel InfoTree
        {
            get
            {
                return (ScreenLayoutInfoNodeViewModel)GetValue(InfoTreeProperty);
            }
            set
            {
                SetValue(InfoTreeProperty, value);
            }
        }
        #endregion

        #region Manual event handlers
        /// <summary>
        /// Rereads CurrentLayoutInfo from the current view, since reassigning the same view does
        /// not resync.
        /// </summary>
        public void Refresh(object sender, RoutedEventArgs e)
        {
            InfoTree.SyncWithInfoNode(ScreenLayoutView.CurrentLayoutInfo);
        }
        public ObservableCollection<ScreenView> Views
        {
            get
            {
                return ScreenView.Screens;
            }
        }
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // as yields null when the selection is cleared or is not a ScreenView, which sends the
            // setter down its no-view branch.
            ScreenView selected = viewsList.SelectedItem as ScreenView;
            ScreenLayoutView = selected;
        }
        #endregion

    }
}
