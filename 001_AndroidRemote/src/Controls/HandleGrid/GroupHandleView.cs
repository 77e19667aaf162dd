using Android.Content;
using Android.Graphics;
using Android.Util;

namespace AndroidRemote.Controls.HandleGrid
{		
	/// <summary>
	/// Group handle view.
	/// </summary>
	public class GroupHandleView : TitanItemHandleView
	{
		/// <summary>
		/// The state normal background drawable.
		/// </summary>
		private const int GroupBackgroundResource = Resource.Drawable.btn_remote_group_normal;

		/// <summary>
		/// The state selected pressed background drawable.
		/// </summary>
		private const int GroupSelectedBackgroundResource = Resource.Drawable.btn_remote_group_palette_selected;

		/// <summary>
		/// The group pressed background drawable.
		/// </summary>
		private const int GroupPressedDrawable = Resource.Drawable.btn_remote_group_pressed;

		/// <summary>
		/// Gets the layout resource identifier for this control.
		/// </summary>
		/// <value>The layout resource identifier.</value>
		protected override int LayoutResourceId
		{
			// Groups, palettes and playbacks all use this layout, so changing it affects all three
			// tile types.
			get { return Resource.Layout.GroupHandleView; }
		}

		/// <summary>
		/// Gets the pressed background resource identifier for this control.
		/// </summary>
		/// <value>The pressed background resource identifier.</value>
		protected override int PressedBackgroundResourceId
		{
			get { return GroupPressedDrawable; }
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
						backgroundResourceId = GroupBackgroundResource;
						textColour = Color.White;
						break;
					}

				// Selected groups use the selected drawable with black text, the same text colour
				// fixtures use when selected.
				case HandleState.Selected:
					{
						backgroundResourceId = GroupSelectedBackgroundResource;
						textColour = Color.Black;
						break;
					}

				// Every state other than Normal and Selected, such as Active, uses the base class
				// style.
				default:
					{
						base.GetDrawingStyle(selectionState, out backgroundResourceId, out textColour);
						break;
					}
			}
		}

		/// <summary>
		/// Initializes a new instance of the GroupHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public GroupHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the GroupHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param> 
		public GroupHandleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
	}
}
