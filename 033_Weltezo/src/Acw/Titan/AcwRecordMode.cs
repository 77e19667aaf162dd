namespace Weltezo.Acw.Titan
{ 
	/// <summary>
	/// Values start at 1, so a zero-initialised field names no record mode.
	/// </summary>
	public enum AcwRecordMode
	{
		RecordCueModeProgrammer = 1,
		RecordCueModeFixture = 2,
		RecordCueModeStage = 3,
		RecordCueModeMask = 4,
		RecordCueModeProgrammerToProgrammer = 5,
		/// <summary>
		/// Records channel (dimmer) levels.
		/// </summary>
		Dimmer = 6
	}
}
