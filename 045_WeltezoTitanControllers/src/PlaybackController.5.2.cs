using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.CommandParser.TimeValues;
using Weltezo.Titan.Controllers.CommandParser.Tokens;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Wintellect.PowerCollections;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Dialogs;
using Weltezo.Acw;
using Weltezo.General.Interop;

namespace Weltezo.Titan.Controllers
{
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider
	{
		#region Times Edit from a Playback

		/// <summary>
		/// Set a context specific handle for the playback/playback cue to edit the times for
		/// </summary>
		public PlaybackHandle TimeEditHandle
		{
			get
			{
				return timesEditHandle;
			}
			set
			{
				timesEditHandle = value;
				// The name and the validity flag are recomputed whenever the handle changes, so
				// they never describe a previous handle. A null handle clears the name and marks
				// the cue number as invalid.
				SelectedPlaybackName = (timesEditHandle == null) ? "" : GetDescription(timesEditHandle, false);
				TimeEditCueNumberIsValid = IsCueNumberValid(TimeEditHandle, TimeEditCueNumber);
			}
		}

		/// <summary>
		/// Get/set the selected playback's assigned name
		/// </summary>
		public string SelectedPlaybackName
		{
			get
			{
				return selectedPlaybackName.Value;
			}
			set
			{
				selectedPlaybackName.Value = value;
			}
		}

		/// <summary>
		/// Get the selected playback's ID
		/// </summary>
		/// <remarks>Throws an exception if the timesEditHandle is null</remarks>
		int TimeEditPlaybackId
		{
			get
			{
				if (timesEditHandle == null)
				{
					throw new ObvolinExpertPanelException("Attempt to get TimeEditPlaybackId when timesEditHandle is null");
				}
				return timesEditHandle.PlaybackId;
			}
		}

		/// <summary>
		/// Get/set the cue number when in times edit mode for memories/cues
		/// </summary>
		public float TimeEditCueNumber
		{
			get
			{
				return timeEditCueNumber.Value;
			}
			set
			{
				timeEditCueNumber.Value = value;
			}
		}

		void TimesEditCueNumber_ValueChanged(object sender, EventArgs e)
		{
			// Revalidate against the current handle every time the cue number changes.
			TimeEditCueNumberIsValid = IsCueNumberValid(TimeEditHandle, TimeEditCueNumber);
		}

		/// <summary>
		/// Whether the cue number currently set in TimeEditCueNumber is valid or not
		/// </summary>
		public bool TimeEditCueNumberIsValid
		{
			get
			{
				return timeEditCueNumberIsValid.Value;
			}
			set
			{
				timeEditCueNumberIsValid.Value = value;
			}
		}

		/// <summary>
		/// Gets/Sets columns for Time edit list view within context
		/// </summary>
		public string TimeEditCueListViewColumns
		{
			get
			{
				return timeEditCueListViewColumns.Value;
			}
			set
			{
				timeEditCueListViewColumns.Value = value;
			}
		}

		/// <summary>
		/// Fills in the cue to edit times on
		/// </summary>
		/// <param name="handle">The handle to use for time edit</param>
		[MenuAction("TimesEdit.FillTimes", typeof(ItemHandleHandler))]
		[Obsolete]
		public void FillEditTimes(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			TimeEditHandle = playbackHandle;

			if (playbackHandle != null)
			{
				if (playbackHandle is MemoryHandle)
				{
					// Memories don't have times to select
				}
				else if (playbackHandle is ChaseHandle)
				{
				}
				else if (playbackHandle is CueListHandle)
				{	
					// If necessary, determine a valid cue number
					if (!TimeEditCueNumberIsValid)
					{
						// Starting from 0 going forward gives the lowest cue number, which is at
						// least 0 if the list has cues. An empty list gives -1.
						TimeEditCueNumber = FindNextCueNumber((CueListHandle)playbackHandle, 0, false);
					}
					
					FillCueListEditTimes(playbackHandle.PlaybackId, TimeEditCueNumber);
				}
				else if (playbackHandle is ChaseUnfoldHandle)
				{
				}
				else
				{
					throw new ObvolinExpertPanelException("Unimplemented playback handle");
				}
			}
	    }

	    /// <summary>
		/// Looks up the cue to edit times on
		/// </summary>
		/// <param name="playbackId">The playback id to fill times from</param>
		/// <param name="cueNumber">The cue number to fill times from</param>
		void FillCueListEditTimes(int playbackId, float cueNumber)
		{
			var cueInfo = CueLists.GetInfo(playbackId);

			PlaybackCueInformation cue = null;
			if (cueInfo != null && cueInfo.CueNumberMap != null)
			{
				cueInfo.CueNumberMap.TryGetValue(cueNumber, out cue);
			}
		}
		#endregion

		#region Setting times
		internal void SetProgrammerAttributeGroupTimes(TimeParams times, AcwTimeSpanConverter timeConverter)
		{
			List<AttributeTimes> attributeTimesList = new List<AttributeTimes>();
			IEnumerable<FixtureLocation> programmerFixtureLocations = ContextProgrammerSelection.SelectedFixtures.Select(handle =>
			TitanCueLibrary.GetPlaybackCueFixtureOrder(
				Programmers.CurrentProgrammerIds.PlaybackId,
				Programmers.CurrentProgrammerIds.CueId,
				handle.FixtureId));

			// Max throws on an empty sequence, so at least one fixture must be selected. The
			// Select is lazy, so the fixture order is fetched once for Max and again in the loop.
			float maxFixtureOrder = programmerFixtureLocations.Max(loc => loc.XPosition);

			foreach (FixtureLocation fixtureLocation in programmerFixtureLocations)
			{
				var attributeTimes = new AttributeTimes(
					Programmers.CurrentProgrammerIds.PlaybackId,
					Programmers.CurrentProgrammerIds.CueId,
					fixtureLocation.Id,
					times.AttributeGroup
					);

				CalculateAttributeTimesFromSyntax(times, timeConverter, attributeTimes, maxFixtureOrder, fixtureLocation.XPosition);

				attributeTimesList.Add(attributeTimes);
			}

			TitanCueLibrary.SetCueAttributeTimes(
				Session.CreateToken(null),
				attributeTimesList,
				Programmers.ABOutputStream,
				Session.ClientId);

			// Once the times are sent, the next fixture selection starts afresh instead of adding
			// to the current one.
			ContextProgrammerSelection.StartNewSelection = true;
		}

		internal void SetProgrammerAttributeTimes(TimeParams times, AcwTimeSpanConverter timeConverter)
		{
			List<AttributeTimes> attributeTimesList = new List<AttributeTimes>();
			IFixtureAttribute attribute = GetAttributeForWheelId(times) as IFixtureAttribute;

			// A wheel with no selected attribute, or one that is not a fixture attribute, sets no
			// times at all.
			if (attribute == null)
			{
				return;
			}

			IEnumerable<FixtureLocation> programmerFixtureLocations = ContextProgrammerSelection.SelectedFixtures.Select(handle =>
				TitanCueLibrary.GetPlaybackCueFixtureOrder(
					Programmers.CurrentProgrammerIds.PlaybackId,
					Programmers.CurrentProgrammerIds.CueId,
					handle.FixtureId));

			float maxFixtureOrder = programmerFixtureLocations.Max(loc => loc.XPosition);

			foreach (FixtureLocation fixtureLocation in programmerFixtureLocations)
			{
				var attributeTimes = new AttributeTimes(
					Programmers.CurrentProgrammerIds,
					fixtureLocation.Id,
					attribute.ControlId
					);

				CalculateAttributeTimesFromSyntax(times, timeConverter, attributeTimes, maxFixtureOrder, fixtureLocation.XPosition);

				attributeTimesList.Add(attributeTimes);
			}

			TitanCueLibrary.SetCueAttributeTimes(
				Session.CreateToken(null),
				attributeTimesList,
				Programmers.ABOutputStream,
				Session.ClientId);

			ContextProgrammerSelection.StartNewSelection = true;
		}

		IAttribute GetAttributeForWheelId(TimeParams times)
		{
			int wheelNumber = -1;

			// Only the three wheel tokens from the command syntax are accepted; they map to wheel
			// indexes 0 to 2, and any other text throws.
			switch (times.Attribute)
			{
				case "ATA":
					wheelNumber = 0;
					break;
				case "ATB":
					wheelNumber = 1;
					break;
				case "ATC":
					wheelNumber = 2;
					break;
				default:
					throw new ArgumentException("Invalid wheel assignment text from command syntax passed to SetAttributeTimes");
			}

			return editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(wheelNumber);
		}

		private void CalculateAttributeTimesFromSyntax(TimeParams times, AcwTimeSpanConverter timeConverter, AttributeTimes attributeTimes, float maxFixtureOrder, float contextFixtureOrder)
		{
			// Position of this fixture within the selection as a fraction of the highest X
			// position, used to spread a time range across the fixtures. For example, XPosition 2
			// with a maximum of 4 gives 0.5, halfway through the range. A maximum of 0 yields a
			// non-finite fraction instead of an exception, because this is float division.
			float normalisedOrder = contextFixtureOrder / maxFixtureOrder;

			// Only the times given in the command syntax are applied; a missing delay or fade
			// leaves that part of the attribute times unset.
			if (times.Times.DelayTime != null)
			{
				attributeTimes.Delay = new AttributeTime(times.Times.DelayTime.NormalisedRangeValue(normalisedOrder, timeConverter));
			}

			if (times.Times.FadeTime != null)
			{
				attributeTimes.Fade = new AttributeTime(times.Times.FadeTime.NormalisedRangeValue(normalisedOrder, timeConverter));
			}			
		}

		void SelectNextTimeCue(bool reverse)
		{
			if (TimeEditHandle is CueListHandle)
			{
				float cueNumber = FindNextCueNumber(TimeEditHandle as SteppedPlaybackHandle, TimeEditCueNumber, reverse);
				// A negative result means no cue could be found, so the current cue number is left
				// unchanged.
				if (cueNumber >= 0)
				{
					TimeEditCueNumber = cueNumber;
				}
			}
		}

		/// <summary>
		/// Binary search over the cues sorted by cue number, returning the neighbouring cue number
		/// in the requested direction, or -1 when the handle has no info or no cues. When
		/// currentCueNumber matches a cue exactly, the step moves one place past it; when it falls
		/// between cues, the nearest cue on the requested side is used. For example, with cues 1,
		/// 2.5 and 4, current 2.5 forward gives 4, current 3 reverse gives 2.5, and current 4
		/// forward stays at 4.
		/// </summary>
		public static float FindNextCueNumber(SteppedPlaybackHandle handle, float currentCueNumber, bool reverse)
		{
			float nextCueNumber = -1;

			SteppedPlaybackStateInfo handleInfo = handle.Info;
			if (handleInfo != null && handleInfo.Cues != null)
			{
				// The cues are copied into a bag sorted by cue number so that index lookups follow
				// cue order regardless of the order held in Info.Cues; duplicate cue numbers are
				// kept.
				var orderedCues = new OrderedBag<PlaybackCueInformation>(
					handleInfo.Cues,
					CompareCueNumbers);

				int minCueIndex = 0;
				int maxCueIndex = orderedCues.Count - 1;
				// -2 marks "no exact match", since -1 is a legitimate result of stepping back from
				// index 0.
				int index = -2;
				int found = -2;

				while (minCueIndex <= maxCueIndex)
				{
					// Midpoint is computed as min plus half the span rather than (min + max) / 2,
					// which keeps the sum from overflowing on large indices.
					index = minCueIndex + ((maxCueIndex - minCueIndex) / 2);
					int comparison = CompareCueNumbers(orderedCues[index], currentCueNumber);

					if (comparison > 0)
					{
						maxCueIndex = index - 1;
					}
					else if (comparison < 0)
					{
						minCueIndex = index + 1;
					}
					else
					{
						found = index;
						// On an exact match, step one place in the requested direction; this may
						// land at -1 or at Count and is clamped below.
						found += (reverse) ? -1 : 1;
						break;
					}
				}

				if (found == -2)
				{
					// When the search ends without a match, maxCueIndex sits on the last cue below
					// the current number and minCueIndex on the first cue above it, so these pick
					// the neighbour on the requested side.
					found = (reverse) ? maxCueIndex : minCueIndex;
				}

				// Stepping past either end keeps the first or last cue instead of failing, so
				// repeated stepping stops at the ends of the list.
				if (found == -1)
				{
					found = 0;
				}
				else if (found == orderedCues.Count)
				{
					found--;
				}

				// Only an empty cue collection can leave found out of range here, in which case -1
				// is returned.
				if (found >= 0 && found < orderedCues.Count)
				{
					nextCueNumber = orderedCues[found].CueNumber;
				}
			}

			return nextCueNumber;
		}

		static int CompareCueNumbers(PlaybackCueInformation a, PlaybackCueInformation b)
		{
			return (a.CueNumber.CompareTo(b.CueNumber));
		}

		static int CompareCueNumbers(PlaybackCueInformation a, float cueNumber)
		{
			return (a.CueNumber.CompareTo(cueNumber));
		}

		bool IsCueNumberValid(Handle handle, float cueNumber)
		{
			bool validCueNumber = false;
			SteppedPlaybackHandle steppedHandle = handle as SteppedPlaybackHandle;
			if (steppedHandle != null)
			{
				SteppedPlaybackStateInfo handleInfo = steppedHandle.Info;
				if (handleInfo != null && handleInfo.CueNumberMap != null)
				{
					// The cue number must match a key exactly. The map is keyed by float, so a
					// value like 1.1 only matches if it arrives as the same float.
					validCueNumber = handleInfo.CueNumberMap.ContainsKey(cueNumber);
				}
			}
			return validCueNumber;
		}
		#endregion

		#region Steppedplayback cue menu actions
		/// <summary>
		/// Check for a valid cue number on a playback
		/// </summary>
		/// <param name="handle">The playback handle to index for the cue number</param>
		/// <param name="cueNumber">The cue number for the playback</param>
		/// <param name="propertyId">The property to store the result into</param>
		[MenuAction("CheckCueNumberIsValid", typeof(SteppedPlaybackCuePropertyHandler))]
		public void CheckCueNumberIsValid(Handle handle, float cueNumber, string propertyId)
		{
			Provider.SetProperty(propertyId, IsCueNumberValid(handle, cueNumber));
		}
		
		/// <summary>
		/// Highlights a range of playback cues
		/// </summary>
		/// <param name="handle">The playback handle to index for the cue number</param>
		/// <param name="startCueNumber">The first cue number to highlight</param>
		/// <param name="endCueNumber">The last cue number to highlight</param>
		[MenuAction("HighlightCueRange", typeof(SteppedPlaybackCueRangeHandler))]
		public void HighlightCueRange(Handle handle, float startCueNumber, float endCueNumber)
		{
			handleController.ClearAllHighlights();
			var playbackHandle = handle as SteppedPlaybackHandle;
			// This assumes the handle is a stepped playback with info; any other handle throws on
			// dereference.
			var cueHandles = playbackHandle.Info.GetCuesByNumber(startCueNumber, endCueNumber)
				.Select(cueInfo => CueController.GetHandle(playbackHandle.PlaybackId, cueInfo.Id));
			handleController.HighlightHandles(cueHandles);
		}

		/// <summary>
		/// Advance a cue number using a formula
		/// </summary>
		/// <param name="sourceHandle">The handle to advance from</param>
		/// <param name="cueNumberPropertyName">The property to read as the cue number to advance</param>
		/// <param name="reverse">Whether to advance forward or reverse</param>
		[MenuAction("AdvanceCueNumber", typeof(HandlePropertyBoolHandler))]
		public void AdvanceCueNumberProperty(Handle sourceHandle, string cueNumberPropertyName, bool reverse)
		{
			SteppedPlaybackHandle playbackHandle = sourceHandle as SteppedPlaybackHandle;
			if (playbackHandle != null)
			{
				float cueNumber = Provider.GetPropertyFloat(cueNumberPropertyName);
				float nextCueNumber = FindNextCueNumber(playbackHandle, cueNumber, reverse);
				if (nextCueNumber >= 0)
				{
					Provider.SetProperty(cueNumberPropertyName, nextCueNumber);
				}
			}
		}
		#endregion

		#region Playback Options
		/// <summary>
		/// Gets/sets the handle for editing playback options
		/// </summary>
		public PlaybackHandle PlaybackOptionsEditHandle
		{
			get
			{
				return playbackOptionsEditHandle.Value;
			}
			set
			{
				// Reassigning the same handle does nothing, so there is no refill and no duplicate
				// event subscription.
				if (playbackOptionsEditHandle.Value != value)
				{
					if (playbackOptionsEditHandle.Value != null)
					{
						// Unsubscribe from the old handle before replacing it so that its property
						// changes no longer update these options.
						playbackOptionsEditHandle.Value.PropertyChanged -= OnPlaybackHandlePropertyChanged;
					}

					playbackOptionsEditHandle.Value = (PlaybackHandle) value;
					profileController.SelectedHandle = (PlaybackHandle) value;

					if (playbackOptionsEditHandle.Value != null)
					{
						playbackOptionsEditHandle.Value.PropertyChanged += OnPlaybackHandlePropertyChanged;
					}

					// The field already holds the new handle at this point, so FillPlaybackOptions
					// passes its equality check and fills the fields instead of reassigning.
					FillPlaybackOptions(PlaybackOptionsEditHandle);
				}
			}
		}

		[MenuPropertyChanged("PlaybackOptions.PlaybackHandle")]
		void PlaybackOptionsEditHandle_ValueChanged(object sender, EventArgs e)
		{
			Provider.FireEvent("Playbacks.PlaybackOptions.RefreshMenu");
			PlaybackOptionsEditInfo = (PlaybackOptionsEditHandle != null) ? PlaybackOptionsEditHandle.Info : null;
		}

		void OnPlaybackHandlePropertyChanged(object sender, HandlePropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "profile":
					// Values written by the controller are tagged with Owner so that the change
					// handlers below can tell them apart from user edits and do not push them back
					// to the console.
					handleProfileName.SetValue(profileController.GetProfileLegend(profileController.GetHandleProfileId(PlaybackOptionsEditHandle)), MenuPropertyAuthorCredentials.Owner);
					break;
				case "lockState":
					handleLockState.SetValue(handleController.Group(PlaybackOptionsEditHandle.Group).GetLockState(PlaybackOptionsEditHandle), MenuPropertyAuthorCredentials.Owner);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets/sets the state info of the playback whose options are edited
		/// </summary>
		public PlaybackStateInfo PlaybackOptionsEditInfo
		{
			get
			{
				return playbackOptionsEditInfo;
			}
			set
			{
				// The same swap pattern as the edit handle: exactly one PlaybackInformationUpdated
				// subscription, on the current info only.
				if (playbackOptionsEditInfo != value)
				{
					if (playbackOptionsEditInfo != null)
					{
						playbackOptionsEditInfo.PlaybackInformationUpdated -= playbackOptionsEditInfo_PlaybackInformationUpdated;
					}

					playbackOptionsEditInfo = value;

                    if (playbackOptionsEditInfo != null)
					{
	                    playbackOptionsEditInfo.PlaybackInformationUpdated += playbackOptionsEditInfo_PlaybackInformationUpdated;
					}
				}
			}
		}

		void playbackOptionsEditInfo_PlaybackInformationUpdated(object sender, EventArgs e)
		{
			FillPlaybackOptions(PlaybackOptionsEditHandle);
		}

		/// <summary>
		/// Gets the playback ID of the handle for editing playback options
		/// </summary>
		int PlaybackOptionsPlaybackId
		{
			get
			{
				if (PlaybackOptionsEditHandle == null)
				{
					throw new ObvolinExpertPanelException("Attempt to get PlaybackOptionsPlaybackId when playbackOptionsEditHandle is null");
				}
				return PlaybackOptionsEditHandle.PlaybackId;
			}
		}

		/// <summary>
		/// Gets/sets the playback options's assigned name
		/// </summary>
		public string PlaybackOptionsPlaybackName
		{
			get
			{
				return playbackOptionsPlaybackName.Value;
			}
			set
			{
				playbackOptionsPlaybackName.Value = value;
			}
		}

		/// <summary>
		/// Gets/sets the profile name of the selected handle
		/// </summary>
		public string HandleProfileName
		{
			get
			{
				return handleProfileName.Value;
			}
			set
			{
				handleProfileName.Value = value;
			}
		}

	    /// <summary>
	    /// Gets/sets the lock state of the selected handle.
	    /// </summary>
	    public HandleGroup.LockStates HandleLockState
	    {
	        get { return handleLockState.Value; }
	        set
	        {
	            handleLockState.Value = value;
	        }
	    }

        /// <summary>
        /// Called when the lock state parameter value changes, this updates the
        /// selected handle's lock state to match the parameter value.
        /// </summary>
        /// <param name="sender">The originator of the event</param>
        /// <param name="args">The action parameter change details</param>
        [MenuPropertyChanged("PlaybackOptions.HandleLockState", ConfirmationText = "Set Handle Lock")]
        protected void HandleLockState_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs e = args as ActionParameterChangedEventArgs;
            // catch events from menu actions and not from whence we came (controller)
            if (e != null && e.Author != MenuPropertyAuthorCredentials.Owner)
            {
                handleController.SetLockState(PlaybackOptionsEditHandle, HandleLockState);
            }
        }

        /// <summary>
		/// Gets/sets the cue number when in playback options edit mode for memories/cues
		/// </summary>
		public float PlaybackOptionsCueNumber
		{
			get
			{
				return playbackOptionsCueNumber.Value;
			}
			set
			{
				playbackOptionsCueNumber.Value = value;
			}
		}

		/// <summary>
		/// Gets/sets whether the release mask is local rather than global
		/// </summary>
		public bool ReleaseModeLocal
		{
			get
			{
				return releaseModeLocal.Value;
			}
			set
			{
				releaseModeLocal.Value = value;
			}
		}

        /// <summary>
        /// Called when the release mode parameter value changes, this updates the
        /// selected playback's release mode to match the parameter value.
        /// </summary>
        /// <param name="sender">The originator of the event</param>
        /// <param name="args">The action parameter change details</param>
        [MenuPropertyChanged("PlaybackOptions.ReleaseModeLocal", ConfirmationText = "Set Release Mask")]
        protected void ReleaseModeLocal_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs e = args as ActionParameterChangedEventArgs;
            // catch events from menu actions and not from whence we came (controller)
            if (e != null && e.Author != MenuPropertyAuthorCredentials.Owner)
            {
	            UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.Release, ReleaseModeLocal));
				UpdateReleaseMaskText();
            }
        }

		/// <summary>
		/// Gets/sets the text describing the release mask
		/// </summary>
		public string ReleaseMaskText
		{
			get
			{
				return releaseMaskText.Value;
			}
			set
			{
				releaseMaskText.Value = value;
			}
		}

		/// <summary>
		/// Update the text snippet to show selected channels
		/// </summary>
		void UpdateReleaseMaskText()
		{
			ReleaseMaskText = ReleaseModeLocal ? IpcgbesMask.FormatAttributeMaskToText(releaseMask.SelectionMode, releaseMask.AttributeMaskState, false) : "Global";
		}

		/// <summary>
		/// Save the release mask of the playback
		/// </summary>
		[MenuAction("PlaybackOptions.SaveReleaseMask", ConfirmationText="Set Release Mask", AddOperationAuthorIdAsParam=false)]
		public void SaveReleaseMask()
		{
			try
			{
				// Playback ids of 0 or below are not saved. A handle whose playback no longer
				// exists is logged rather than thrown.
				if (PlaybackOptionsEditHandle.PlaybackId > 0)
				{
					TitanCueLibrary.SetPlaybackReleaseMask(
						Session.CreatePropertyEditToken(
							PlaybackOptionsEditHandle.PlaybackId,
							"ReleaseModeLocal",
							null),
						PlaybackOptionsEditHandle.PlaybackId,
						releaseMask.AcwAttributeMask);
					UpdateReleaseMaskText();
				}
			}
			catch (FaultException<TitanPlaybackNotFoundException> ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Fills in the playback options fields
		/// </summary>
		/// <param name="handle">The handle to use for filling in the playback option fields</param>
		[MenuAction("PlaybackOptions.FillOptions", typeof(ItemHandleHandler))]
		public void FillPlaybackOptions(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{
				// A different handle is routed through the property setter, which rewires the
				// event handlers and then calls back into this method; returning here stops the
				// fields from being filled twice.
				if (PlaybackOptionsEditHandle != playbackHandle)
				{
					PlaybackOptionsEditHandle = playbackHandle;
					return;
				}

				playbackOptionsPlaybackName.SetValue(GetDescription(playbackHandle, false), MenuPropertyAuthorCredentials.Owner);
				handleProfileName.SetValue(profileController.GetProfileLegend(profileController.GetHandleProfileId(playbackHandle)), MenuPropertyAuthorCredentials.Owner);
				handleLockState.SetValue(handleController.Group(handle.Group).GetLockState(handle), MenuPropertyAuthorCredentials.Owner);

				if (TitanCueLibrary != null)
				{
					PlaybackInformation information = TitanCueLibrary.GetPlayback(playbackHandle.PlaybackId);

					// The mask is loaded before the local flag, and UpdateReleaseMaskText runs
					// after both, so the text reflects the new playback rather than the previous
					// one.
					releaseMask.SetAttributeMask(information.ReleaseMask, MenuPropertyAuthorCredentials.Owner);
					// Release Mask Local Enabled
					releaseModeLocal.SetValue(information.ReleaseModeLocal, MenuPropertyAuthorCredentials.Owner);
					UpdateReleaseMaskText();
					priority.SetValue((AcwDefaultPlaybackPriorities)information.Priority, MenuPropertyAuthorCredentials.Owner);
					optionsBlind.SetValue(information.Blind, MenuPropertyAuthorCredentials.Owner);
					optionsStartupPlayback.SetValue(information.StartupPlayback, MenuPropertyAuthorCredentials.Owner);
					speedSource.SetValue((AcwSpeedSource)information.SpeedSource, MenuPropertyAuthorCredentials.Owner);
					sizeSource.SetValue(information.SizeSource, MenuPropertyAuthorCredentials.Owner);
					forwardTracking.SetValue(information.ForwardTracking, MenuPropertyAuthorCredentials.Owner);
					effectTracking.SetValue(information.EffectTracking, MenuPropertyAuthorCredentials.Owner);
					shapeLTP.SetValue(information.ShapeLTP, MenuPropertyAuthorCredentials.Owner);
					shapeSizeControl.SetValue(information.ShapeSizeWithLevel, MenuPropertyAuthorCredentials.Owner);
					shapeSpeedControl.SetValue(information.ShapeSpeedWithLevel, MenuPropertyAuthorCredentials.Owner);

					// Set up handling for the various playback types
					if (playbackHandle is MemoryHandle)
					{
						FillMemoryOptions(playbackHandle);
					}
					else if (playbackHandle is ChaseHandle)
					{
						FillChaseOptions(playbackHandle);
					}
					else if (playbackHandle is CueListHandle)
					{
						FillCueListOptions(playbackHandle);
					}
					else if (playbackHandle is ChaseUnfoldHandle)
					{
						// There's currently no available options for chase unfolds.
					}
					else if (playbackHandle is CueListUnfoldHandle)
					{
						// There's currently no available options for cue list unfolds.
					}
					else if (playbackHandle is Custom.ProgrammerHandle)
					{
						// There's currently no available options for programmer playbacks.
					}
					else
					{
						// New playback handle types must be added to this chain, or filling their
						// options throws.
						throw new ObvolinExpertPanelException("Not implemented - Unknown handle playback options");
					}
				}
			}
			else
			{
				// A non-playback or null handle clears only the name and the profile; the other
				// option fields keep their last values.
				playbackOptionsPlaybackName.Reset();
				handleProfileName.Reset();
			}
		}

		private void FillMemoryOptions(PlaybackHandle handle)
		{
			// Set curve name for memory
			PlaybackCueInformation memoryInfo = TitanCueLibrary.GetPlaybackMemory(handle.PlaybackId);
			if (memoryInfo != null)
			{
				CurveInformation curveInfo = CurveLibrary.GetCurve(memoryInfo.Curve);
				// This assumes the curve id on the memory resolves to a curve in the library.
				curveName.SetValue(curveInfo.Name, MenuPropertyAuthorCredentials.Owner);
			}
		}

		private void FillCueListOptions(PlaybackHandle handle)
		{
			CueListHandle cueListHandle = handle as CueListHandle;
			// CueListInfo is read without a null check on the GetCueListInfo result itself; only
			// the inner info is checked.
			PlaybackCueListInformation cueListInfo = CueLists.GetCueListInfo(cueListHandle).CueListInfo;

			if (cueListInfo != null)
			{
				playbackOptionsCueListFaderMode.SetValue(cueListInfo.LevelControl, MenuPropertyAuthorCredentials.Owner);
				moveInDark.SetValue(cueListInfo.MoveInDark, MenuPropertyAuthorCredentials.Owner);
				goOnFire.SetValue(cueListInfo.GoOnFire, MenuPropertyAuthorCredentials.Owner);
				releaseBetweenCues.SetValue(cueListInfo.ReleaseBetweenCues, MenuPropertyAuthorCredentials.Owner);
			}
		}

		private void FillChaseOptions(PlaybackHandle handle)
		{
			ChaseHandle chaseHandle = handle as ChaseHandle;
			PlaybackChaseInformation chaseInfo = Chases.GetChaseInfo(chaseHandle).ChaseInfo;

			if (chaseInfo != null)
			{
				stopOnFinalStep.SetValue(chaseInfo.StopOnFinalStep, MenuPropertyAuthorCredentials.Owner);
				playOrder.SetValue(chaseInfo.PlayOrder, MenuPropertyAuthorCredentials.Owner);
				releaseBetweenCues.SetValue(chaseInfo.ReleaseBetweenCues, MenuPropertyAuthorCredentials.Owner);
			}
		}

		[MenuAction("PlaybackOptions.CurveList", typeof(Func<string, List<MenuItem>>))]
		public List<MenuItem> MenuCurveList(string selectedCurveName)
		{
            // Will be used to fill the list of menu item objects to return (Which are the curves in the library)
            var items = new List<MenuItem>();

            // Iterate through each curve currently in the library to fill
            // the above list of menu item objects
            foreach (CurveInformation curve in CurveLibrary.Curves)
            {
                MenuItem item = new MenuItem(curve.Id.ToString(), curve.Name, curve.Name);
                item.Tag = curve;
                // The current curve is highlighted by matching on name, so curves that share a
                // name are all highlighted.
                item.Highlight = (curve.Name == selectedCurveName);
                items.Add(item);
            }

            return items;
		}

		[MenuAction("PlaybackOptions.SelectCurve", ConfirmationText = "Set Cue Curve", AddOperationAuthorIdAsParam = false)]
		public void SelectCurve(MenuItem item)
		{
			CurveInformation selectedCurve = item.Tag as CurveInformation;

			// Selecting a curve does nothing when there is no edit handle or when the item carries
			// no curve in its Tag.
			if (PlaybackOptionsEditHandle != null && selectedCurve != null)
			{
				int playbackId = PlaybackOptionsEditHandle.PlaybackId;
				int cueId = GetPlaybackOptionsCueId();

				UpdatePlaybackCueProperty(
					Session.CreateToken(null),
					playbackId,
					cueId,
					new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Curve, selectedCurve.Id));

				// The displayed name is updated locally after the console has been told, tagged as
				// Owner so it is not sent back again.
				curveName.SetValue(selectedCurve.Name, MenuPropertyAuthorCredentials.Owner);
			}
		}

		[MenuAction("RenumberCues", ConfirmationText="Renumber Cues", AddOperationAuthorIdAsParam=false)]
		public void RenumberPlaybackCues(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{
				TitanCueLibrary.RenumberPlaybackCues(this.Session.CreateToken(null), playbackHandle.PlaybackId);
			}
		}

		#endregion
	}
}
