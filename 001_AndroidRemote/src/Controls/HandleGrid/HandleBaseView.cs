/*
 * Base view for a tile that shows one Handle: its icon, plus a background and text colour that
 * follow the handle's state. Binding a handle subscribes to its SelectedChanged and ContentChanged
 * events and to its info's Updated event. Info updates become an icon id, which IconController
 * resolves to icon info whose image goes into the ImageView. The Highlighted, Selected and Active
 * flags reduce by priority to DisplayState, which rebuilds the background and text colour. Events
 * raised off the UI thread are posted back to it. Subclasses supply the layout, the pressed
 * background and the text colouring.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

using Weltezo.Screens.Droid.Layout;
using Android.OS;

namespace AndroidRemote.Controls.HandleGrid
{
	public abstract class HandleBaseView : RelativeLayout
	{
		public HandleBaseView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public HandleBaseView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// Runs from the base constructor, so any override executes before the subclass constructor
		/// body. The background is built here for the initial Normal state, before any handle is
		/// bound.
		/// </summary>
		protected virtual void Initialize()
		{
			Inflate(Context, LayoutResourceId, this);
			Image = FindViewById<ImageView>(Resource.Id.Image);
			// The first child of the inflated layout receives the state backgrounds, not this view
			// itself.
			InnerLayout = GetChildAt(0) as ViewGroup;
			SetBackground();
		}

		protected ViewGroup InnerLayout { get; set; }
		public ImageView Image { get; set; }

		Handle boundHandle;
		public Handle BoundHandle
		{
			get { return boundHandle; }
			set
			{
				// Old handle events are unhooked before the field changes. Afterwards the icon and
				// state flags are refreshed from the new handle, or reset to false and icon 0 when
				// it is null.
				if (value != boundHandle)
				{
					ClearHandleEventHandlers();
					boundHandle = value;
					if (boundHandle != null)
					{
						HandleInfo = boundHandle.Info;
						boundHandle.SelectedChanged += BoundHandle_SelectedChanged;
						boundHandle.ContentChanged += BoundHandle_ContentChanged;
					}
					else
					{
						HandleInfo = null;
					}
					OnInfoUpdated();
					OnHandleStateChanged();
				}
			}
		}

		protected virtual void ClearHandleEventHandlers()
		{
			if (boundHandle != null)
			{
				boundHandle.SelectedChanged -= BoundHandle_SelectedChanged;
				boundHandle.ContentChanged -= BoundHandle_ContentChanged;
			}
		}

		StateInfo handleInfo;
		protected StateInfo HandleInfo
		{
			get { return handleInfo; }
			set
			{
				// Only swaps the Updated subscription; the icon is refreshed separately through
				// OnInfoUpdated by BoundHandle or the event handlers.
				if (value != handleInfo)
				{
					ClearInfoEventHandlers();
					handleInfo = value;
					if (handleInfo != null)
					{
						handleInfo.Updated += HandleInfo_Updated;
					}
				}
			}
		}

		protected virtual void ClearInfoEventHandlers()
		{
			if (handleInfo != null)
			{
				handleInfo.Updated -= HandleInfo_Updated;
			}
		}

		bool isHighlighted = false;
		public bool IsHighlighted
		{
			get { return isHighlighted; }
			set
			{
				if (isHighlighted != value)
				{
					isHighlighted = value;
					SetHandleState();
				}
			}
		}

		bool isSelected = false;
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					SetHandleState();
				}
			}
		}

		bool isActive = false;
		public bool IsActive
		{
			get { return isActive; }
			set
			{
				if (isActive != value)
				{
					isActive = value;
					SetHandleState();
				}
			}
		}

		HandleState selectionState = HandleState.Normal;
		public HandleState DisplayState
		{
			get
			{
				return selectionState;
			}
			set
			{
				if (selectionState != value)
				{
					selectionState = value;
					SetBackground();
				}
			}
		}

		protected void SetHandleState()
		{
			HandleState newState = GetHandleState();
			DisplayState = newState;
		}

		/// <summary>
		/// Priority is Highlighted, then Selected, then Active, else Normal; a handle that is both
		/// selected and active shows Selected.
		/// </summary>
		protected virtual HandleState GetHandleState()
		{
			HandleState newState;
			if (IsHighlighted)
			{
				newState = HandleState.Highlighted;
			}
			else if (IsSelected)
			{
				newState = HandleState.Selected;
			}
			else if (IsActive)
			{
				newState = HandleState.Active;
			}
			else
			{
				newState = HandleState.Normal;
			}
			return newState;
		}

		protected abstract void SetTextColor(Color textColour);
		protected virtual int LayoutResourceId { get { return Resource.Layout.Handle; } }
		protected abstract int PressedBackgroundResourceId { get; }

		int iconId = 0;
		protected int IconId
		{
			get { return iconId; }
			set
			{
				if (iconId != value)
				{
					iconId = value;
					// Ids are looked up only when they are positive and IconController is set, so
					// IconController must be assigned before a handle is bound. Assigning it later
					// has no effect until the icon id changes.
					if (iconId > 0 && IconController != null)
					{
						IconInfo = IconController.GetIconInfo(iconId) as AndroidIconStateInfo;
					}
					else
					{
						IconInfo = null;
					}
				}
			}
		}

		AndroidIconStateInfo iconInfo;
		protected AndroidIconStateInfo IconInfo
		{
			get { return iconInfo; }
			set
			{
				if (iconInfo != value)
				{
					if (iconInfo != null)
					{
						iconInfo.Updated -= IconInfo_Updated;
					}
					iconInfo = value;
					if (iconInfo != null)
					{
						iconInfo.Updated += IconInfo_Updated;
					}
					else
					{
						IconSource = null;
					}
					// OnIconUpdated touches the ImageView, so off the UI thread it is posted to
					// it.
					if (Looper.MyLooper() != Looper.MainLooper)
					{
						Post(() => { OnIconUpdated(); });
					}
					else
					{
						OnIconUpdated();
					}
				}
			}
		}

		#region Title and Text

		Drawable iconSource;
		public Drawable IconSource
		{
			get { return iconSource; }
			set
			{
				if (iconSource != value)
				{
					iconSource = value;
					if (Image != null)
					{
						Image.SetImageDrawable(iconSource);
						Image.SetScaleType(ImageView.ScaleType.FitCenter);
					}
					else
					{
						Image.SetImageDrawable(null);
					}
				}
			}
		}

		protected virtual void SetBackground()
		{
			int backgroundResourceId;
			Color textColour;
			GetDrawingStyle(DisplayState, out backgroundResourceId, out textColour);
			StateListDrawable backgroundDrawable = new StateListDrawable();
			// StateListDrawable uses the first entry whose states match, so the pressed entry must
			// come before the empty state set, which matches every state.
			backgroundDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable(PressedBackgroundResourceId));
			backgroundDrawable.AddState(new int[] { }, Resources.GetDrawable(backgroundResourceId));
			InnerLayout.SetBackgroundDrawable(backgroundDrawable);
			TextColour = textColour;
		}

		Color textColour = Color.White;
		public Color TextColour
		{
			get { return textColour; }
			set
			{
				// SetTextColor runs only on a real change, starting from White, so a first colour
				// of White never reaches the subclass.
				if (textColour != value)
				{
					textColour = value;
					SetTextColor(textColour);
				}
			}
		}

		protected virtual void GetDrawingStyle(HandleState selectionState, out int backgroundResourceId, out Color textColour)
		{
			// Only Highlighted has a style here; any other state throws
			// ArgumentOutOfRangeException.
			switch (selectionState)
			{
				case HandleState.Highlighted:
					backgroundResourceId = Resource.Drawable.HandleHighlightedBackground;
					textColour = Color.White;
					break;

				default:
					throw new ArgumentOutOfRangeException("selectionState");
			}
		}

		#endregion Title and Text

		#region Event Handling

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Returning false leaves the touch unconsumed, so it passes on to the parent view.
			return false;
		}

		void HandleInfo_Updated(object sender, EventArgs e)
		{
			if (Looper.MyLooper() != Looper.MainLooper)
			{
				Post(() => { OnInfoUpdated(); });
			}
			else
			{
				OnInfoUpdated();
			}
		}

		void BoundHandle_SelectedChanged(object sender, EventArgs e)
		{
			if (Looper.MyLooper() != Looper.MainLooper)
			{
				Post(() => { OnHandleStateChanged(); });
			}
			else
			{
				OnHandleStateChanged();
			}
		}

		void BoundHandle_ContentChanged(object sender, EventArgs e)
		{
			if (Looper.MyLooper() != Looper.MainLooper)
			{
				Post(() => { OnHandleStateChanged(); });
			}
			else
			{
				OnHandleStateChanged();
			}
		}

		protected virtual void OnInfoUpdated()
		{
			if (HandleInfo != null)
			{
				IconId = HandleInfo.Icon;
			}
			else
			{
				IconId = 0;
			}
		}

		protected virtual void OnHandleStateChanged()
		{
			if (BoundHandle != null)
			{
				IsHighlighted = BoundHandle.Highlighted;
				IsSelected = BoundHandle.Selected;
				IsActive = BoundHandle.Active;
			}
			else
			{
				IsHighlighted = false;
				IsSelected = false;
				IsActive = false;
			}
		}

		#endregion Event Handling

		#region Icon handling

		void IconInfo_Updated(object sender, EventArgs e)
		{
			// Posts even when already on the UI thread, so the icon change is applied on a later
			// pass of the message loop.
			Post(() => { OnIconUpdated(); });
		}

		protected virtual void OnIconUpdated()
		{
			if (BoundHandle != null)
			{
				if (IconInfo != null && IconInfo.IconImage != null)
				{
					IconSource = IconInfo.IconImage;
				}
				else
				{
					IconSource = null;
				}
				// Re-reads the icon id from HandleInfo. The IconId setter ignores an unchanged
				// value, so this does not loop back here.
				OnInfoUpdated();
			}
		}

		public Weltezo.Titan.Controllers.IconController IconController { get; set; }

		#endregion Icon handling

		protected override void Dispose(bool disposing)
		{
			// Unhooks every event source so none calls into a disposed view. The fields are then
			// cleared directly, which skips the setters' UI refresh.
			ClearHandleEventHandlers();
			ClearInfoEventHandlers();
			if (iconInfo != null)
			{
				iconInfo.Updated -= IconInfo_Updated;
			}

			boundHandle = null;
			iconInfo = null;
			handleInfo = null;
			base.Dispose(disposing);
		}
	}
}
