/*
 * Displays the playbacks that reference a chosen palette handle and turns selections in them into
 * context events. Layout properties arrive through OnPropertiesChanged, which runs on the UI
 * thread and hands controllers and the halo flag to the view model, resolves the button size and
 * stores the palette handle. A changed palette handle queues UpdateReferencingPlaybacks on a work
 * queue; that method clears the loaded flag, has the view model rebuild its list and sets the flag
 * again. A class-level SelectionChanged handler builds RangeSelectionEventArgs from a
 * SelectionArea and fires either per-handle marquee previews or one click event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.ShowLibraryDisplay;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("referencingPlaybacksControl")]
    public class ReferencingPlaybacksViewControl : SkinableScreenControl
    {
        #region Fields
        /// <summary>
        /// Created in the constructor with this control's Dispatcher and released and set to null
        /// in Dispose.
        /// </summary>
        private ReferencingPlaybacksViewModel viewModel;

        /// <summary>
        /// Global here means "no local override": UpdateButtonSize then falls back to the global
        /// size.
        /// </summary>
        private HandleButtonSize localButtonSize = HandleButtonSize.Global;

        /// <summary>
        /// Starts as Tiny, the same as the ButtonScale default, so the fallback and the displayed
        /// size agree before any layout property arrives.
        /// </summary>
        private HandleButtonSize globalButtonSize = HandleButtonSize.Tiny;

        /// <summary>
        /// Holds the effective size that UpdateButtonSize resolves from the local and global sizes;
        /// callers set LocalButtonSize or GlobalButtonSize rather than this directly.
        /// </summary>
        public static readonly DependencyProperty ButtonScaleProperty =
                DependencyProperty.Register("ButtonScale",
                typeof(HandleButtonSize),
                typeof(ReferencingPlaybacksViewControl),
                new PropertyMetadata(HandleButtonSize.Tiny));

        #endregion // Fields

        /// <summary>
        /// Defaults to true; UpdateReferencingPlaybacks posts false before a rebuild and true after
        /// it, including when the rebuild throws.
        /// </summary>
        public static readonly DependencyProperty ReferencingPlaybacksLoadedProperty =
                DependencyProperty.Register("ReferencingPlaybacksLoaded",
                typeof(bool),
                typeof(ReferencingPlaybacksViewControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Filled from the "PaletteHandle" layout property; a changed value is what starts a
        /// rebuild.
        /// </summary>
        private PaletteHandle selectedPaletteHandle;

        #region Constructors
        /// <summary>
        /// The class handler sees SelectionChanged raised by any Selector inside any instance of
        /// this control, because the event bubbles up to it.
        /// </summary>
        static ReferencingPlaybacksViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReferencingPlaybacksViewControl), new FrameworkPropertyMetadata(typeof(ReferencingPlaybacksViewControl)));
            EventManager.RegisterClassHandler(typeof(ReferencingPlaybacksViewControl), Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnListBoxSelectionChanged));
        }

        /// <summary>
        /// Runs the queued rebuild actions; exceptions those actions throw come out through its
        /// UnhandledException event, which the constructor wires to logging.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// The view model gets this control's Dispatcher so it can post collection changes back to
        /// the UI thread.
        /// </summary>
        public ReferencingPlaybacksViewControl()
        {
            // Instantiate the ViewModel
            viewModel = new ReferencingPlaybacksViewModel(Dispatcher);
            // Bindings in the control's template resolve against the view model, which the
            // ViewModel property returns from the field just assigned.
            DataContext = this.ViewModel;

            this.workQueue.UnhandledException += this.workQueue_UnhandledException;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Gets the view model associated with this control.
        /// </summary>
        protected ReferencingPlaybacksViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <see cref="IScreenControl.Dispose"/>
        public override void Dispose()
        {
            // The null check makes a second Dispose skip the view model and go straight to the
            // base class.
            if (this.ViewModel != null)
            {
                this.ViewModel.Dispose();
                viewModel = null;
            }
            
            base.Dispose();
        }

        /// <summary>
        /// Setting the same value again does nothing; a change recomputes ButtonScale at once.
        /// </summary>
        public HandleButtonSize LocalButtonSize
        {
            get
            {
                return localButtonSize;
            }
            set
            {
                if (localButtonSize != value)
                {
                    localButtonSize = value;
                    this.UpdateButtonSize();
                }
            }
        }

        /// <summary>
        /// Like LocalButtonSize, only a changed value recomputes ButtonScale, and it only matters
        /// while the local size is Global.
        /// </summary>
        public HandleButtonSize GlobalButtonSize
        {
            get
            {
                return globalButtonSize;
            }
            set
            {
                if (globalButtonSize != value)
                {
                    globalButtonSize = value;
                    this.UpdateButtonSize();
                }
            }
        }

        /// <summary>
        /// Gets or sets the HandleButtonSize of the Handle Buttons.
        /// </summary>
        public HandleButtonSize ButtonScale
        {
            get { return (HandleButtonSize)GetValue(ButtonScaleProperty); }
            set { this.SetValue(ButtonScaleProperty, value); }
        }

        /// <summary>
        /// The cast assumes the queue reports an Exception object; it is logged at Error level.
        /// </summary>
        private void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        #region ReferencingPlaybackLoaded Property
        /// <summary>
        /// A method form of the setter so it can be wrapped in a BooleanHandler and posted with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public void SetReferencingPlaybacksLoaded(bool value)
        {
            ReferencingPlaybacksLoaded = value;
        }

        /// <summary>
        /// Gets or sets the ReferencingPlaybacks Loaded Property.
        /// </summary>
        public bool ReferencingPlaybacksLoaded
        {
            get { return (bool)GetValue(ReferencingPlaybacksLoadedProperty); }
            set { this.SetValue(ReferencingPlaybacksLoadedProperty, value); }
        }
        #endregion ReferencingPlaybackLoaded Property

        #region SelectedPaletteHandle Property
        /// <summary>
        /// Only a changed value queues a rebuild; the action is submitted with key 1 through
        /// UniqueInvoke.
        /// </summary>
        private PaletteHandle SelectedPaletteHandle
        {
            get
            {
                return this.selectedPaletteHandle;
            }

            set
            {
                if (this.selectedPaletteHandle != value)
                {
                    this.selectedPaletteHandle = value;
                    this.workQueue.UniqueInvoke(1, new Action(this.UpdateReferencingPlaybacks));
                }
            }
        }
        #endregion SelectedPaletteHandle Property


        #region Properties
        /// <summary>
        /// Missing keys leave current values untouched, and controller entries of the wrong type
        /// are skipped by the "as" casts. The DisplayHalo, scale and PaletteHandle entries are cast
        /// directly, so they must hold values of those types.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                // Everything below touches the view model and dependency properties, so it runs
                // only on the UI thread.
                if (this.Dispatcher.CheckAccess())
                {
                    if (this.Properties.ContainsKey("HandleController"))
                    {
                        HandleController controller = this.Properties["HandleController"].Value as HandleController;
                        if (controller != null)
                        {
                            this.ViewModel.Handles = controller;
                        }
                    }
                    if (this.Properties.ContainsKey("PlaybackController"))
                    {
                        PlaybackController controller = this.Properties["PlaybackController"].Value as PlaybackController;
                        if (controller != null)
                        {
                            this.ViewModel.Playbacks = controller;
                        }
                    }
                    if (this.Properties.ContainsKey("PaletteController"))
                    {
                        PaletteController controller = this.Properties["PaletteController"].Value as PaletteController;
                        if (controller != null)
                        {
                            this.ViewModel.Palettes = controller;
                        }
                    }
                    if (this.Properties.ContainsKey("IconController"))
                    {
                        IconController controller = this.Properties["IconController"].Value as IconController;
                        if (controller != null)
                        {
                            this.ViewModel.Icons = controller;
                        }
                    }
                    if (this.Properties.ContainsKey("DisplayHalo"))
                    {
                        this.ViewModel.DisplayHalo = (bool)this.Properties["DisplayHalo"].Value;
                    }

                    // The global handle size
                    if (this.Properties.ContainsKey("HandleButtonScale"))
                    {
                        // The global size is applied before the local one; each setter recomputes
                        // ButtonScale, so a local override read next replaces the global-only
                        // result.
                        this.GlobalButtonSize = (HandleButtonSize)this.Properties["HandleButtonScale"].Value;
                    }

                    // The local handle size
                    if (this.Properties.ContainsKey("LocalHandleButtonScale"))
                    {
                        this.LocalButtonSize = (HandleButtonSize)this.Properties["LocalHandleButtonScale"].Value;
                    }

                    // The palette handle that is chosen
                    if (this.Properties.ContainsKey("PaletteHandle"))
                    {
                        // Read after the controllers, so when the queued rebuild calls into the
                        // view model the controllers from this same property set are already
                        // assigned.
                        this.SelectedPaletteHandle = (PaletteHandle)this.Properties["PaletteHandle"].Value;
                    }
                }
                else
                {
                    // Posts this same method to the UI thread with no arguments and returns; the
                    // Properties are read again when it runs there.
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged), null);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list for the handle stored in SelectedPaletteHandle when it runs, not when
        /// it was queued, so a later selection wins. The flag changes go through BeginInvoke so
        /// they land on the UI thread in the order posted, whatever thread runs this; an exception
        /// from the rebuild still leaves the flag set back to true.
        /// </summary>
        public void UpdateReferencingPlaybacks()
        {
            try
            {
                // Blocks the thread running this for 200 ms before the loaded flag is cleared.
                Thread.Sleep(200);

                this.Dispatcher.BeginInvoke(new BooleanHandler(this.SetReferencingPlaybacksLoaded), false);
                // The view model clears its old items and syncs the new handles through its own
                // Dispatcher posts.
                this.viewModel.UpdateReferencingPalettes(this.SelectedPaletteHandle);
            }
            finally
            {
                this.Dispatcher.BeginInvoke(new BooleanHandler(this.SetReferencingPlaybacksLoaded), true);
            }
        }
        #endregion // Properties

        /// <summary>
        /// Updates the displayed size of the handles according to the set sizes.
        /// </summary>
        private void UpdateButtonSize()
        {
            // Example: local Global with global Small gives Small. Local Large gives Large
            // whatever the global size is.
            this.ButtonScale = this.LocalButtonSize == HandleButtonSize.Global ?
                this.GlobalButtonSize :
                this.LocalButtonSize;
        }

        /// <summary>
        /// Acts only when the sender is this control and the selection came from a SelectionArea;
        /// other selectors inside it are ignored. Items must be HandleViewModel instances, since
        /// Cast throws on any other type.
        /// </summary>
        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var control = sender as ReferencingPlaybacksViewControl;
            var listBox = e.OriginalSource as SelectionArea;
            if (control != null && listBox != null)
            {
                // A held left button marks the selection as a preview, for example during a
                // marquee drag; after release it is treated as final.
                var isPreview = Mouse.LeftButton == MouseButtonState.Pressed;

                // Preview uses SelectedItems, final uses OrderedSelectedItems; break entries from
                // BreakingWrapPanel are dropped in both cases.
                List<Handle> list = isPreview
                    ? listBox.SelectedItems.Cast<HandleViewModel>().Where(h => !BreakingWrapPanel.IsBreak(h)).Select(h => h.Handle).ToList()
                    : listBox.OrderedSelectedItems.Cast<HandleViewModel>().Where(h => !BreakingWrapPanel.IsBreak(h)).Select(h => h.Handle).ToList();

                // Start and end are the first and last handles of the list, and both are null when
                // nothing remains selected.
                RangeSelectionEventArgs args = new RangeSelectionEventArgs
                {
                    HandleList = list,
                    StartHandle = list.FirstOrDefault(),
                    EndHandle = list.LastOrDefault(),
                    Preview = isPreview,
                };

                // The SelectionArea is passed on as the sender in place of the control.
                control.referencingPlaybacksHandleContainer_RangeSelected(e.OriginalSource, args);
            }
        }

        #region #############  Handle Button Events  ##############

        /// <summary>
        /// For a non-empty list, a preview fires one MarqueePreview per handle, each with that
        /// handle's group and a one-item index list, so three handles give three events; a final
        /// selection fires a single Click carrying the whole list.
        /// </summary>
        private void referencingPlaybacksHandleContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
        {
            if (e.HandleList != null && e.StartHandle != null)
            {
                if (e.HandleList.Count > 0)
                {
                    if (e.Preview)
                    {
                        foreach (Handle selectedHandle in e.HandleList)
                        {
                            List<int> indexes = new List<int>();
                            indexes.Add(selectedHandle.Index);

                            ContextExecutor.FireEvent("ReferencingPlaybacksWindow.MarqueePreview", new ActionParameter("group", selectedHandle.Group), new ActionParameter("indexes", indexes));
                        }
                    }
                    else
                    {
                        ContextExecutor.FireEvent("ReferencingPlaybacksWindow.Click", new ActionParameter("handles", e.HandleList));
                    }
                }
            }
            else if (e.StartHandle != null && e.EndHandle != null)
            {
                // This is for range selection passing in the first select which is ignored..
                if (e.StartHandle.CompareTo(e.EndHandle) != 0)
                {
                    // When the ends differ the end handle is clicked first and the start handle
                    // second; equal ends give one click.
                    ContextExecutor.FireEvent("ReferencingPlaybacksWindow.Click", new ActionParameter("handles", Enumerable.Repeat(e.EndHandle, 1)));
                }

                ContextExecutor.FireEvent("ReferencingPlaybacksWindow.Click", new ActionParameter("handles", Enumerable.Repeat(e.StartHandle, 1)));
            }
        }
        #endregion
        #endregion
    }
}
