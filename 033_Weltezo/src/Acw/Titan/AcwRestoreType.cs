namespace Weltezo.Acw.Titan
{ 
	/// <summary>
	/// Values are implicit, from 0 for RestoreTypeNone to 29 for RestoreTypeFlip; inserting a
	/// member shifts every later value, so append new types at the end.
	/// </summary>
	public enum AcwRestoreType
	{
		RestoreTypeNone,
		RestoreTypeClear,
		RestoreTypeFixtureSelection,
		RestoreTypeBankChangeI,
		RestoreTypeBankChangeP,
		RestoreTypeBankChangeC,
		RestoreTypeBankChangeG,
		RestoreTypeBankChangeB,
		RestoreTypeBankChangeE,
		RestoreTypeBankChangeS,
		RestoreTypeBankChangeFX,
		RestoreTypeDeleteFixture,
		RestoreTypeDeletePlayback,
		RestoreTypeNewShow,
		RestoreTypeRecordCue,
		RestoreTypeRecordCueList,
		RestoreTypeRecordChase,
		RestoreTypeRecordPalette,
		RestoreTypeRecordGroup,
		RestoreTypeRecordShape,
		RestoreTypeEditShape,
		RestoreTypeUndoProgrammer,
		RestoreTypeLocate,
		RestoreTypeProgrammerChange,
		RestoreTypeApplyPalette,
		RestoreTypeSetAttribute,
		RestoreTypeOff,
		RestoreTypeOn,
		RestoreTypeAlign,
		RestoreTypeFlip
	}
}
