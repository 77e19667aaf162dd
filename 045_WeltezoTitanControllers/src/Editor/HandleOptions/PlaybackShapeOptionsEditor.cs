/*
 * Provides the menu options for chase playback shapes: a shape size and a speed toggle, applied to
 * the selected playback handles. FillFilteredHandles narrows the selection to playbacks of type
 * Chase or ColorChase. Each change handler forwards its new value to SetPlaybackProperty under a
 * named playback property. Changes authored with owner credentials are not forwarded.
 */
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	[MenuProvider(ProviderName)]
	public class PlaybackShapeOptionsEditor : BasePlaybackOptionsEditor<PlaybackHandle, PlaybackStateInfo>
	{
		private const string ProviderName = "HandleOptions.PlaybackShapes";

		protected override string Name
		{
			get { return ProviderName; }
		}

		#region Shape Size on fader menu item
		public const string SizeOnFaderPropertyId = "HandleOptions.PlaybackShapes.SizeOnFader";
		/// <summary>
		/// Defaults to SmallestAvailable and uses the "SizeOnFader" key, which the change handler
		/// attribute also uses.
		/// </summary>
		[MenuProperty("SizeOnFader", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<AcwShapeSizePlaybackOption> sizeOnFaderProperty = new MenuProperty<AcwShapeSizePlaybackOption>(AcwShapeSizePlaybackOption.SmallestAvailable) { DisplayName = "Shape Size"};

		/// <summary>
		/// C# field initializers run before the base constructor, so both menu properties exist
		/// when RegisterInterfaces is called.
		/// </summary>
		public PlaybackShapeOptionsEditor(PlaybackController playbackController, HandleController handleController) : base(playbackController, handleController)
		{
			RegisterInterfaces();
		}

		protected override void FillFilteredHandles()
		{
			// Reads Info.PlaybackInfo.Type on every selected PlaybackHandle without a null check,
			// so each must have its info attached.
			FilteredHandles = GetHandlesOfType<PlaybackHandle>(AllSelectedHandles).Where(p => p.Info.PlaybackInfo.Type == AcwPlaybackType.Chase || p.Info.PlaybackInfo.Type == AcwPlaybackType.ColorChase);
		}

		/// <summary>
		/// Gets or sets the value of effect on fader shape size
		/// </summary>
		public AcwShapeSizePlaybackOption SizeOnFader
		{
			get { return sizeOnFaderProperty.Value; }
			set { sizeOnFaderProperty.Value = value; }
		}
		[MenuPropertyChanged("SizeOnFader", "Set Shape Size on Fader")]
		protected void SizeOnFader_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// A null args skips the update; otherwise the size is sent under the property name
			// "ControlShapeSize".
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				SetPlaybackProperty("ControlShapeSize", sizeOnFaderProperty, SizeOnFader);
			}
		}
		#endregion

		#region Shape Speed on fader menu item
		public const string SpeedOnFaderPropertyId = "HandleOptions.PlaybackShapes.SpeedOnFader";
		[MenuProperty("SpeedOnFader", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> speedOnFaderProperty = new MenuProperty<bool>(false) { DisplayName = "Shape & Effect Speed" };

		/// <summary>
		/// Gets or sets the value of effect on fader shape speed
		/// </summary>
		public bool SpeedOnFader
		{
			get { return speedOnFaderProperty.Value; }
			set { speedOnFaderProperty.Value = value; }
		}
		[MenuPropertyChanged("SpeedOnFader", "Set Shape Speed on Fader")]
		protected void SpeedOnFader_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// Same guard as the size handler; the bool is sent as "ControlShapeSpeed", though the
			// menu label covers both shape and effect speed.
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				SetPlaybackProperty("ControlShapeSpeed", speedOnFaderProperty, SpeedOnFader);
			}
		}
		#endregion
	}
}
