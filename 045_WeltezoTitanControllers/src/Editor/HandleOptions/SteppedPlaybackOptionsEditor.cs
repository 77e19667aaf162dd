/*
 * Provides the menu options for stepped playbacks: loop action, release between cues and disabled
 * cue links. Every selected SteppedPlaybackHandle is included without further filtering. Each
 * change handler forwards its bool to SetPlaybackProperty under a playback property name. Changes
 * authored with owner credentials, or with null args, are skipped.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	[MenuProvider(ProviderName)]
	public class SteppedPlaybackOptionsEditor : BasePlaybackOptionsEditor<SteppedPlaybackHandle, SteppedPlaybackStateInfo>
	{
		private const string ProviderName = "HandleOptions.SteppedPlaybacks";

		protected override string Name
		{
			get { return ProviderName; }
		}

		#region Loop action on fader menu item
		public const string LoopActionPropertyId = "HandleOptions.SteppedPlaybacks.LoopAction";
		[MenuProperty("LoopAction", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> loopActionProperty = new MenuProperty<bool>(false) { DisplayName = "Loop Action" };

		/// <summary>
		/// Field initializers run before this body, so all three menu properties exist when
		/// RegisterInterfaces is called.
		/// </summary>
		public SteppedPlaybackOptionsEditor(PlaybackController playbackController, HandleController handleController) : base(playbackController, handleController)
		{
			RegisterInterfaces();
		}

		protected override void FillFilteredHandles()
		{
			FilteredHandles = GetHandlesOfType<SteppedPlaybackHandle>(AllSelectedHandles);
		}

		/// <summary>
		/// Gets or sets the value of effect on fader loop action
		/// </summary>
		public bool LoopAction
		{
			get { return loopActionProperty.Value; }
			set { loopActionProperty.Value = value; }
		}
		[MenuPropertyChanged("LoopAction", "Set Playback Loop Action")]
		protected void LoopAction_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The value is sent unchanged under the playback property name "StopOnFinalStep",
				// which differs from the menu's "LoopAction".
				SetPlaybackProperty("StopOnFinalStep", loopActionProperty, LoopAction);
			}
		}
		#endregion

		#region Release between cues action on fader menu item
		public const string ReleaseBetweenCuesPropertyId = "HandleOptions.SteppedPlaybacks.ReleaseBetweenCues";
		[MenuProperty("ReleaseBetweenCues", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> releaseBetweenCuesProperty = new MenuProperty<bool>(false) { DisplayName = "Cue Release" };

		/// <summary>
		/// Gets or sets the value of release between cues action on fader 
		/// </summary>
		public bool ReleaseBetweenCues
		{
			get { return releaseBetweenCuesProperty.Value; }
			set { releaseBetweenCuesProperty.Value = value; }
		}
		[MenuPropertyChanged("ReleaseBetweenCues", "Set Playback Release Between Cues")]
		protected void ReleaseBetweenCues_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Sent under "ReleaseBetweenCues", the same name as the menu key.
				SetPlaybackProperty("ReleaseBetweenCues", releaseBetweenCuesProperty, ReleaseBetweenCues);
			}
		}
		#endregion

		#region Cue links disabled action on fader menu item
		public const string CueLinksDisabledPropertyId = "HandleOptions.SteppedPlaybacks.CueLinksDisabled";
		[MenuProperty("CueLinksDisabled", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> cueLinksDisabledProperty = new MenuProperty<bool>(false) { DisplayName = "Cue Links Disabled" };

		/// <summary>
		/// Gets or sets the value of  cue links disabled action on fader 
		/// </summary>
		public bool CueLinksDisabled
		{
			get { return cueLinksDisabledProperty.Value; }
			set { cueLinksDisabledProperty.Value = value; }
		}

		[MenuPropertyChanged("CueLinksDisabled", "Set Playback Cue Links Disabled")]
		protected void CueLinksDisabled_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Sent under "CueLinksDisabled", the same name as the menu key.
				SetPlaybackProperty("CueLinksDisabled", cueLinksDisabledProperty, CueLinksDisabled);
			}
		}
		#endregion
	}
}
