using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace AndroidRemote.Controls.HandleGrid
{
	/// <summary>
	/// Titan item handle view.
	/// </summary>
	public abstract class TitanItemHandleView : HandleBaseView
	{
		/// <summary>
		/// Gets or sets the user number text.
		/// </summary>
		/// <value>The user number text.</value>
		protected TextView UserNumberText { get; set; }

		/// <summary>
		/// Gets or sets the legend text.
		/// </summary>
		/// <value>The legend text.</value>
		protected TextView LegendText { get; set; }

		/// <summary>
		/// Initializes a new instance of the TitanItemHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public TitanItemHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the TitanItemHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param>
		public TitanItemHandleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			// Call base class implementation.
			base.Initialize();

			// Get references to the view controls.
			UserNumberText = FindViewById<TextView>(Resource.Id.UserNumberText);
			// Subclass layouts must contain both of these IDs, because OnInfoUpdated uses these
			// views without a null check.
			LegendText = FindViewById<TextView>(Resource.Id.HandleLabel);
		}

		/// <summary>
		/// Raises the info updated event.
		/// </summary>
		protected override void OnInfoUpdated()
		{
			// Call the base class implementation.
			base.OnInfoUpdated();

			// Update the legend text.
			if ((IconSource == null) && (BoundHandle != null))
			{
				// The label shows only when no icon is set and a handle is bound. With an icon the
				// legend is blanked, so text and icon never show together.
				LegendText.Text = BoundHandle.GetDescription(true);
			}
			else
			{
				LegendText.Text = string.Empty;
			}

			// Update the user number.
			if (BoundHandle != null)
			{
				// The user number is written as a plain integer, e.g. 12 shows "12". It is cleared
				// when unbound, so no number from an earlier binding stays visible.
				UserNumberText.Text = BoundHandle.UserNumber.ToString();
			}
			else
			{
				UserNumberText.Text = string.Empty;
			}
		}

		/// <summary>
		/// Set the text colour for this object.
		/// </summary>
		/// <param name="textColour">Text colour.</param>
		protected override void SetTextColor(Color textColour)
		{
			// Make sure we have a handle to the needed views.
			if ((LegendText != null) && (UserNumberText != null))
			{
				// Both views are null until Initialize has run, so colouring is skipped until
				// then. The two views are always coloured together.
				LegendText.SetTextColor(textColour);
				UserNumberText.SetTextColor(textColour);
			}
		}
	}

	/// <summary>
	/// Playback handle view.
	/// </summary>
	public class PlaybackHandleView : TitanItemHandleView
	{
		/// <summary>
		/// The state normal background drawable.
		/// </summary>
		private const int PlaybackBackgroundResource = Resource.Drawable.btn_remote_playback_normal;

		/// <summary>
		/// The state playback selected background drawable.
		/// </summary>
		private const int PlaybackSelectedBackgroundResource = Resource.Drawable.btn_remote_info;

		/// <summary>
		/// Gets the layout resource identifier for this control.
		/// </summary>
		/// <value>The layout resource identifier.</value>
		protected override int LayoutResourceId
		{
			// Playbacks reuse the group layout, which supplies the UserNumberText and HandleLabel
			// views that the base class looks up.
			get { return Resource.Layout.GroupHandleView; }
		}

		/// <summary>
		/// Gets the pressed background resource identifer for this control.
		/// </summary>
		/// <value>The pressed background resource identifer.</value>
		protected override int PressedBackgroundResourceId
		{
			get { return Resource.Drawable.btn_remote_playback_pressed; }
		}

		/// <summary>
		/// Gets the default drawing style for the page handle depending on its selection state.
		/// </summary>
		/// <param name="selectionState">Selection state.</param>
		/// <param name="backgroundResourceId">Background resource identifier.</param>
		/// <param name="textColour">Text colour.</param>
		protected override void GetDrawingStyle(HandleState selectionState, out int backgroundResourceId, out Color textColour)
		{
			// Set the background drawable and text colour based on the selection state.
			switch (selectionState)
			{
				case HandleState.Normal:
					{
						backgroundResourceId = PlaybackBackgroundResource;
						textColour = Color.White;
						break;
					}

				// Active uses the info drawable with black text. This is the only state besides
				// Normal with a playback-specific look.
				case HandleState.Active:
					{
						backgroundResourceId = PlaybackSelectedBackgroundResource;
						textColour = Color.Black;
						break;
					}

				// Selected and any other state not listed take the base class style.
				default:
					{
						base.GetDrawingStyle(selectionState, out backgroundResourceId, out textColour);
						break;
					}
			}
		}

		/// <summary>
		/// Initializes a new instance of the PlaybackHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public PlaybackHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PlaybackHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param> 
		public PlaybackHandleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
	}
}
