using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Information used to record fixtures and controls into a cue.
	/// </summary>
	[DataContract()]
	public sealed class RecordInformation : IExtensibleDataObject
	{
		#region Constructors

		public RecordInformation()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Resolved lit of fixture ids from a selection command
		/// </summary>
		[DataMember()]
		public IEnumerable<int> Fixtures { get; set; }

		/// <summary>
		/// Does the record include this fixture.
		/// </summary>
		/// <param name="fixtureId">Desired fixture id</param>
		/// <returns>Does the fixture exist within the record for this cue?</returns>
		public bool ContainsFixture(int fixtureId)
		{
			// The lock only guards building the set once; the set is built from Fixtures as they
			// stand at the first call, so changing Fixtures later is not reflected.
			lock (this)
			{
				// A null Fixtures makes the HashSet constructor throw here.
				if (fixturesHash == null)
				{
					// Create a hash of ids to do a quick lookup
					fixturesHash = new HashSet<int>(Fixtures);
				}
			}

			return fixturesHash.Contains(fixtureId);
		}

		/// <summary>
		/// The ids of the playbacks involved in the recording.
		/// </summary>
		[DataMember()]
		public AcwPlaybackIdPair PlaybackIds { get; set; }

		/// <summary>
		/// The ids of the programmers involved in the recording.
		/// </summary>
		[DataMember()]
		public AcwPlaybackIdPair ProgrammerIds { get; set; }

		/// <summary>
		/// What should the recording operation record, Cue, Group, or Preset?
		/// </summary>
		[DataMember()]
		public AcwRecordMode RecordMode { get; set; }

		/// <summary>
		/// How should the cues/presets/groups be recorded, merge, overwite or replace.
		/// </summary>
		[DataMember()]
		public AcwUpdateMode UpdateMode { get; set; }

		/// <summary>
		/// If tracking is enabled
		/// Form track to end of stack
		/// To next cue in stack
		/// Till next change
		/// Solo on
		/// Solo off
		/// </summary>
		[DataMember()]
		public AcwTrackingType TrackingMode { get; set; }

		/// <summary>/
		/// Which of the attribute groups should be recorded.
		/// </summary>
		[DataMember()]
		public AcwRecordMask Mask { get; set; }

		/// <summary>
		/// Mark the specified Atrribute Groups with Force marks.
		/// </summary>
		[DataMember()]
		public AcwRecordMask ForceMask { get; set; }

		/// <summary>
		/// Attribute groups whose alias controls are recorded.
		/// </summary>
		[DataMember()]
		public AcwRecordMask AliasControlsGroups { get; set; }

		/// <summary>
		/// Specifies the overwriting operation that should happen when we are merging pixel maps values, is the behaviour an number fade up or a max operation?
		/// </summary>
		[DataMember()]
		public AcwOverwriteMode OverwriteMode { get; set; }

		/// <summary>
		/// Update previous recorded values only
		/// </summary>
		[DataMember()]
		public bool UpdateOnly { get; set; }

		[DataMember()]
		public AcwPlaybackType PlaybackType { get; set; }

		/// <summary>
		/// When recording controls, force track controls that are at home but are currently tracking through the stack. 
		/// </summary>
		[DataMember()]
		public bool ForceControls { get; set; }

		/// <summary>
		/// Record with the include option, only if a value already exists.
		/// </summary>
		[DataMember()]
		public bool Include { get; set; }

		/// <summary>
		/// Does the command that initiated the record have the update palette flag
		/// </summary>		
		[DataMember()]
		public bool AutoUpdatePalettePlaybacks { get; set; }

		/// <summary>
		/// Private and not a DataMember, so it is never serialized; it is separate from
		/// AutoUpdatePalettePlaybacks.
		/// </summary>
		private bool AutoUpdatePlaybackPalettes { get; set; }

		/// <summary>
		/// Flag to indicate a record where we record playback, and create programmer reference cues.
		/// </summary>
		[DataMember()]
		public bool RecordLivePaletteReferences { get; set; }

		/// <summary>
		/// Id of the scene we should record into.
		/// </summary>
		[DataMember()]
		public int ProgrammerSceneId { get; set; }

		/// <summary>
		/// Cues that should be searched to resolve the values of programmers in the target stack.
		/// </summary>
		[DataMember()]
		public List<KeyValuePair<int, AcwTrackingType>> CuesToSearchBefore { get; set; }

		/// <summary>
		/// Cues that should be searched to resolve the values of programmers in the target stack.
		/// </summary>
		[DataMember()]
		public List<KeyValuePair<int, AcwTrackingType>> CuesToSearchAfter { get; set; }

		/// <summary>
		/// Specify to create an additional Cue in the target Stack, but only if the target stack is in a "Record Mode"
		/// </summary>
		[DataMember()]
		public AcwTrackingType CueToRecordMode { get; set; }

		/// <summary>
		/// Specify to create a tracking palette reference
		/// </summary>
		[DataMember()]
		public bool RecordPaletteReference { get; set; }

		/// <summary>
		/// Flag to indicate that fixtures resolved are a result of a restore of programmer contents
		/// </summary>
		[DataMember()]
		public bool RestoringProgrammer { get; set; }

		/// <summary>
		/// The moment of the record request.
		/// </summary>
		[DataMember()]
		public TimeSpan TimeStamp { get; set; }

		/// <summary>
		/// Flag to indicate that this record action should automatically update fade stack levels
		/// </summary>
		[DataMember()]
		public bool UpdateFadeStack { get; set; }

		/// <summary>
		/// Flag to indicate this record is creating a new cue and doesn't expect one to exist in the stack already
		/// </summary>
		[DataMember()]
		public bool IsNewCue { get; set; }

		/// <summary>
		/// Specifies if the open timeline cue number should not be incremented as this record will also be saved. Useful for multiple record commands in a row
		/// </summary>
		[DataMember()]
		public bool ExcludeFromSave { get; set; }

		/// <summary>
		/// Not serialized; built on first ContainsFixture call and cached.
		/// </summary>
		private HashSet<int> fixturesHash;

		#endregion

		#region IExtensibleDataObject Members

		/// <summary>
		/// Keeps unknown members from a newer contract so they survive a round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion
	}
}
