/*
 * Kinds of restore operation, numbered 0 to 29 with explicit values so stored numbers stay fixed;
 * RestoreTypeNone is the default.
 */
namespace Weltezo.Branolia.Titan
{
	#region RestoreOperation

	public enum BranoliaRestoreType
	{
		RestoreTypeNone						= 0,
		RestoreTypeClear					= 1,
		RestoreTypeFixtureSelection			= 2,
		/// <summary>
		/// Values 3 to 10 are the bank change restores, one per letter suffix.
		/// </summary>
		RestoreTypeBankChangeI				= 3,
		RestoreTypeBankChangeP				= 4,
		RestoreTypeBankChangeC				= 5,
		RestoreTypeBankChangeG				= 6,
		RestoreTypeBankChangeB				= 7,
		RestoreTypeBankChangeE				= 8,
		RestoreTypeBankChangeS				= 9,
		RestoreTypeBankChangeFX				= 10,

		/// <summary>
		/// From 11 up, each member names a single edit operation such as a delete, a record or a
		/// programmer change.
		/// </summary>
		RestoreTypeDeleteFixture			= 11,
		RestoreTypeDeletePlayback			= 12,
		RestoreTypeNewShow					= 13,
		RestoreTypeRecordCue				= 14, 
		RestoreTypeRecordCueList			= 15,
		RestoreTypeRecordChase				= 16,
		RestoreTypeRecordPalette			= 17,
		RestoreTypeRecordGroup				= 18,
		RestoreTypeRecordShape				= 19,
		RestoreTypeEditShape				= 20,
		RestoreTypeUndoProgrammer			= 21,
		RestoreTypeLocate					= 22,
		RestoreTypeProgrammerChange         = 23,
		RestoreTypeApplyPalette				= 24,
        RestoreTypeSetAttribute             = 25,
        RestoreTypeOff						= 26,
		RestoreTypeOn						= 27,
		RestoreTypeAlign                    = 28,
		RestoreTypeFlip                     = 29
	}

	#endregion
}
