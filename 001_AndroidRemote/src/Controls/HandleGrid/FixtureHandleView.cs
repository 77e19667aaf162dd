using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Weltezo.Titan.Controllers.Info;

namespace AndroidRemote.Controls.HandleGrid
{		
	/// <summary>
	/// Fixture handle view.
	/// </summary>
	public class FixtureHandleView : TitanItemHandleView
	{
		/// <summary>
		/// The normal state background drawable.
		/// </summary>
		private const int FixtureBackgroundResource = Resource.Drawable.btn_remote_normal;

        /// <summary>
        /// The state Selected background drawable.
        /// </summary>
        private const int FixtureSelectedBackgroundResource = Resource.Drawable.btn_remote_info;

        
        /// <summary>
		/// The state programmer background drawable.
		/// </summary>
		private const int FixtureProgrammerBackgroundResource = Resource.Drawable.btn_remote_programmer;

        /// <summary>
        /// The fixture pressed background drawable.
        /// </summary>
        private const int FixturePressedDrawable = Resource.Drawable.btn_remote_pressed;

		/// <summary>
		/// The DMX address text resource.
		/// </summary>
		private const int DmxAddressTextResource = Resource.Id.DmxAddressText;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in programmer.
		/// </summary>
		/// <value><c>true</c> if this instance is in programmer; otherwise, <c>false</c>.</value>
		private bool isInProgrammer;

		/// <summary>
		/// Gets or sets the DMX address text.
		/// </summary>
		/// <value>The DMX address text.</value>
		protected TextView DmxAddressText { get; set; }

		/// <summary>
		/// Gets the layout resource identifier for this control.
		/// </summary>
		/// <value>The layout resource identifier.</value>
		protected override int LayoutResourceId
		{
			// Fixtures have their own layout. Besides the two IDs the base class looks up, it must
			// also contain DmxAddressText.
			get { return Resource.Layout.FixtureHandleView; }
		}

		/// <summary>
		/// Gets the pressed button background resource identifier for this control.
		/// </summary>
		/// <value>The pressed background resource identifier.</value>
		protected override int PressedBackgroundResourceId
		{
            get { return FixturePressedDrawable; }
		}

		/// <summary>
		/// Gets the default drawing style for the page handle depending on its selection state.
		/// </summary>
		/// <param name="selectionState">Selection state.</param>
		/// <param name="backgroundResourceId">Background resource identifier.</param>
		/// <param name="textColour">Text colour.</param>
		protected override void GetDrawingStyle(HandleState selectionState, out int backgroundResourceId, out Color textColour)
		{
			// The default remote button drawables.
			switch (selectionState)
			{
				case HandleState.Normal:
					{
                        backgroundResourceId = FixtureBackgroundResource;
						textColour = Color.White;
						break;
					}

				case HandleState.Selected:
					{
                        backgroundResourceId = FixtureSelectedBackgroundResource;
                        textColour = Color.Black;
                        break;
					}

				// This state is reached only when GetHandleState has turned Normal into
				// InProgrammer. Selected and Active take precedence over it.
				case HandleState.InProgrammer:
					{
                        backgroundResourceId = FixtureProgrammerBackgroundResource;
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
		/// Initializes a new instance of the FixtureHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">The attributes of the XML tag that is inflating the view.</param>
		public FixtureHandleView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Initializes a new instance of the FixtureHandleView class.
		/// </summary>
		/// <param name="context">The Context the view is running in, through which it can
		/// access the current theme, resources, etc.</param>
		/// <param name="attrs">Attributes.</param>
		/// <param name="defStyle">If non-zero, this is the id of the default style to 
		/// to apply when looking up style property values.</param> 
		public FixtureHandleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			// Call the base class implementation.
			base.Initialize();

			// Get reference to the DMX address text control.
			DmxAddressText = FindViewById<TextView>(DmxAddressTextResource);
		}

		/// <summary>
		/// Raises the info updated event.
		/// </summary>
		protected override void OnInfoUpdated()
		{
			// Call the base class implementation.
			base.OnInfoUpdated();

			// Update the fixture specific info.
			var state = this.HandleInfo as FixtureStateInfo;
			// When the info is not a FixtureStateInfo or carries no fixture info, the programmer
			// flag and the DMX text keep their previous values.
			if ((state != null) && (state.FixtureInfo != null))
			{
				// Any entry in Programmers counts, so a count of 1 or of 3 both mark the fixture
				// as in a programmer.
				this.IsInProgrammer = state.FixtureInfo.Programmers.Count > 0;
				// A parked fixture shows "Parked" instead of its DMX address.
				DmxAddressText.Text = state.FixtureInfo.Parked ? "Parked" : state.FixtureInfo.DmxAddress.ToString();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in programmer.
		/// </summary>
		/// <value><c>true</c> if this instance is in programmer; otherwise, <c>false</c>.</value>
		public bool IsInProgrammer
		{
			get
			{
				return isInProgrammer;
			}

			set
			{
				// Only a real change re-evaluates the handle state, so repeated updates with the
				// same value trigger no restyle.
				if (isInProgrammer != value)
				{
					isInProgrammer = value;

					// Update the handle state.
					SetHandleState();
				}
			}
		}

		/// <summary>
		/// Only the Normal state is overridden. A fixture in a programmer shows the programmer
		/// style unless it is selected, active or otherwise not normal.
		/// </summary>
		protected override HandleState GetHandleState()
		{
			var state = base.GetHandleState();

			if ((state == HandleState.Normal) && IsInProgrammer)
			{
				state = HandleState.InProgrammer;
			}

			return state;
		}

		/// <summary>
		/// Set the text colour for this object.
		/// </summary>
		/// <param name="textColour">Text colour.</param>
		protected override void SetTextColor(Color textColour)
		{
			// Call the base class implementation.
			base.SetTextColor(textColour);

			// This check is separate from the base one, which colours only the label and user
			// number. The DMX view is null until Initialize has run.
			if (DmxAddressText != null)
			{
				DmxAddressText.SetTextColor(textColour);
			}
		}
	}
}
