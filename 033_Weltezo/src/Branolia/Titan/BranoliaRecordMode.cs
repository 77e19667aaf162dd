/*
 * Record modes numbered 1 to 5 with no zero member, so default(BranoliaRecordMode) names none of
 * them.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaRecordMode

    public enum BranoliaRecordMode
    {
        RecordCueModeProgrammer				= 0x1,
        RecordCueModeFixture				= 0x2,
        RecordCueModeStage					= 0x3,
        RecordCueModeMask					= 0x4,
        RecordCueModeProgrammerToProgrammer = 0x5,
    }
    #endregion
}
