using System;
using System.Windows;

using Weltezo.Acw.Titan.Show;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;

using System.Windows.Input;
using Weltezo.Screens.Touch.Controls.ShowFileBrowser;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Base class for shared functionality for the different FileBrowser UI implementation 
    /// </summary>
    public abstract class ShowFileBrowserControlBase : SkinableScreenControl
    {
        public static RoutedUICommand SetDriveFilter = new RoutedUICommand("Filter Drive", "SetDriveFilter", typeof(ShowFileBrowserControlBase));
        public static RoutedUICommand StartTextFilter = new RoutedUICommand("Search", "StartTextFilter", typeof(ShowFileBrowserControlBase));
        public static RoutedUICommand SelectShow = new RoutedUICommand("Select Show", "SelectShow", typeof(ShowFileBrowserControlBase));
        public static RoutedUICommand SelectVersion = new RoutedUICommand("Select Version", "SelectVersion", typeof(ShowFileBrowserControlBase));
        private ShowFileBrowserViewModelBase viewmodel;
        /// <summary>
        /// Initialised before the constructor body runs, so RegisterInterfaces already has a
        /// provider.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Registers default UICommands for the UI and binds them to a method call. 
        /// </summary>
        public ShowFileBrowserControlBase()
            : base()
        {
            this.CommandBindings.Add(new CommandBinding(SetDriveFilter, SetDriveFilterExecuted));
            this.CommandBindings.Add(new CommandBinding(StartTextFilter, StartTextFilterExecuted));
            this.CommandBindings.Add(new CommandBinding(SelectShow, SelectShowExecuted));
            this.CommandBindings.Add(new CommandBinding(SelectVersion, SelectVersionExecuted));
            // Virtual call from the constructor. An override runs before the derived constructor
            // body, so only derived field initialisers have run at that point.
            this.RegisterInterfaces();
        }
        /// <summary>
        /// Register actions and triggers externally accessible. Is overriden when inheriting this base class.
        /// </summary>
        protected virtual void RegisterInterfaces()
        {
            // No events are registered when the static Executor is null.
            if (Weltezo.Menus.Providers.ProviderBase.Executor != null)
            {
                this.Provider.TryRegisterEvent("ShowFileBrowser.StartSearch");
                this.Provider.TryRegisterEvent("ShowFileBrowser.SelectedDriveChanged");
                this.Provider.TryRegisterEvent("ShowFileBrowser.SelectedShowChanged");
                this.Provider.TryRegisterEvent("ShowFileBrowser.SelectedVersionChanged");
            }
        }
        /// <summary>
        /// Provider for all actions and triggers for use outside the UI, and locally defined.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }
        /// <summary>
        /// UICommand for filtering the drive on which files are listed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SetDriveFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a DriveFilterViewModel. Any other type throws
            // InvalidCastException. Only its DrivePathKey is passed on.
            var driveFilter = (DriveFilterViewModel)e.Parameter;
            this.ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedDriveChanged", new ActionParameter("drive", driveFilter.DrivePathKey));
        }
        /// <summary>
        /// UI Command to start the text filtered search, normally activated by pressing enter or the search button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartTextFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("ShowFileBrowser.StartSearch");
        }
        /// <summary>
        /// UICommand to update the version browser when a new show has been opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SelectShowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the show's name is passed on, as "show".
            var show = (ShowFileViewModel)e.Parameter;
            this.ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedShowChanged", new ActionParameter("show", show.Name));
        }
        /// <summary>
        /// UI Command for version selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SelectVersionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The version is identified by the PathDevice of its Info, passed as "version".
            var version = ((ShowVersionViewModel)e.Parameter).Info.PathDevice;
            this.ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedVersionChanged", new ActionParameter("version", version));

        }
        /// <summary>
        /// The viewmodel of the UI
        /// </summary>
        public ShowFileBrowserViewModelBase ViewModel
        {
            get
            {
                return this.viewmodel;
            }
            // Also sets DataContext, so bindings follow the new view model. The previous one is
            // not disposed here.
            set
            {
                this.viewmodel = value;
                this.DataContext = value;
            }
        }
        /// <summary>
        /// Updates ViewModel and view UI with new information when underlying data has changed
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            // The base handler runs on every call, including the off-thread call that is re-queued
            // below, so it runs twice in that case. ViewModel must be set before properties
            // arrive. Each value is cast to its exact type.
            base.OnPropertiesChanged();
            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    if (this.Properties.ContainsKey("ShowController"))
                    {
                        
                        this.ViewModel.Show= (ShowController)this.Properties["ShowController"].Value;
                        
                    }
                    if (this.Properties.ContainsKey("SelectedShow"))
                    {
                        this.ViewModel.SelectedShow = (string)this.Properties["SelectedShow"].Value;
                    }
                    if (this.Properties.ContainsKey("TextSearchActive"))
                    {
                        this.ViewModel.IsFilterEditing = (bool)this.Properties["TextSearchActive"].Value;
                    }
                    if (this.Properties.ContainsKey("SearchString"))
                    {
                        this.ViewModel.SearchString = (string)this.Properties["SearchString"].Value;
                    }
                    if (this.Properties.ContainsKey("CurrentShowName"))
                    {
                        this.ViewModel.CurrentShowName = (string)this.Properties["CurrentShowName"].Value;
                    }
                    if (this.Properties.ContainsKey("SelectedDrive"))
                    {
                        this.ViewModel.DriveFilter = (AcwPathDeviceKey)this.Properties["SelectedDrive"].Value;
                    }
                    if (this.Properties.ContainsKey("SelectedVersion"))
                    {
                        this.ViewModel.SelectedVersion = (AcwPathDeviceKey)this.Properties["SelectedVersion"].Value;
                    }
                    
                }
                else
                {
                    // Re-runs the whole method on the UI thread.
                    this.Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
                    
                }
                
            }
        }
        /// <summary>
        /// Actions performed when the UI is closed 
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // ViewModel must be set by this point. base.Dispose runs even if disposing it
                // throws.
                this.ViewModel.Dispose();
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
