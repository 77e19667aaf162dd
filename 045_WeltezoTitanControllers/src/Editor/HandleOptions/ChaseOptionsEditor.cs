/*
 * Exposes play order, linking, crossfade and speed multiplier options for selected chase handles.
 * Most changes go through SetPlaybackProperty from the playback base editor with a property name.
 * Linking is applied directly inside a queued transaction because the chase's cues are also
 * rewritten. As in the other option editors, only changes not authored by Owner are acted on.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    [MenuProvider("HandleOptions.Chases")]
    public class ChaseOptionsEditor : BasePlaybackOptionsEditor<ChaseHandle, ChaseStateInfo>
    {
        private const string ProviderName = "HandleOptions.Chases";

        public const string PlayOrderPropertyId = "HandleOptions.Chases.PlayOrder";
        [MenuProperty("PlayOrder", false, MenuAPIVisibility.None)]
        readonly MenuProperty<AcwChasePlayOrder> playOrderProperty = new MenuProperty<AcwChasePlayOrder>(AcwChasePlayOrder.Forwards)
        {
            DisplayName = "Play Order"
        };

        public const string LinkingPropertyId = "HandleOptions.Chases.Linking";
        [MenuProperty("Linking", false, MenuAPIVisibility.None)]
        readonly MenuProperty<AcwChaseGlobalLink> linkingProperty = new MenuProperty<AcwChaseGlobalLink>(AcwChaseGlobalLink.Cue)
        {
            DisplayName = "Linking"
        };

        public const string XFadePropertyId = "HandleOptions.Chases.XFade";
        [MenuProperty("XFade", false, MenuAPIVisibility.None)]
        readonly MenuProperty<float> xFadeProperty = new MenuProperty<float>(1.0f)
        {
            DisplayName = "XFade",
            FormatString = "0%",
            DefaultValue = 1.0f,
            MinValue = 0.0f,
            MaxValue = 1.0f,
            CoerceCallback = v => Math.Max(0.0f, Math.Min(1.0f, v))
        };

        public const string SpeedMultiplierPropertyId = "HandleOptions.Chases.SpeedMultiplier";
        [MenuProperty("SpeedMultiplier", false, MenuAPIVisibility.None)]
        readonly MenuProperty<double> speedMultiplierProperty = new MenuProperty<double>(1.0f)
        {
            DisplayName = "Speed Multiplier"
        };

        protected override string Name {
            get { return ProviderName; }
        }

        public ChaseOptionsEditor(PlaybackController playbackController, HandleController handleController)
            : base(playbackController, handleController)
        {
            RegisterInterfaces();
        }

        protected override void FillFilteredHandles()
        {
            // Every selected chase handle is kept, with no further filtering by type.
            FilteredHandles = GetHandlesOfType<ChaseHandle>(AllSelectedHandles);
        }

        public AcwChasePlayOrder PlayOrder {
            get { return playOrderProperty.Value; }
            set { playOrderProperty.Value = value; }
        }

        [MenuPropertyChanged("PlayOrder", "Set Chase Play Order {0}")]
        protected void PlayOrder_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                // The play order fills the {0} placeholder in the action description before the
                // property is set.
                ActionScript.AnnotateContextDescription(PlayOrder);
                SetPlaybackProperty("PlayOrder", playOrderProperty, PlayOrder);
            }
        }

        public AcwChaseGlobalLink Linking {
            get { return linkingProperty.Value; }
            set { linkingProperty.Value = value; }
        }

        [MenuPropertyChanged("Linking", "Set Chase Global Link")]
        protected void Linking_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    // Each cue of each selected chase is updated before the chase's global link is
                    // set, all within the same token.
                    foreach(var chaseInfo in FilteredItems) {
                        foreach(var cueInfo in chaseInfo.CuesInfo.Values) {
                            // Cues that advance on Go are switched to FollowOnEnd.
                            if(cueInfo.Cue.Link == AcwLinkType.Go) {
                                CueLibrary.SetPlaybackCuePropertyValue(token, chaseInfo.PlaybackInfo.Id, cueInfo.Id, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Trigger, AcwLinkType.FollowOnEnd));
                            }
                            
                            // Cues whose Link reads FollowOnEnd at this check get a start offset
                            // of zero.
                            if(cueInfo.Cue.Link == AcwLinkType.FollowOnEnd) {
                                CueLibrary.SetPlaybackCuePropertyValue(token, chaseInfo.PlaybackInfo.Id, cueInfo.Id, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.StartCueOffset, 0.0f));
                            }
                        }
                        
                        // The chosen global link is then written on the chase's playback itself.
                        CueLibrary.SetPlaybackPropertyValue(token, chaseInfo.PlaybackInfo.Id, new TitanProperty<PlaybackProperties>(PlaybackProperties.GlobalLink, Linking));
                    }
                    linkingProperty.MixedValues = false;
                });
            }
        }

        public float XFade {
            get { return xFadeProperty.Value; }
            set { xFadeProperty.Value = value; }
        }

        [MenuPropertyChanged("XFade", "Set Chase X-Fade")]
        protected void XFade_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                // The property name passed here is spelled "Xfade", unlike the "XFade" name in the
                // menu attribute.
                SetPlaybackProperty("Xfade", xFadeProperty, XFade);
            }
        }

        public double SpeedMultiplier {
            get { return speedMultiplierProperty.Value; }
            set { speedMultiplierProperty.Value = value; }
        }

        [MenuPropertyChanged("SpeedMultiplier", "Set Chase Speed Multiplier")]
        protected void SpeedMultiplier_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                // A negative multiplier is sent as its absolute value, so -2 becomes 2 and -1
                // becomes 1.
                SetPlaybackProperty("SpeedMultiplier", speedMultiplierProperty, SpeedMultiplier < 0 ? SpeedMultiplier * -1 : SpeedMultiplier);
            }
        }
    }
}
