using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace AndroidRemote.Controls.HandleGrid
{
	/// <summary>
	/// Handle view for extra empty handles.
	/// </summary>
	public class EmptyHandleView : HandleBaseView
	{
		/// <summary>
		/// The state inactive background drawable.
		/// </summary>
		private const int EmptyHandleBackgroundResource = Resource.Drawable.btn_remote_empty_pressed;

		/// <summary>
		/// The empty pressed background drawable.
		/// </summary>
		private const int EmptyPressedDrawable = Resource.Drawable.btn_remote_empty_pressed;

		/// <summary>
		/// Gets or sets the handle number text.
		/// </summary>
		/// <value>The handle number text.</value>
		protected TextView HandleNumberText { get; set; }

		/// <summary>
		/// Gets the layout resource identifier for this control.
		/// </summary>
		/// <value>The layout resource identifier.</value>
		protected override int LayoutResourceId
		{
			// Empty tiles use their own layout, which must contain HandleNumberText. The label and
			// user number views of the Titan item tiles are not used here.
			get { return Resource.Layout.EmptyHandleView; }
		}

		/// <summary>
		/// Gets the pressed background resource identifier for this control.
		/// </summary>
		/// <value>The pressed background resource identifier.</value>
		protected override int PressedBackgroundResourceId
		{
			get { return EmptyPressedDrawable; }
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
				// The Normal background is the same drawable as the pressed one, so an empty tile
				// looks the same whether or not it is pressed.
				case HandleState.Normal:
					{
						backgroundResourceId = EmptyHandleBackgroundResource;
						textColour = Color.White;
						break;
					}

				// Any state other than Normal uses the base class style.
				default:
					{
						base.GetDrawingStyle(selectionState, out backgroundResourceId, out textColour);
						break;
					}
			}
		}

		/// <summary>
		/// Initializes a new instance of the EmptyHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public EmptyHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the EmptyHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param> 
		public EmptyHandleView(Context context, IAttributeSet attrs, int defStyle)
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

			// Get references to the controls.
			this.HandleNumberText = this.FindViewById<TextView>(Resource.Id.HandleNumberText);
		}

		/// <summary>
		/// Raises the info updated event.
		/// </summary>
		protected override void OnInfoUpdated()
		{
			// Call base class implementation.
			base.OnInfoUpdated();

			// Update the text controls.
			if (this.BoundHandle != null)
			{
				// Index is zero-based and the tile shows it one-based, so index 0 displays "1" and
				// index 9 displays "10".
				this.HandleNumberText.Text = (this.BoundHandle.Index + 1).ToString();
			}
			else
			{
				// The number is cleared when no handle is bound, so a number from an earlier
				// binding does not stay visible.
				this.HandleNumberText.Text = string.Empty;
			}
		}

		/// <summary>
		/// Set the text colour for this object.
		/// </summary>
		/// <param name="textColour">Text colour.</param>
		protected override void SetTextColor(Color textColour)
		{
			// Only the handle number is coloured, and the base class is not called.
			// HandleNumberText is null until Initialize has run.
			if (this.HandleNumberText != null)
			{
				this.HandleNumberText.SetTextColor(textColour);
			}
		}
	}
}
