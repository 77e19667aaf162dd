/*
 * Gathers the handle option ids into nested static classes, one per option editor, each copying
 * that editor's constants. Because these are const, the editor ids must themselves be compile-time
 * constants, and their values are fixed in here at build time.
 */
namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    /// <summary>
    /// The handle option ids that state info properties link to, as the option editors declare them.
    /// </summary>
    public static class Localisation
    {
        public static class HandleOptions
        {
            /// <summary>
            /// The ids from PlaybackOptionsEditor; each name is the editor constant's name without
            /// its PropertyId ending, so either side can be found from the other.
            /// </summary>
            public static class Playbacks
            {
                public const string Blind = PlaybackOptionsEditor.BlindPropertyId;
                public const string Priority = PlaybackOptionsEditor.PriorityPropertyId;
                public const string RunOnStartup = PlaybackOptionsEditor.RunOnStartupPropertyId;
                public const string Speed = PlaybackOptionsEditor.SpeedPropertyId;
                public const string FlashFadeInTime = PlaybackOptionsEditor.FlashFadeInTimePropertyId;
                public const string FlashFadeOutTime = PlaybackOptionsEditor.FlashFadeOutTimePropertyId;
                public const string XFadeHTP = PlaybackOptionsEditor.XFadeHTPPropertyId;
                public const string ShapeBehaviour = PlaybackOptionsEditor.ShapeBehaviourPropertyId;
                public const string SpeedSource = PlaybackOptionsEditor.SpeedSourcePropertyId;
                public const string SizeSource = PlaybackOptionsEditor.SizeSourcePropertyId;
                public const string ReleaseTime = PlaybackOptionsEditor.ReleaseTimePropertyId;
                public const string EffectSpeedMultiplier = PlaybackOptionsEditor.EffectSpeedMultiplierPropertyId;
            }

            /// <summary>
            /// The ids from SteppedPlaybackOptionsEditor, kept apart from Playbacks so that each
            /// class mirrors exactly one editor.
            /// </summary>
            public static class SteppedPlaybacks
            {
                public const string LoopAction = SteppedPlaybackOptionsEditor.LoopActionPropertyId;
                public const string ReleaseBetweenCues = SteppedPlaybackOptionsEditor.ReleaseBetweenCuesPropertyId;
                public const string CueLinksDisabled = SteppedPlaybackOptionsEditor.CueLinksDisabledPropertyId;
            }

            /// <summary>
            /// The two fader ids from PlaybackShapeOptionsEditor.
            /// </summary>
            public static class PlaybackShapes
            {
                public const string SizeOnFader = PlaybackShapeOptionsEditor.SizeOnFaderPropertyId;
                public const string SpeedOnFader = PlaybackShapeOptionsEditor.SpeedOnFaderPropertyId;
            }
        }
    }
}
