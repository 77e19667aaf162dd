/* **************************************************************************
 File:
   StackRegionWindowControl.cs
 Description:
   Specifies the WpfControlLibrary control that is used to display a 
   LayoutWindow on the screen.
 ************************************************************************** */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Scrolling;
using Weltezo.Screens.Layout.Stack;
using MenuItem = Weltezo.Menus.MenuItem;

namespace Weltezo.Screens.Layout.Wpf
{

    /// <summary>
	/// The specialisation of a SkinableScreenControl used to display a single
	/// LayoutWindow.  This uses the StackRegionControl template to display a 
	/// screen that contains the furniture appropriate to a LayoutWindow.
	/// </summary>
	[TemplatePart( Name = "PART_view", Type = typeof( ScreenView ) )]
	public class StackRegionWindowControl : SkinableScreenControl
	{
        #region Commands
        /// <summary>
        /// The command fields are filled once by the static constructor, so the getters below
        /// return the same shared instances to every control. LayoutCommand is a public field with
        /// no getter, so code outside this class can replace it.
        /// </summary>
        private static RoutedUICommand activateCommand;
        private static RoutedUICommand closeCommand;
        private static RoutedUICommand sizeCommand;
        private static RoutedUICommand screenCommand;
        public static RoutedUICommand LayoutCommand;
        private static RoutedUICommand closeOverlayCommand;
        private static RoutedUICommand openContextOverlayCommand;
        private static RoutedUICommand openAppearanceOverlayCommand;

        public static RoutedUICommand ActivateCommand
        {
            get { return activateCommand; }
        }
        public static RoutedUICommand CloseCommand
        {
            get { return closeCommand; }
        }
        public static RoutedUICommand SizePositionCommand
        {
            get { return sizeCommand; }
        }
        public static RoutedUICommand ScreenCommand
        {
            get { return screenCommand; }
        }
        public static RoutedUICommand CloseOverlayCommand
        {
            get { return closeOverlayCommand; }
        }

        public static RoutedUICommand OpenContextOverlayCommand
        {
            get { return openContextOverlayCommand; }
        }
        public static RoutedUICommand OpenAppearanceOverlayCommand
        {
            get { return openAppearanceOverlayCommand; }
        }
        #endregion

		/// <summary>
		/// The hosted view is owned by this control. The ChildView setter disposes the previous
		/// instance whenever a different one is assigned, including null.
		/// </summary>
		private ScreenView screenView;
		/// <summary>
		/// The model this control mirrors. The SourceWindow setter keeps its event subscriptions in
		/// step with whichever window is current.
		/// </summary>
		private LayoutWindow sourceWindow;
		private MenuItem titleItem;
		private MenuItem headerItem;
		private MenuItem windowHelpPromptItem;
		/// <summary>
		/// This field is set only by the class-level ScrollChanged handler, and only once a scroll
		/// bar is visible. Until then, scroll requests and scroll restores do nothing.
		/// </summary>
		private ScrollViewer windowScroll;
		private WindowStack windowStack;

		public static readonly DependencyProperty ContextMenuModelProperty;
		public static readonly DependencyProperty LayoutWindowVisibilityProperty;
		public static DependencyProperty SourceWindowIdProperty;
		public static DependencyProperty TitleProperty;
		public static readonly DependencyProperty HelpPromptProperty;
		public static readonly DependencyProperty ContextMenuStackProperty;
		public static readonly DependencyProperty LayoutMenuStackProperty;
		public static DependencyProperty HeaderProperty;
		public static readonly DependencyProperty IconNameProperty;
		public static readonly DependencyProperty CloseVisibleProperty;
		public static readonly DependencyProperty MenuVisibleProperty;
		public static readonly DependencyProperty LayoutDecorationsProperty;
		public static DependencyProperty ActiveProperty;
		public static readonly DependencyProperty PropertiesModeProperty;
		public static readonly DependencyProperty OverlayModeProperty;
		public static readonly DependencyProperty ShowDropDownMenuProperty;
		public static readonly DependencyProperty RegionNamesProperty;
		public static DependencyProperty WindowFurnitureProperty;

        /// <summary>
        /// Creates the commands, registers every dependency property and installs the default style
        /// key and class scroll handler. This runs once per type, before any instance exists.
        /// </summary>
        static StackRegionWindowControl()
		{
            activateCommand = new RoutedUICommand("Activate", "ActivateCommand", typeof(StackRegionWindowControl));
            closeCommand = new RoutedUICommand("Close", "CloseCommand", typeof(StackRegionWindowControl));
            sizeCommand = new RoutedUICommand("Size and position the window", "SizePositionCommand", typeof(StackRegionWindowControl));
            screenCommand = new RoutedUICommand("Change Screen", "ScreenCommand", typeof(StackRegionWindowControl));
            LayoutCommand = new RoutedUICommand("Set Layout", "LayoutCommand", typeof(StackRegionWindowControl));
            closeOverlayCommand = new RoutedUICommand("CloseOverlay", "CloseOverlayCommand", typeof(StackRegionWindowControl));
            openContextOverlayCommand = new RoutedUICommand("OpenContextOverlay", "OpenContextOverlayCommand", typeof(StackRegionWindowControl));
            openAppearanceOverlayCommand = new RoutedUICommand("OpenAppearanceOverlay", "OpenAppearanceOverlayCommand", typeof(StackRegionWindowControl));

			// The default is null at the metadata level. The instance constructor assigns each
			// control its own WindowMenuViewModel, so the SourceWindow setter can call
			// SetMenuStacks on it without a null check.
			ContextMenuModelProperty = DependencyProperty.Register("ContextMenuModel", typeof(WindowMenuViewModel),
																   typeof( StackRegionWindowControl ),
																   new UIPropertyMetadata( null ) );
			LayoutWindowVisibilityProperty = DependencyProperty.Register("LayoutWindowVisibility", typeof(LayoutWindow.Visibility),
																		 typeof( StackRegionWindowControl ),
																		 new UIPropertyMetadata( LayoutWindow.Visibility.Visible ) );
			SourceWindowIdProperty = DependencyProperty.Register("SourceWindowId", typeof(string),
																 typeof( StackRegionWindowControl ) );
			TitleProperty = DependencyProperty.Register("Title", typeof(string),
														typeof( StackRegionWindowControl ) );
			HelpPromptProperty = DependencyProperty.Register("HelpPrompt", typeof(string),
														     typeof( StackRegionWindowControl ),
														      new UIPropertyMetadata(string.Empty) );
			ContextMenuStackProperty = DependencyProperty.Register("ContextMenuStack", typeof(MenuStack),
																   typeof( StackRegionWindowControl ),
																   new UIPropertyMetadata( null ) );
			LayoutMenuStackProperty = DependencyProperty.Register("LayoutMenuStack", typeof(MenuStack),
																  typeof( StackRegionWindowControl ),
																  new UIPropertyMetadata( null ) );
			HeaderProperty = DependencyProperty.Register("Header", typeof(string),
														 typeof( StackRegionWindowControl ) );
			IconNameProperty = DependencyProperty.Register("IconName", typeof(string),
														   typeof( StackRegionWindowControl ),
														   new UIPropertyMetadata( null ) );
			CloseVisibleProperty = DependencyProperty.Register("CloseVisible", typeof(bool),
														       typeof( StackRegionWindowControl ),
														       new UIPropertyMetadata( false ) );
			MenuVisibleProperty = DependencyProperty.Register("MenuVisible", typeof(bool),
														      typeof( StackRegionWindowControl ),
														      new UIPropertyMetadata( false ) );
			LayoutDecorationsProperty = DependencyProperty.Register("LayoutDecorations", typeof(LayoutDecorations),
															        typeof( StackRegionWindowControl ),
															        new PropertyMetadata( LayoutDecorations.Off ) );
			ActiveProperty = DependencyProperty.Register("Active", typeof(bool),
														 typeof( StackRegionWindowControl ),
														 new PropertyMetadata( false ) );
			PropertiesModeProperty = DependencyProperty.Register("PropertiesMode", typeof(bool),
																 typeof( StackRegionWindowControl ),
																 new UIPropertyMetadata( false ) );

			OverlayModeProperty = DependencyProperty.Register("OverlayMode", typeof(OverlayModes),
															  typeof( StackRegionWindowControl ),
															  new UIPropertyMetadata( OverlayModes.None ) );

			ShowDropDownMenuProperty = DependencyProperty.Register("ShowDropDownMenu", typeof(bool),
																   typeof( StackRegionWindowControl ),
																   new UIPropertyMetadata( false ) );

			// A default value in metadata is a single object shared by all instances that never
			// set the property. The constructor replaces it per instance so that
			// UpdateRegionNames' Clear and Add calls never touch another control's list.
			RegionNamesProperty = DependencyProperty.Register("RegionNames", typeof(ObservableCollection<LoadedStackRegion>), 
															typeof( StackRegionWindowControl ),
															new UIPropertyMetadata( new ObservableCollection<LoadedStackRegion>() ) );

			WindowFurnitureProperty = DependencyProperty.Register("WindowFurniture", typeof(bool),
																   typeof( StackRegionWindowControl ),
																   new UIPropertyMetadata( true ) );

			// Points the default style lookup at this type, so the theme style keyed by
			// StackRegionWindowControl supplies the template that OnApplyTemplate searches for
			// PART_view.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof( StackRegionWindowControl ),
				new FrameworkPropertyMetadata( typeof( StackRegionWindowControl ) ) );
			// ScrollChanged bubbles, so this one class handler sees scroll changes from any
			// ScrollViewer inside any instance's template. This is how the control discovers its
			// scroller without walking the visual tree.
			EventManager.RegisterClassHandler( typeof( StackRegionWindowControl ), ScrollViewer.ScrollChangedEvent, new RoutedEventHandler( ScrollViewer_ScrollChanged ) );
		}



        /// <summary>
        /// Gives this instance its own region list and menu view model in place of the shared or
        /// null defaults registered above.
        /// </summary>
        public StackRegionWindowControl()
        {
			RegionNames = new ObservableCollection<LoadedStackRegion>();
			ContextMenuModel = new WindowMenuViewModel();
        }

        /// <summary>
        /// A ScrollViewer is adopted only while one of its bars is computed Visible, and its
        /// offsets are then pushed back into the source window as floats. Example: if the content
        /// fits and both bars are hidden, the event is ignored, and any scroller recorded earlier
        /// stays in place. With nested ScrollViewers, the last one to raise the event with a
        /// visible bar becomes the ContextWindowScroller.
        /// </summary>
        private static void ScrollViewer_ScrollChanged(object sender, RoutedEventArgs e)
        {
	        if (sender is StackRegionWindowControl window && e.OriginalSource is ScrollViewer scroll)
	        {
		        if ((scroll.ComputedHorizontalScrollBarVisibility == Visibility.Visible) ||
		            (scroll.ComputedVerticalScrollBarVisibility == Visibility.Visible))
		        {
			        window.ContextWindowScroller = scroll;
			        if (null != window.SourceWindow)
			        {
				        window.SourceWindow.VerticalScrollOffset = (float) scroll.VerticalOffset;
				        window.SourceWindow.HorizontalScrollOffset = (float) scroll.HorizontalOffset;
			        }
		        }
	        }
        }

		/// <summary>
		/// Assigning a different view disposes the old one and re-runs UpdateHostedView. Assigning
		/// the same reference does nothing.
		/// </summary>
		public ScreenView ChildView
		{
			get
			{
				return ( screenView );
			}

			set
			{
				if (screenView != value)
				{
					if (screenView != null)
						screenView.Dispose();

					screenView = value;

					UpdateHostedView();
				}
			}
		}



		/// <summary>
		/// Exceptions are logged with Error severity and not rethrown, so template application
		/// continues. A PART_view of the wrong type makes the cast throw and is logged. A missing
		/// part leaves ChildView null.
		/// </summary>
		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();

				ChildView = (ScreenView) Template.FindName( "PART_view", this );

				if (ChildView != null)
				{
					// The handler is attached here so that scroll offsets held by this control are
					// restored once the view is in the tree.
					ChildView.Loaded += ChildView_Loaded;
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

        /// <summary>
        /// Applies the stored offsets at Loaded, then detaches itself and repeats the restore once
        /// after the next layout pass. By then the content extent that the ScrollViewer limits
        /// offsets against has been measured.
        /// </summary>
        private void ChildView_Loaded(object sender, RoutedEventArgs e)
        {
	        if (ContextWindowScroller != null)
	        {
		        ContextWindowScroller.ScrollToHorizontalOffset(HorizontalScrollOffset);
		        ContextWindowScroller.ScrollToVerticalOffset(VerticalScrollOffset);
	        }

	        if (ChildView != null)
	        {
		        ChildView.Loaded -= ChildView_Loaded;
		        ChildView.LayoutUpdated += windowScroll_LayoutUpdated;
	        }
        }

		/// <summary>
		/// A one-shot handler that unsubscribes first. Without that, every later layout pass would
		/// snap the scroll position back to the stored offsets.
		/// </summary>
		private void windowScroll_LayoutUpdated( object sender, EventArgs e )
		{
			if (ChildView != null)
			{
				ChildView.LayoutUpdated -= windowScroll_LayoutUpdated;
			}
			if (ContextWindowScroller != null)
			{
				ContextWindowScroller.ScrollToHorizontalOffset( HorizontalScrollOffset );
				ContextWindowScroller.ScrollToVerticalOffset( VerticalScrollOffset );
			}
		}

		/// <summary>
		/// Both ChildView and SourceWindow call this method, so whichever of the two is assigned
		/// second completes the wiring. The group, menu stack and control factory are all set
		/// before SetScreenLayout. With either one missing, only LayoutMenuStack is cleared.
		/// </summary>
		private void UpdateHostedView()
		{
			if ((ChildView != null) && (SourceWindow != null))
			{
				ChildView.ScreenGroup = SourceWindow.Id;
				LayoutMenuStack = SourceWindow.LayoutStack;
				ChildView.MenuStack = SourceWindow.LayoutStack;
				ChildView.ControlFactory = ScreenManager<WpfScreenView, ScreenControl>.ControlFactory;
				ChildView.SetScreenLayout();
			}
			else
			{
				LayoutMenuStack = null;
			}
		}

		/// <summary>
		/// Moves all five event subscriptions from the old window to the new one and then refreshes
		/// every derived property. Geometry and buttons are applied before subscribing. A non-null
		/// window must provide a ContextMenuStack with a MenuSystem, since both are dereferenced.
		/// Assigning null clears the id, title, header and context menu stacks only.
		/// </summary>
		public LayoutWindow SourceWindow
		{
			get
			{
				return ( sourceWindow );
			}

			set
			{
				if (sourceWindow != value)
				{
					if (null != sourceWindow)
					{
						sourceWindow.DisplayPropertyChanged -= sourceWindow_DisplayPropertyChanged;
						sourceWindow.ScrollChanged -= sourceWindow_ScrollChanged;
						sourceWindow.PreviewSave -= sourceWindow_PreviewSave;
						sourceWindow.VisibleChanged -= visibility_ValueChanged;
						sourceWindow.CloseDropDownMenu -= SourceWindow_CloseDropDownMenus;
					}

					sourceWindow = value;

					if (null != sourceWindow)
					{
						SourceWindowId = sourceWindow.Id;
						UpdateGeometry();
						UpdateButtons();

						sourceWindow.DisplayPropertyChanged += sourceWindow_DisplayPropertyChanged;
						sourceWindow.ScrollChanged += sourceWindow_ScrollChanged;
						sourceWindow.PreviewSave += sourceWindow_PreviewSave;
						sourceWindow.VisibleChanged += visibility_ValueChanged;
						sourceWindow.CloseDropDownMenu += SourceWindow_CloseDropDownMenus;

						UpdateVisibility();

						WindowTitleItem = sourceWindow.Prompt( "title" );
						WindowHeaderItem = sourceWindow.Prompt( "header" );
						WindowHelpPromptItem = sourceWindow.Prompt( "help" );
						// The window supplies its font as a family name string, which is wrapped
						// into a FontFamily for the whole control.
						FontFamily = new FontFamily( sourceWindow.FontFamily );

                        // Refills the region list only if WindowStack is already assigned.
                        // Otherwise the WindowStack setter fills it later.
                        UpdateRegionNames();

						// The offsets are copied into this control so that ChildView_Loaded and
						// the following layout pass can restore the saved scroll position.
						HorizontalScrollOffset = sourceWindow.HorizontalScrollOffset;
						VerticalScrollOffset = sourceWindow.VerticalScrollOffset;

						ContextMenuStack = sourceWindow.ContextMenuStack;
						ContextMenuModel.SetMenuStacks(sourceWindow.ContextMenuStack, sourceWindow.ContextMenuStack.MenuSystem.TouchStack);

						// This call comes last so that the hosted view is configured with the
						// window's id and layout stack after everything else has been updated.
						UpdateHostedView();
					}
					else
					{
						SourceWindowId = null;
						WindowTitleItem = null;
						WindowHeaderItem = null;
						ContextMenuStack = null;
						ContextMenuModel.SetMenuStacks(null, null);
					}
				}
			}
		}

		public WindowMenuViewModel ContextMenuModel
		{
			get { return (WindowMenuViewModel)GetValue(ContextMenuModelProperty); }
			set { SetValue(ContextMenuModelProperty, value); }
		}


		/// <summary>
		/// Always queued with BeginInvoke, even when already on the UI thread, so the visibility
		/// update runs after the current dispatcher work item.
		/// </summary>
		private void visibility_ValueChanged( object sender, EventArgs e )
		{
			Dispatcher.BeginInvoke( new VoidHandler( UpdateVisibility ) );
		}

		/// <summary>
		/// Falls back to Visible when there is no source window, matching the registered default.
		/// </summary>
		protected void UpdateVisibility()
		{
			if (SourceWindow != null)
			{
				this.LayoutWindowVisibility = SourceWindow.Visible;
			}
			else
			{
				this.LayoutWindowVisibility = LayoutWindow.Visibility.Visible;
			}
		}

		public LayoutWindow.Visibility LayoutWindowVisibility
		{
			get { return (LayoutWindow.Visibility)GetValue(LayoutWindowVisibilityProperty); }
			set { SetValue(LayoutWindowVisibilityProperty, value); }
		}


		public string SourceWindowId
		{
			get
			{
				return ( (string)GetValue( StackRegionWindowControl.SourceWindowIdProperty ) );
			}
			set
			{
				SetValue( StackRegionWindowControl.SourceWindowIdProperty, value );
			}
		}

		/// <summary>
		/// Moves the ItemRePaint subscription to the new item and refreshes Title at once, so a
		/// null item immediately yields an empty title.
		/// </summary>
		protected MenuItem WindowTitleItem
		{
			get { return titleItem;  }
			set
			{
				if (titleItem != value)
				{
					if (titleItem != null)
					{
						titleItem.ItemRePaint -= title_ItemRePaint;
					}

					titleItem = value;

					if (titleItem != null)
					{
						titleItem.ItemRePaint += title_ItemRePaint;
					}
					UpdateTitle();
				}
			}
		}

		/// <summary>
		/// Repaint notifications may arrive on another thread. This runs the update directly when
		/// on the UI thread and otherwise queues it on the dispatcher, because dependency
		/// properties may only be set on their owning thread.
		/// </summary>
		protected void title_ItemRePaint(object sender, EventArgs e)
		{
			if (Dispatcher.CheckAccess())
			{
				UpdateTitle();
			}
			else
			{
				Dispatcher.BeginInvoke( new VoidHandler( UpdateTitle ) );
			}
		}

		/// <summary>
		/// Title follows the item's caption text, or string.Empty when no title prompt exists.
		/// </summary>
		protected void UpdateTitle()
		{
			if (WindowTitleItem != null)
			{
				Title = WindowTitleItem.Caption.CaptionText;
			}
			else
			{
				Title = string.Empty;
			}
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}


		/// <summary>
		/// Follows the same pattern as WindowTitleItem, but refreshes both Header and IconName
		/// through UpdateHeader.
		/// </summary>
		protected MenuItem WindowHeaderItem
		{
			get
			{
				return headerItem;
			}
			set
			{
				if (headerItem != value)
				{
					if (headerItem != null)
					{
						headerItem.ItemRePaint -= header_ItemRePaint;
					}

					headerItem = value;

					if (headerItem != null)
					{
						headerItem.ItemRePaint += header_ItemRePaint;
					}
					UpdateHeader();
				}
			}
		}

		/// <summary>
		/// Follows the same pattern for the help prompt, feeding HelpPrompt through
		/// UpdateHelpPrompt.
		/// </summary>
		protected MenuItem WindowHelpPromptItem
		{
			get
			{
				return windowHelpPromptItem;
			}
			set
			{
				if (windowHelpPromptItem != value)
				{
					if (windowHelpPromptItem != null)
					{
						windowHelpPromptItem.ItemRePaint -= helpPrompt_ItemRePaint;
					}

					windowHelpPromptItem = value;

					if (windowHelpPromptItem != null)
					{
						windowHelpPromptItem.ItemRePaint += helpPrompt_ItemRePaint;
					}
					UpdateHelpPrompt();
				}
			}
		}

		private void helpPrompt_ItemRePaint(object sender, EventArgs e)
		{
			if (Dispatcher.CheckAccess())
			{
				UpdateHelpPrompt();
			}
			else
			{
				Dispatcher.BeginInvoke( new VoidHandler( UpdateHelpPrompt ) );
			}
		}

		private void UpdateHelpPrompt()
		{
			if (WindowHelpPromptItem != null)
			{
				HelpPrompt = WindowHelpPromptItem.Caption.CaptionText;
			}
			else
			{
				HelpPrompt = string.Empty;
			}
		}

		public string HelpPrompt
		{
			get { return (string)GetValue(HelpPromptProperty); }
			set { SetValue(HelpPromptProperty, value); }
		}

		/// <summary>
		/// Uses the same thread marshalling as the title repaint handler.
		/// </summary>
		protected void header_ItemRePaint( object sender, EventArgs e )
		{
			if (Dispatcher.CheckAccess())
			{
				UpdateHeader();
			}
			else
			{
				Dispatcher.BeginInvoke( new VoidHandler( UpdateHeader ) );
			}
		}


		public MenuStack ContextMenuStack
		{
			get
			{
				return ( (MenuStack)GetValue( StackRegionWindowControl.ContextMenuStackProperty ) );
			}
			set
			{
				SetValue( StackRegionWindowControl.ContextMenuStackProperty, value );
			}
		}

		public MenuStack LayoutMenuStack
		{
			get
			{
				return ( (MenuStack)GetValue( StackRegionWindowControl.LayoutMenuStackProperty ) );
			}
			set
			{
				SetValue( StackRegionWindowControl.LayoutMenuStackProperty, value );
			}
		}

		/// <summary>
		/// IconName is set only when the caption has an icon with a non-empty key. Otherwise it is
		/// null, so a template can treat null as "no icon". Without a header item, Header becomes
		/// empty and IconName null.
		/// </summary>
		protected void UpdateHeader()
		{
			if (WindowHeaderItem != null)
			{
				Header = WindowHeaderItem.Caption.CaptionText;

				if (WindowHeaderItem.Caption.Icon != null &&
					(!string.IsNullOrEmpty( WindowHeaderItem.Caption.Icon.Key )))
				{
					IconName = WindowHeaderItem.Caption.Icon.Key;
				}
				else
				{
					IconName = null;
				}
			}
			else
			{
				Header = string.Empty;
				IconName = null;
			}
		}

		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public string IconName
		{
			get { return (string)GetValue(IconNameProperty); }
			set { SetValue(IconNameProperty, value); }
		}

		public bool CloseVisible
		{
			get { return (bool)GetValue(CloseVisibleProperty); }
			set { SetValue(CloseVisibleProperty, value); }
		}

		public bool MenuVisible
		{
			get { return (bool)GetValue(MenuVisibleProperty); }
			set { SetValue(MenuVisibleProperty, value); }
		}


		/// <summary>
		/// Wraps the Panel.ZIndex attached property on this control. It affects stacking order only
		/// when the parent is a Panel.
		/// </summary>
		public int ZIndex
		{
			get
			{
				return (int) GetValue( Panel.ZIndexProperty );
			}
			set
			{
				SetValue( Panel.ZIndexProperty, value );
			}
		}

		/// <summary>
		/// Marshals model display changes onto the UI thread before the geometry, button and
		/// decoration properties are touched.
		/// </summary>
		protected void sourceWindow_DisplayPropertyChanged( object sender, EventArgs e )
		{
			if (Dispatcher.CheckAccess())
			{
				DisplayPropertyChanged();
			}
			else
			{
				Dispatcher.BeginInvoke( new VoidHandler( DisplayPropertyChanged ) );
			}
		}

		/// <summary>
		/// Refreshes every display-derived property in one step. LayoutDecorations is updated only
		/// here, so it keeps its default Off until the first display change after a window is
		/// assigned.
		/// </summary>
		private void DisplayPropertyChanged()
		{
			UpdateGeometry();
			UpdateButtons();
            UpdateLayoutDecorations();
		}

		public LayoutDecorations LayoutDecorations
		{
			get { return (LayoutDecorations)GetValue(LayoutDecorationsProperty); }
			set { SetValue(LayoutDecorationsProperty, value); }
		}

        private void UpdateLayoutDecorations()
        {
            if (SourceWindow != null)
            {
                LayoutDecorations = SourceWindow.LayoutMode;
            }
        }

        /// <summary>
        /// Places the control in the parent Grid by converting the window's layout coordinates to
        /// cell indexes through StackRegionControl. Spans are raised to at least 1 because Grid
        /// rejects a span below 1. Example: a DisplayWidth that converts to 0 columns becomes
        /// ColumnSpan 1.
        /// </summary>
        public void UpdateGeometry()
		{
			if (null != SourceWindow)
			{
				// Set the position of the window.
				SetValue( Grid.ColumnProperty, StackRegionControl.LayoutSystemToGridX( SourceWindow.Left ) );
				SetValue( Grid.RowProperty, StackRegionControl.LayoutSystemToGridY( SourceWindow.Top ) );

				// Set the size of the window
				int width = StackRegionControl.LayoutSystemToGridX( SourceWindow.DisplayWidth );
				int height = StackRegionControl.LayoutSystemToGridY( SourceWindow.DisplayHeight );

				width = width >= 1 ? width : 1;
				height = height >= 1 ? height : 1;

				SetValue( Grid.ColumnSpanProperty, width );
				SetValue( Grid.RowSpanProperty, height );
			}
		}

		/// <summary>
		/// Copies the close and menu visibility flags from the window. With no window, the previous
		/// values are kept.
		/// </summary>
		public void UpdateButtons()
		{
			if (null != SourceWindow)
			{
				CloseVisible = SourceWindow.CloseVisible;
				MenuVisible = SourceWindow.MenuVisible;
			}
		}

		public bool Active
		{
			get { return (bool)GetValue(ActiveProperty); }
			set { SetValue(ActiveProperty, value); }
		}


		/// <summary>
		/// The window stack and source window are detached first so that no model event can reach a
		/// half-disposed control. ChildView is set to null so its setter disposes the hosted view.
		/// The menu model is disposed after SourceWindow has already cleared its stacks.
		/// </summary>
		public override void Dispose()
		{
			WindowStack = null;
			SourceWindow = null;
			ChildView = null;

            if (ContextMenuModel != null)
            {
                ContextMenuModel.Dispose();
                ContextMenuModel = null;
            }
            windowScroll = null;

			base.Dispose();
		}

		/// <summary>
		/// Publicly readable, but assigned only from within this class.
		/// </summary>
		public System.Windows.Controls.ScrollViewer ContextWindowScroller
		{
			get { return windowScroll; }
			private set { windowScroll = value; }
		}

		/// <summary>
		/// Just before the window is saved, writes the live scroll offsets into the window raising
		/// the event (the sender), so the saved state matches the screen.
		/// </summary>
		private void sourceWindow_PreviewSave(object sender, EventArgs e)
		{		
			if( sender is LayoutWindow window )
			{
				if( null != ContextWindowScroller )
				{
					window.VerticalScrollOffset = (float)ContextWindowScroller.VerticalOffset;
					window.HorizontalScrollOffset = (float)ContextWindowScroller.HorizontalOffset;
				}
			}
		}

		/// <summary>
		/// Uses the synchronous Invoke, so whoever raised the request waits until the scroll has
		/// been applied on the UI thread.
		/// </summary>
		private void sourceWindow_ScrollChanged(object sender, ScrollRequest e)
		{
			Dispatcher.Invoke( new ScrollHandler( ProcessScroll ), e );			
		}

		/// <summary>
		/// These hold the offsets to restore when the view loads. They are filled from the source
		/// window and are not updated as the user scrolls.
		/// </summary>
		public float VerticalScrollOffset { get; set; }

		public float HorizontalScrollOffset { get; set; }

		/// <summary>
		/// Requests are ignored until a scroller has been adopted. For each direction, Count is an
		/// absolute offset for AbsoluteScroll and a delta for Scroll. Example: at vertical offset
		/// 40, a Scroll with Count 10 moves to 50, while an AbsoluteScroll with Count 10 moves to
		/// 10.
		/// </summary>
		private void ProcessScroll( ScrollRequest scroll )
		{
			if( null != ContextWindowScroller )
			{

				switch( scroll.Direction )
				{
					case ScrollRequest.Directions.Vertical:
						switch( scroll.Scroll )
						{
							case ScrollRequest.Behaviour.AbsoluteScroll:
								ContextWindowScroller.ScrollToVerticalOffset( scroll.Count );
								break;

							case ScrollRequest.Behaviour.Scroll:
								ContextWindowScroller.ScrollToVerticalOffset( ContextWindowScroller.VerticalOffset + scroll.Count );
								break;

							case ScrollRequest.Behaviour.Start:
								ContextWindowScroller.ScrollToTop();
								break;

							case ScrollRequest.Behaviour.End:
								ContextWindowScroller.ScrollToEnd();
								break;

							case ScrollRequest.Behaviour.LineUp:
								ContextWindowScroller.LineUp();
								break;

							case ScrollRequest.Behaviour.LineDown:
								ContextWindowScroller.LineDown();
								break;

							case ScrollRequest.Behaviour.PageUp:
								ContextWindowScroller.PageUp();
								break;

							case ScrollRequest.Behaviour.PageDown:
								ContextWindowScroller.PageDown();
								break;
						}
						break;

					// Horizontal requests reuse the vertical behaviour names: Start and End map to
					// left and right ends, LineUp and LineDown to LineLeft and LineRight, and
					// PageUp and PageDown to PageLeft and PageRight.
					case ScrollRequest.Directions.Horizontal:
						switch( scroll.Scroll )
						{
							case ScrollRequest.Behaviour.AbsoluteScroll:
								ContextWindowScroller.ScrollToHorizontalOffset( scroll.Count );
								break;

							case ScrollRequest.Behaviour.Scroll:
								ContextWindowScroller.ScrollToHorizontalOffset( ContextWindowScroller.HorizontalOffset + scroll.Count );
								break;

							case ScrollRequest.Behaviour.Start:
								ContextWindowScroller.ScrollToLeftEnd();
								break;

							case ScrollRequest.Behaviour.End:
								ContextWindowScroller.ScrollToRightEnd();
								break;

							case ScrollRequest.Behaviour.LineUp:
								ContextWindowScroller.LineLeft();
								break;

							case ScrollRequest.Behaviour.LineDown:
								ContextWindowScroller.LineRight();
								break;

							case ScrollRequest.Behaviour.PageUp:
								ContextWindowScroller.PageLeft();
								break;

							case ScrollRequest.Behaviour.PageDown:
								ContextWindowScroller.PageRight();
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// A depth-first, pre-order search that returns the first ScrollViewer found, including the
		/// starting element itself. The out value is null when the subtree contains none.
		/// </summary>
		public static bool FindWindowScroll( DependencyObject parent, out ScrollViewer scroll )
		{
			if (parent is ScrollViewer)
			{
				scroll = parent as ScrollViewer;
				return ( true );
			}
			else
			{
				for (int child = 0; child < VisualTreeHelper.GetChildrenCount( parent ); child++)
				{
					if (FindWindowScroll( VisualTreeHelper.GetChild( parent, child ), out scroll ))
					{
						return ( true );
					}
				}

				scroll = null;
				return ( false );
			}
		}



		public bool PropertiesMode
		{
			get { return (bool)GetValue(PropertiesModeProperty); }
			set { SetValue(PropertiesModeProperty, value); }
		}

		public OverlayModes OverlayMode
		{
			get { return (OverlayModes)GetValue(OverlayModeProperty); }
			set { SetValue(OverlayModeProperty, value); }
		}

		public bool ShowDropDownMenu
		{
			get { return (bool)GetValue(ShowDropDownMenuProperty); }
			set { SetValue(ShowDropDownMenuProperty, value); }
		}

		/// <summary>
		/// Closing is marshalled to the UI thread the same way as the repaint handlers, because
		/// ShowDropDownMenu is a dependency property.
		/// </summary>
		private void SourceWindow_CloseDropDownMenus(object sender, EventArgs e)
		{
			if (Dispatcher.CheckAccess())
			{
				CloseDropDownMenu();
			}
			else
			{
				Dispatcher.BeginInvoke(new VoidHandler(CloseDropDownMenu));
			}
		}

		private void CloseDropDownMenu()
		{
			ShowDropDownMenu = false;
		}


        /// <summary>
        /// Moves the RegisteredDisplaysChanged subscription to the new stack and refreshes the
        /// region list at once. Setting null only unsubscribes and leaves the current list as it
        /// is.
        /// </summary>
        internal WindowStack WindowStack
        {
            get { return windowStack; }
            set
            {
                if (value != windowStack)
                {
                    if (windowStack != null)
                    {
                        windowStack.RegisteredDisplaysChanged -= windowStack_RegisteredDisplaysChanged;
                    }

                    windowStack = value;

                    if (windowStack != null)
                    {
                        UpdateRegionNames();
                        windowStack.RegisteredDisplaysChanged += windowStack_RegisteredDisplaysChanged;
                    }
                }
            }
        }

        private void windowStack_RegisteredDisplaysChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                UpdateRegionNames();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(UpdateRegionNames));
            }
        }

        /// <summary>
        /// Clears the list in place rather than replacing it, so bindings see the change through
        /// collection notifications. The list stays empty unless both WindowStack and SourceWindow
        /// are set, and the stack's display names are copied in the order returned.
        /// </summary>
        private void UpdateRegionNames()
        {
            RegionNames.Clear();

            if ((WindowStack != null) && (SourceWindow != null))
            {
                foreach (LoadedStackRegion item in WindowStack.GetRegisteredDisplayNames())
                {
                    RegionNames.Add(item);
                }
            }
        }

		/// <summary>
		/// Gets / Sets the collection of region names that are loaded into a window in title strip.
		/// </summary>
		public ObservableCollection<LoadedStackRegion> RegionNames
		{
			get { return (ObservableCollection<LoadedStackRegion>)GetValue(RegionNamesProperty); }
			set { SetValue(RegionNamesProperty, value); }
		}

		public bool WindowFurniture
		{
			get { return (bool)GetValue(WindowFurnitureProperty); }
			set { SetValue(WindowFurnitureProperty, value); }
		}

		#region Automation Peer

		/// <summary>
		/// An automation peer that reports this control as a control element. Its name comes from
		/// Title, and its automation id is the class name, so every instance shares the same id.
		/// </summary>
		class StackRegionWindowControlAutomationPeer : FrameworkElementAutomationPeer
		{
			public StackRegionWindowControlAutomationPeer( StackRegionWindowControl owner )
				: base( owner )
			{ }

			protected override bool IsControlElementCore()
			{
				return ( true );
			}

			protected override string GetAutomationIdCore()
			{
				return( Owner.GetType().Name.ToString() );
			}

			protected override string GetNameCore()
			{
				return( ( Owner as StackRegionWindowControl ).Title );
			}

			protected override string GetItemTypeCore()
			{
				return( Owner.GetType().ToString() );
			}
		}

		/// <summary>
		/// No peer is created unless CodedUITestHelper.Automatable is true. Returning null leaves
		/// the control without a custom automation peer.
		/// </summary>
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
		{
			if( CodedUITestHelper.Automatable )
			{
				return new StackRegionWindowControlAutomationPeer( this );
			}
			else
			{
				return ( null );
			}
		}

		#endregion

		/// <summary>
		/// The typed delegate that lets sourceWindow_ScrollChanged pass the ScrollRequest argument
		/// through Dispatcher.Invoke to ProcessScroll.
		/// </summary>
		private delegate void ScrollHandler( ScrollRequest e );
	}
}
