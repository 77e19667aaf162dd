/*
 * Hosts the touch-screen list of active playbacks. The constructor creates an
 * ActivePlaybacksViewModel and makes it the DataContext. OnPropertiesChanged passes the layout's
 * handle, playback and icon controllers, the halo flag and the button scales into that view model
 * or into this control. OnApplyTemplate finds the template's PaneContainer, and that container's
 * RangeSelected events become ActivePlaybacksWindow events fired through ContextExecutor. Button
 * size comes from a local value that may defer to a global one, and the result is kept in the
 * ButtonScale dependency property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Screens.Layout;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Tags the control with the layout id activePlaybacksControl.
	/// </summary>
	[LayoutControl("activePlaybacksControl")]
	public class ActivePlaybacksViewControl : SkinableScreenControl
	{
		private ActivePlaybacksViewModel viewModel = null;
		private PaneContainer handleContainer = null;
		/// <summary>
		/// Holds the resolved size that UpdateButtonSize writes. It starts as Large, which matches
		/// the default of globalButtonSize, so an untouched control shows Large before any property
		/// arrives.
		/// </summary>
		public static readonly DependencyProperty ButtonScaleProperty =
			DependencyProperty.Register("ButtonScale",
											typeof(HandleButtonSize),
											typeof(ActivePlaybacksViewControl),
											new PropertyMetadata(HandleButtonSize.Large));

		protected ActivePlaybacksViewModel ViewModel
		{
			get { return viewModel; }
		}

		public PaneContainer HandleContainer
		{
			get { return handleContainer; }
			// Moves the RangeSelected subscription from the old container to the new one, so only
			// the current container reports selections here. Assigning null only unsubscribes, as
			// Dispose does.
			set
			{
				if (handleContainer != value)
				{
					if (handleContainer != null)
					{
						handleContainer.RangeSelected -= OnHandleContainer_RangeSelected;
					}

					handleContainer = value;

					if (handleContainer != null)
					{
						handleContainer.RangeSelected += OnHandleContainer_RangeSelected;
					}
				}
			}
		}

		/// <summary>
		/// Points the default style key at this type so WPF looks up the control's theme style by
		/// ActivePlaybacksViewControl.
		/// </summary>
		static ActivePlaybacksViewControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ActivePlaybacksViewControl),
															new FrameworkPropertyMetadata(typeof(ActivePlaybacksViewControl)));
		}


		/// <summary>
		/// The container is disposed before HandleContainer is set to null. The setter then removes
		/// this control's RangeSelected handler from it.
		/// </summary>
		public override void Dispose()
		{
			if (ViewModel != null)
			{
				ViewModel.Dispose();
				viewModel = null;
			}

			if (HandleContainer != null)
			{
				HandleContainer.Dispose();
				HandleContainer = null;
			}

			base.Dispose();
		}


		/// <summary>
		/// Global means no local override, and UpdateButtonSize then falls back to
		/// GlobalButtonSize.
		/// </summary>
		private HandleButtonSize localButtonSize = HandleButtonSize.Global;
		/// <summary>
		/// Setting the same value does nothing; a change recomputes ButtonScale at once.
		/// </summary>
		public HandleButtonSize LocalButtonSize
		{
			get { return localButtonSize; }
			set
			{
				if (localButtonSize != value)
				{
					localButtonSize = value;
					UpdateButtonSize();
				}
			}
		}

		private HandleButtonSize globalButtonSize = HandleButtonSize.Large;
		/// <summary>
		/// Only reaches ButtonScale while LocalButtonSize is Global; otherwise a change is stored
		/// but leaves the shown size as it is.
		/// </summary>
		public HandleButtonSize GlobalButtonSize
		{
			get { return globalButtonSize; }
			set
			{
				if (globalButtonSize != value)
				{
					globalButtonSize = value;
					UpdateButtonSize();
				}
			}
		}

		public HandleButtonSize ButtonScale
		{
			get { return (HandleButtonSize)GetValue(ButtonScaleProperty); }
			set { SetValue(ButtonScaleProperty, value); }
		}



		public ActivePlaybacksViewControl()
			: base()
		{
			// The view model gets this control's dispatcher so its controller event handlers can
			// post list updates to the UI thread.
			viewModel = new ActivePlaybacksViewModel(base.Dispatcher);
			DataContext = ViewModel;
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if (Properties != null)
			{
				// Called off the UI thread, the method reposts itself through BeginInvoke and runs
				// again on the dispatcher thread, reading Properties as they are at that time.
				if (Dispatcher.CheckAccess()) //All code in this block is thread safe.
				{

					// Both keys must be present before either controller is applied; a present key
					// whose value is not the expected type leaves that controller unchanged.
					if(Properties.ContainsKey("ActivePlaybacks") && Properties.ContainsKey("HandleController"))
					{
						var playbackController = Properties["ActivePlaybacks"].Value as PlaybackController;
						var handleController = Properties["HandleController"].Value as HandleController;

						//Order is important here,  we should not attempt to show playbacks until we have handles
                        //so the handles will already be added (by the handles controller) before the playbacks
						if (handleController != null)
							ViewModel.Handles = handleController;

						if (playbackController != null)
							ViewModel.Playbacks = playbackController;
					}

                    if(Properties.ContainsKey("IconController"))
                    {
                        var iconController = Properties["IconController"].Value as IconController;

                        if (iconController != null)
                            ViewModel.Icons = iconController;
                    }

					//Display halo
					if (Properties.ContainsKey("DisplayHalo"))
					{
						// The value must be a boxed bool, or the cast throws.
						ViewModel.DisplayHalo = (bool)Properties["DisplayHalo"].Value;
					}

					//Handle size
					if (Properties.ContainsKey("HandleButtonScale"))
					{
						// The global size is set before the local one, so when both keys arrive
						// together the last UpdateButtonSize call sees the local override.
						GlobalButtonSize = (HandleButtonSize)Properties["HandleButtonScale"].Value;
					}

					if (Properties.ContainsKey("LocalHandleButtonScale"))
					{
						LocalButtonSize = (HandleButtonSize)Properties["LocalHandleButtonScale"].Value;
						return;
					}
				}
				else
				{
					this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));  
				}
			}
		}


		public override void OnApplyTemplate()
		{
			try
			{

				base.OnApplyTemplate();

				// FindName gives null when the template has no part of that name or the part is
				// not a PaneContainer. The setter then just drops any earlier subscription.
				HandleContainer = Template.FindName("ActivePlaybackListContainer", this) as PaneContainer;

			}
			catch (Exception ex)
			{
				// Template failures are logged, not rethrown, so a faulty skin leaves the control
				// without range selection instead of stopping it.
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);

			}

		}

		/// <summary>
		/// With a non-empty HandleList and a StartHandle, a preview fires one MarqueePreview per
		/// handle, each with that handle's group and a one-element index list. A final selection
		/// fires a single Click with the whole list. Without a HandleList but with both ends, Click
		/// fires for EndHandle and then for StartHandle, and EndHandle is skipped when the two
		/// compare equal. For example, handles A to B give Click(B) then Click(A), and A to A gives
		/// only Click(A). An empty list or a missing StartHandle fires nothing.
		/// </summary>
		void OnHandleContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
		{
			if (e.HandleList != null && e.StartHandle != null)
			{
				if (e.HandleList.Count > 0)
				{
					if (e.Preview)
					{
						foreach (Handle handle in e.HandleList)
						{
							List<int> indexes = new List<int>();
							indexes.Add(handle.Index);
							ContextExecutor.FireEvent("ActivePlaybacksWindow.MarqueePreview", new ActionParameter("group", handle.Group), new ActionParameter("indexes", indexes));
						}
					}
					else
					{
						ContextExecutor.FireEvent("ActivePlaybacksWindow.Click", new ActionParameter("handles", e.HandleList));
					}
				}
			}
			else if (e.StartHandle != null && e.EndHandle != null)
			{
				if (e.StartHandle.CompareTo(e.EndHandle) != 0)
				{
					ContextExecutor.FireEvent("ActivePlaybacksWindow.Click", new ActionParameter("handles", Enumerable.Repeat<Handle>(e.EndHandle, 1)));
				}

				ContextExecutor.FireEvent("ActivePlaybacksWindow.Click", new ActionParameter("handles", Enumerable.Repeat<Handle>(e.StartHandle, 1)));
			}
		}

		/// <summary>
		/// Runs whenever either size changes, so ButtonScale follows the latest pair.
		/// </summary>
		private void UpdateButtonSize()
		{
			// Example: Local Global with Global Large gives Large, while Local Small gives Small
			// whatever the global size is.
			ButtonScale = (LocalButtonSize == HandleButtonSize.Global) ? GlobalButtonSize : LocalButtonSize;
		}
	}
}
