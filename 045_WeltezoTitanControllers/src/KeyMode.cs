/*
 * Key behaviour modes numbered by declaration order from Disabled (0). Several members carry a
 * Description attribute that gives their display text.
 */
using System.ComponentModel;

namespace Weltezo.Titan.Controllers
{
    public enum KeyMode
    {
        Disabled,
        Select,
        [Description("Select Touch")] SelectTouch,
        Flash,
        FlashOff,
        [Description("Timed Flash")] FlashTimed,
        Swop,
        Latch,
        Go,
        Stop,
        Preload,
        Connect,
        [Description("Tap Tempo")] TapTempo,
        [Description("Next Cue -")] NextStepBack,
        [Description("Next Cue +")] NextStepForward,
        Review,
        /// <summary>
        /// Description text can differ from the identifier: CutToLive shows as Snap To Next and
        /// RecordStep as Record Cue, so search by member name rather than by label.
        /// </summary>
        [Description("Snap To Next")] CutToLive,
        [Description("Record Cue")] RecordStep,
        [Description("Snap Back")] SnapBack,
        [Description("Go Back")] GoBack,
        [Description("Nudge Up")] NudgeUp,
        [Description("Nudge Down")] NudgeDown,
        Release,
        [Description("Set Next")] SetNext,
        /// <summary>
        /// ExitDiscardABMode and EnterABMode carry the short labels Exit and Enter.
        /// </summary>
        [Description("Exit")] ExitDiscardABMode,
        [Description("Enter")] EnterABMode,
        [Description("Commit")] Commit,
        [Description("Commit & Exit")] CommitExit,
        [Description("Enter/Exit")] EnterExitDiscard,
        [Description("Enter/Commit")] EnterCommitABMode,
        [Description("Select If")] SelectIf,
        [Description("Reset Multiplier")] ResetMultiplier,
        [Description("Multiplier ×2")] DoubleMultiplier,
        [Description("Multiplier /2")] HalfMultiplier,
        [Description("Zero Multiplier")] ZeroMultiplier
    }
}
