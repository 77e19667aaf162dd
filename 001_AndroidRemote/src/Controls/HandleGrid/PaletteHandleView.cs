using Android.Content;
using Android.Graphics;
using Android.Util;

namespace AndroidRemote.Controls.HandleGrid
{	
	/// <summary>
	/// Pallete handle view.
	/// </summary>
	public class PaletteHandleView : TitanItemHandleView
	{
		/// <summary>
		/// The state normal background drawable.
		/// </summary>
		private const int PaletteBackgroundResource = Resource.Drawable.btn_remote_palette_normal;

		/// <summary>
		/// The state palette pressed drawable.
		/// </summary>
		private const int PalettePressedDrawable = Resource.Drawable.btn_remote_palette_pressed;

		/// <summary>
		/// Gets the layout resource identifier for this control.
		/// </summary>
		/// <value>The layout resource identifier.</value>
		protected override int LayoutResourceId
		{
			// Palettes share the group layout, so the base Initialize finds the same text views.
			get { return Resource.Layout.GroupHandleView; }
		}

		/// <summary>
		/// Gets the pressed button background resource identifier for this control.
		/// </summary>
		/// <value>The pressed background resource identifier.</value>
		protected override int PressedBackgroundResourceId
		{
			// The pressed drawable is fixed and does not depend on the selection state.
			get { return PalettePressedDrawable; }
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
				// Only Normal has a palette-specific look. Selected, Active and every other state
				// use the base class style.
				case HandleState.Normal:
					{
						backgroundResourceId = PaletteBackgroundResource;
						textColour = Color.White;
						break;
					}

				default:
					{
						base.GetDrawingStyle(selectionState, out backgroundResourceId, out textColour);
						break;
					}
			}
		}

		/// <summary>
		/// Initializes a new instance of the PaletteHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public PaletteHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PaletteHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param> 
		public PaletteHandleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
	}
}
