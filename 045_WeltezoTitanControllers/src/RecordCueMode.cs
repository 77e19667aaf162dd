/*
 * Record cue modes start at 1 and end with RecordCueModeQuickBuild at 5; no member is 0.
 */
namespace Weltezo.Titan.Controllers
{
    public enum RecordCueMode
    {
        RecordCueModeProgrammer = 1,
        RecordCueModeFixture,
        RecordCueModeStage,
        RecordCueModeMask,
        RecordCueModeQuickBuild
    }
}
