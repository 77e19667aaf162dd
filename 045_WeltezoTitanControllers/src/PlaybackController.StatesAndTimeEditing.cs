/*
 * Handles playback state actions invoked from menus: releasing playbacks by group, flashing, timed
 * flashing and swopping, blind output, latching, and editing times for cue lists and programmer
 * attributes. Flash and swop actions set the handle's flag, raise OnPlaybackActivated only on the
 * first transition, send the state to TitanCueLibrary with zero fade and hold the handle. Their
 * clear counterparts reset the flag, send the release using MasterReleaseTime, and release the
 * hold and raise deactivation only when the playback is no longer Active. Time editing keeps
 * TimeEditHandle, the selected name and the cue-number validity in step, and FindNextCueNumber
 * provides stepping between cues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.IconLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.CommandParser.TimeValues;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Controls Playbacks
	/// </summary>
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider
	{
		#region Playback States
		/// <summary>
		/// Group names are split from one string and each is resolved through
		/// handleController.Group. One filter is chosen from groupOption, and every playback handle
		/// that passes it is released with ReleasePriority.
		/// </summary>
		[MenuAction("ReleasePlaybacksByGroup")]
		public void ReleasePlaybacksByGroup(
			AcwTimeSpan fadeTime,
			bool useMasterReleaseTime,
			string groupNames,
			ReleaseHandleGroupMode groupOption
		)
		{
			IEnumerable<PlaybackHandle> allPlaybackHandles = GetAllPlaybackHandles();
			// Blank or whitespace-only entries are dropped before lookup, so a trailing separator
			// adds no group.
			List<HandleGroup> groups = ActionParameter.SplitStringList(groupNames, true)
				.Where(g => !string.IsNullOrWhiteSpace(g))
				.Select(id => handleController.Group(id))
				.ToList();

			Func<PlaybackHandle, bool> filter;
			switch (groupOption)
			{
				case ReleaseHandleGroupMode.SpecifiedGroupAnyPage:
					// Matches a handle in any specified group, whichever page it sits on.
					filter = handle => groups.Any(@group => @group.Contains(handle));
					break;
				case ReleaseHandleGroupMode.SpecifiedGroupCurrentPage:
					// Matches only handles on the page each specified group currently shows.
					filter = handle => groups.Any(@group => @group.IsOnPage(handle, @group.Page));
					break;
				case ReleaseHandleGroupMode.AllLocationsExceptSpecifiedGroupCurrentPage:
					// The inverse of the previous mode, so it also matches handles that belong to
					// none of the specified groups.
					filter = handle => !groups.Any(@group => @group.IsOnPage(handle, @group.Page));
					break;
				case ReleaseHandleGroupMode.SpecifedGroupExceptCurrentPage:
					// Matches handles that are in a specified group but not on that group's
					// current page.
					filter = handle => groups.Any(@group => @group.Contains(handle) &&
					                                        !@group.IsOnPage(handle, @group.Page));
					break;
				case ReleaseHandleGroupMode.AllLocationsNotCurrentPage:
					// Ignores the specified groups. Each handle is checked against the interlaced
					// parent of its own group and that parent's current page.
					filter = handle =>
					{
						HandleGroup currentPageGroupParent = handleController.GetInterlacedGroupParent(handle.Group);
						return !currentPageGroupParent.IsOnPage(handle, currentPageGroupParent.Page);
					};
					break;
				default:
					// An unrecognised mode releases nothing.
					filter = handle => false;
					break;
			}

			foreach (PlaybackHandle handle in allPlaybackHandles.Where(filter))
			{
				// Each matching handle uses the same fade settings and ReleasePriority.
				ReleasePlaybackInternal(handle, fadeTime, useMasterReleaseTime, ReleasePriority);
			}
		}

		[MenuAction("FlashPlayback", typeof(ItemHandleHandler), null, true)]
		public void FlashPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				// Activation is raised only on the transition into the flashed state, so repeated
				// flash presses while already flashed do not raise it again.
				if (!playbackHandle.Flashed)
				{
					OnPlaybackActivated(playbackHandle, true);
				}
				playbackHandle.Flashed = true;

				// Turns the flash on with a zero fade, releasing to home and using the global
				// release mask, on the programmer A/B stream.
				TitanCueLibrary.FlashPlayback(
					playbackHandle.PlaybackId,
					true,
					AcwFlashOptions.NormalFlash,
					0f,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				// Holds the handle while flashed. The matching clear releases the hold only if the
				// playback is not otherwise active.
				handleController.HoldHandle(playbackHandle);
			}
		}

		[MenuAction("FlashTimedPlayback", typeof(ItemHandleHandler))]
		public void FlashTimedPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				// Uses the TimedFlashed flag, which is separate from Flashed, so a timed flash and
				// a normal flash are tracked independently.
				if (!playbackHandle.TimedFlashed)
				{
					OnPlaybackActivated(playbackHandle, true);
				}

				playbackHandle.TimedFlashed = true;
				TitanCueLibrary.FlashPlayback(
					playbackHandle.PlaybackId,
					true,
					AcwFlashOptions.TimedFlash,
					0f,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				handleController.HoldHandle(playbackHandle);
			}
		}

		[MenuAction("ClearFlashTimedPlayback", typeof(ItemHandleHandler))]
		public void ClearFlashTimedPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				// The flag is cleared before the release is sent, whether or not the playback
				// stays active afterwards.
				playbackHandle.TimedFlashed = false;
				// Turns the timed flash off, fading out over MasterReleaseTime in seconds rather
				// than the zero fade used to turn it on.
				TitanCueLibrary.FlashPlayback(
					playbackHandle.PlaybackId,
					false,
					AcwFlashOptions.TimedFlash,
					MasterReleaseTime.TotalSeconds,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				// A playback that is still Active keeps its hold and gets no deactivation. Only an
				// inactive one is released and reported as deactivated.
				if (!playbackHandle.Active)
				{
					handleController.ReleaseHeldHandle(playbackHandle);

					OnPlaybackDeactivated(playbackHandle, true, false);
				}
			}
		}

		/// <summary>
		/// Reads the current Blind flag and writes the opposite output stream as an external
		/// property. Nothing is sent when the handle's Info is not a PlaybackStateInfo or has no
		/// PlaybackInfo.
		/// </summary>
		[MenuAction("ToggleBlindPlayback", "Toggle Blind Playback")]
		public void ToggleBlindPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;

			if (playbackHandle != null)
			{
				PlaybackStateInfo stateInfo = handle.Info as PlaybackStateInfo;

				if (stateInfo != null && stateInfo.PlaybackInfo != null)
				{
					AcwTransactionToken token = this.Session.CreateToken();

					UpdatePlaybackProperty(
						token, 
						stateInfo.PlaybackInfo.Id,
						new TitanProperty<PlaybackProperties>(
							PlaybackProperties.OutputStreamExternal,
							stateInfo.PlaybackInfo.Blind ? AcwOutputStream.Live : AcwOutputStream.Blind
						)
					);
				}
			}
		}

		/// <summary>
		/// Every playback currently marked Blind is switched back to Live. Each update gets its own
		/// transaction token.
		/// </summary>
		[MenuAction("ClearAllBlindPlaybacks", "Clear All Blind Playbacks")]
		public void ClearAllBlindPlaybacks()
		{
			IEnumerable<PlaybackHandle> allPlaybackHandles = GetAllPlaybackHandles();

			foreach (PlaybackHandle playbackHandle in allPlaybackHandles)
			{
				PlaybackStateInfo stateInfo = playbackHandle.Info;

				if (stateInfo != null && stateInfo.PlaybackInfo != null && stateInfo.PlaybackInfo.Blind == true)
				{
					AcwTransactionToken token = this.Session.CreateToken();

					UpdatePlaybackProperty(
						token,
						stateInfo.PlaybackInfo.Id,
						new TitanProperty<PlaybackProperties>(
							PlaybackProperties.OutputStreamExternal,
							AcwOutputStream.Live
						)
					);
				}
			}
		}

		/// <summary>
		/// Cue lists are advanced through cueListController.PlayPlayback. Every other playback type
		/// toggles its latch instead.
		/// </summary>
		[MenuAction("ToggleLatchPlayback", "Latch Playback", true)]
		public void ToggleLatchOrAdvancePlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{
				if (handle is CueListHandle)
				{
					// A cue list sitting at level 0 is first raised to full, so advancing it
					// produces visible output.
					if (TitanCueLibrary.GetPlaybackLevel(playbackHandle.PlaybackId, Programmers.ABOutputStream) == 0f)
					{
						SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(1.0f));
						playbackHandle.IsMatched = false;
					}

					cueListController.PlayPlayback(handle);
				}
				else
				{
					ToggleLatchPlayback(playbackHandle);
				}
			}
		}

		/// <summary>
		/// Chooses one of three outcomes. A running playback is killed, a latched one is unlatched,
		/// and otherwise the playback is latched on at full level.
		/// </summary>
		private void ToggleLatchPlayback(PlaybackHandle playbackHandle)
		{
			bool kill = false;

			// Kill applies only to a playing playback that is not held by a flash or a swop and
			// whose level is above zero. For example, a playing, unflashed playback at level 0.5
			// is killed and set to 0.
			if (playbackHandle.Playing &&
				playbackHandle.Flashed == false &&
				playbackHandle.Swopped == false &&
				TitanCueLibrary.GetPlaybackLevel(playbackHandle.PlaybackId, Programmers.ABOutputStream) > 0f)
			{
				kill = true;
			}

			if (kill)
			{
				playbackHandle.Latched = false;
				KillPlayback(playbackHandle);
				SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(0f));
			}
			else if (playbackHandle.Latched)
			{
				playbackHandle.Latched = false;
				SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(0f));
			}
			else
			{
				playbackHandle.Latched = true;
				// An already active playback loads with LoadNoRelease. An inactive one loads with
				// LoadNoReleaseLoadLevel.
				LoadPlayback(
					playbackHandle,
					playbackHandle.Active
						? AcwLoadPlaybackType.LoadNoRelease
						: AcwLoadPlaybackType.LoadNoReleaseLoadLevel);
				SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(1.0f));
			}
			// Reset in all three branches because each one sets the level directly.
			playbackHandle.IsMatched = false;
		}

		/// <summary>
		/// The level is zeroed only if the playback was latched, but the Latched flag is cleared
		/// regardless.
		/// </summary>
		private void ClearLatchPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;

			if (playbackHandle != null)
			{
				if (playbackHandle.Latched)
				{
					SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(0f));
				}
				playbackHandle.Latched = false;
			}
		}

		[MenuAction("ClearFlashPlayback", typeof(ItemHandleHandler), null, true)]
		public void ClearFlashPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				playbackHandle.Flashed = false;
				// Ends the normal flash with a MasterReleaseTime fade. The hold and deactivation
				// rules match ClearFlashTimedPlayback.
				TitanCueLibrary.FlashPlayback(
					playbackHandle.PlaybackId,
					false,
					AcwFlashOptions.NormalFlash,
					MasterReleaseTime.TotalSeconds,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				if (!playbackHandle.Active)
				{
					handleController.ReleaseHeldHandle(playbackHandle);

					OnPlaybackDeactivated(playbackHandle, true, false);
				}
			}
		}

        /// <summary>
        /// Backed by an observable value, and passed to both SwopPlayback calls so that swop on and
        /// swop off use the same setting.
        /// </summary>
        public bool SwopAllShapes
        {
            get { return swopAllShapes.Value; }
            set { swopAllShapes.Value = value; }
        }

		[MenuAction("SwopPlayback", typeof(ItemHandleHandler))]
		public void SwopPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				// As with flash, activation is raised only when entering the swopped state.
				if (!playbackHandle.Swopped)
				{
					OnPlaybackActivated(playbackHandle, true);
				}
				playbackHandle.Swopped = true;

				TitanCueLibrary.SwopPlayback(
					playbackHandle.PlaybackId,
					true,
					0f,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					SwopAllShapes,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				handleController.HoldHandle(playbackHandle);
			}
		}

		[MenuAction("ClearSwopPlayback", typeof(ItemHandleHandler))]
		public void ClearSwopPlayback(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{

				playbackHandle.Swopped = false;
				// Swop off fades over MasterReleaseTime. The playback is released and deactivated
				// only if it is no longer Active.
				TitanCueLibrary.SwopPlayback(
					playbackHandle.PlaybackId,
					false,
					MasterReleaseTime.TotalSeconds,
					ReleaseToHome,
					globalReleaseMask.AcwAttributeMask,
					SwopAllShapes,
					this.Session.ClientId,
					Programmers.ABOutputStream);

				if (!playbackHandle.Active)
				{
					handleController.ReleaseHeldHandle(playbackHandle);

					OnPlaybackDeactivated(playbackHandle, true, false);
				}
			}
		}

		/// <summary>
		/// Assigning a handle also refreshes SelectedPlaybackName and revalidates the current cue
		/// number against the new handle.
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
				// A null handle gives an empty name. IsCueNumberValid then returns false, because
				// null is not a SteppedPlaybackHandle.
				this.SelectedPlaybackName = timesEditHandle == null ? "" : GetDescription(timesEditHandle, false);
				this.TimeEditCueNumberIsValid = IsCueNumberValid(TimeEditHandle, TimeEditCueNumber);
			}
		}

		public string SelectedPlaybackName
		{
			get { return selectedPlaybackName.Value; }
			set { selectedPlaybackName.Value = value; }
		}

		/// <summary>
		/// Throws rather than returning a default value when no handle is selected, so callers must
		/// set TimeEditHandle first.
		/// </summary>
		private int TimeEditPlaybackId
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

		public float TimeEditCueNumber
		{
			get { return timeEditCueNumber.Value; }
			set { timeEditCueNumber.Value = value; }
		}

		/// <summary>
		/// Keeps TimeEditCueNumberIsValid in step when the cue number changes without the handle
		/// changing.
		/// </summary>
		private void TimesEditCueNumber_ValueChanged(object sender, EventArgs e)
		{
			this.TimeEditCueNumberIsValid = IsCueNumberValid(TimeEditHandle, TimeEditCueNumber);
		}

		public bool TimeEditCueNumberIsValid
		{
			get { return timeEditCueNumberIsValid.Value; }
			set { timeEditCueNumberIsValid.Value = value; }
		}

		public string TimeEditCueListViewColumns
		{
			get { return timeEditCueListViewColumns.Value; }
			set { timeEditCueListViewColumns.Value = value; }
		}

		/// <summary>
		/// TimeEditHandle is assigned before any type check, so null, memory, chase and unfold
		/// handles still become the selection. An unknown handle subtype throws after it has
		/// already been assigned.
		/// </summary>
		[Obsolete]
		[MenuAction("TimesEdit.FillTimes", typeof(ItemHandleHandler))]
		public void FillEditTimes(Handle handle)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			TimeEditHandle = playbackHandle;
			if (playbackHandle == null)
			{
				return;
			}
			else if (playbackHandle is MemoryHandle)
			{
				return;
			}
			else if (playbackHandle is ChaseHandle)
			{
				return;
			}
			else if (playbackHandle is CueListHandle)
			{
				if (!TimeEditCueNumberIsValid)
				{
					// An invalid cue number is replaced by the first cue at or above 0. If the cue
					// list has no cue information, FindNextCueNumber returns -1 and that value is
					// stored.
					TimeEditCueNumber = FindNextCueNumber((CueListHandle) playbackHandle, 0f, false);
				}

				FillCueListEditTimes(playbackHandle.PlaybackId, TimeEditCueNumber);
			}
			else if (playbackHandle is ChaseUnfoldHandle)
			{
				return;
			}
			else
			{
				throw new ObvolinExpertPanelException("Unimplemented playback handle");
			}
		}

		private void FillCueListEditTimes(int playbackId, float cueNumber)
		{
			CueListStateInfo stateInfo = CueLists.GetInfo(playbackId);
			PlaybackCueInformation cueInfo = null;
			if (stateInfo != null && stateInfo.CueNumberMap != null)
			{
				stateInfo.CueNumberMap.TryGetValue(cueNumber, out cueInfo);
			}
		}

		/// <summary>
		/// Each selected fixture is looked up in the current programmer cue's fixture order. Timing
		/// for the attribute group is built for each fixture, and the whole list is sent in one
		/// SetCueAttributeTimes call before a new selection is started.
		/// </summary>
		internal void SetProgrammerAttributeGroupTimes(TimeParams times, AcwTimeSpanConverter timeConverter)
		{
			List<AttributeTimes> times1 = new List<AttributeTimes>();

			// This is a lazy query. It is enumerated once by Max and again by foreach, so
			// GetPlaybackCueFixtureOrder runs twice per selected fixture.
			IEnumerable<AcwFixtureLocation> locs = ContextProgrammerSelection.SelectedFixtures.Select(
				handle => TitanCueLibrary.GetPlaybackCueFixtureOrder(
					Programmers.CurrentProgrammerIds.PlaybackId,
					Programmers.CurrentProgrammerIds.CueId,
					handle.FixtureId)
			);

			// The largest X position scales each fixture's position into the 0–1 range. With an
			// empty selection, Max throws before anything is sent.
			float maxFixtureOrder = locs.Max(loc => loc.XPosition);

			foreach (AcwFixtureLocation loc in locs)
			{
				AttributeTimes attributeTimes = new AttributeTimes(
					               Programmers.CurrentProgrammerIds.PlaybackId,
					               Programmers.CurrentProgrammerIds.CueId,
					               loc.Id,
					               times.AttributeGroup);

				CalculateAttributeTimesFromSyntax(times, timeConverter, attributeTimes, maxFixtureOrder,
					loc.XPosition);

				times1.Add(attributeTimes);
			}

			TitanCueLibrary.SetCueAttributeTimes(this.Session.CreateToken(), times1, Programmers.ABOutputStream,
				this.Session.ClientId);
			ContextProgrammerSelection.StartNewSelection = true;
		}

		/// <summary>
		/// Same flow as SetProgrammerAttributeGroupTimes, but it targets one attribute by
		/// ControlId. It returns without sending anything when the wheel text does not resolve to
		/// an IFixtureAttribute.
		/// </summary>
		internal void SetProgrammerAttributeTimes(TimeParams times, AcwTimeSpanConverter timeConverter)
		{
			List<AttributeTimes> times1 = new List<AttributeTimes>();

			IFixtureAttribute ifa = GetAttributeForWheelId(times) as IFixtureAttribute;

			if (ifa == null)
			{
				return;
			}

			IEnumerable<AcwFixtureLocation> locs = ContextProgrammerSelection.SelectedFixtures.Select(
				handle => TitanCueLibrary.GetPlaybackCueFixtureOrder(
					Programmers.CurrentProgrammerIds.PlaybackId,
					Programmers.CurrentProgrammerIds.CueId,
					handle.FixtureId)
			);

			float maxFixtureOrder = locs.Max(loc => loc.XPosition);

			foreach (AcwFixtureLocation loc in locs)
			{
				AttributeTimes attributeTimes = new AttributeTimes(
					Programmers.CurrentProgrammerIds,
					loc.Id,
					ifa.ControlId);

				CalculateAttributeTimesFromSyntax(times, timeConverter, attributeTimes, maxFixtureOrder,
					loc.XPosition);

				times1.Add(attributeTimes);
			}

			TitanCueLibrary.SetCueAttributeTimes(this.Session.CreateToken(), times1, Programmers.ABOutputStream,
				this.Session.ClientId);
			ContextProgrammerSelection.StartNewSelection = true;
		}

		/// <summary>
		/// Maps the command's attribute text to an attribute. ATA to ATE select wheel indexes 0 to
		/// 4 of the current wheel attributes. ATL finds the context attribute whose ControlId
		/// matches the configured level wheel attribute; First throws if there is none. Any other
		/// text throws ArgumentException.
		/// </summary>
		private IAttribute GetAttributeForWheelId(TimeParams times)
		{
			int wheelId = -1;

			switch (times.Attribute)
			{
				case "ATA":
					wheelId = 0;
					break;
				case "ATB":
					wheelId = 1;
					break;
				case "ATC":
					wheelId = 2;
					break;
				case "ATD":
					wheelId = 3;
					break;
				case "ATE":
					wheelId = 4;
					break;
				case "ATL":
					return editor.FixtureEditor.ContextAttributes.Values.OfType<IFixtureAttribute>().First(
						item => item.ControlId == settingsController.LevelWheelXAttribute);
				default:
					throw new ArgumentException("Invalid wheel assignment text from command syntax passed to SetAttributeTimes");
			}

			return editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(wheelId);
		}

		/// <summary>
		/// Spreads a time range across fixtures by their relative order. For example, a fixture at
		/// X 2 with a maximum of 4 gets 0.5, which NormalisedRangeValue uses to pick a point within
		/// the range.
		/// </summary>
		private void CalculateAttributeTimesFromSyntax(
			TimeParams times,
			AcwTimeSpanConverter timeConverter,
			AttributeTimes attributeTimes,
			float maxFixtureOrder,
			float contextFixtureOrder
		)
		{
			// With maxFixtureOrder at 0, float division yields NaN or infinity rather than
			// throwing.
			float normalisedOrder = contextFixtureOrder / maxFixtureOrder;

			// Only the parts given in the command are set. A missing delay or fade leaves that
			// field of attributeTimes untouched.
			if (times.Times.DelayTime != null)
			{
				attributeTimes.Delay = new AttributeTime(times.Times.DelayTime.NormalisedRangeValue(normalisedOrder, timeConverter));
			}

			if (times.Times.FadeTime != null)
			{
				attributeTimes.Fade = new AttributeTime(times.Times.FadeTime.NormalisedRangeValue(normalisedOrder, timeConverter));
			}
		}

		/// <summary>
		/// Only cue lists step. A result of -1 (no cues) leaves TimeEditCueNumber unchanged.
		/// </summary>
		private void SelectNextTimeCue(bool reverse)
		{
			if (TimeEditHandle is Weltezo.Titan.Controllers.Handles.Custom.CueListHandle)
			{
				float nextCueNumber = FindNextCueNumber(
					TimeEditHandle as Weltezo.Titan.Controllers.Handles.Custom.SteppedPlaybackHandle, TimeEditCueNumber, reverse);
				if (nextCueNumber >= 0f)
				{
					TimeEditCueNumber = nextCueNumber;
				}
			}
		}

		/// <summary>
		/// Returns the cue number next to currentCueNumber in sorted order, or -1 when there is no
		/// info or no cues. For cues 1, 2, 3: 2 forward gives 3, 2.5 forward gives 3, 2.5 reverse
		/// gives 2, and 3 forward stays 3 because the end is clamped.
		/// </summary>
		public static float FindNextCueNumber(SteppedPlaybackHandle handle, float currentCueNumber, bool reverse)
		{
			float nextCueNumber = -1;

			SteppedPlaybackStateInfo stateInfo = handle.Info;
			if (stateInfo != null && stateInfo.Cues != null)
			{
				// OrderedBag keeps the cues sorted by number and keeps duplicates, so the
				// positions used below index into a sorted copy.
				OrderedBag<PlaybackCueInformation> cues = new OrderedBag<PlaybackCueInformation>(stateInfo.Cues, CompareCueNumbers);

				int searchStart = 0;
				int searchEnd = cues.Count - 1;
				int resultPosition = -2; // So we can tell difference between an exact match and no match
				int searchPosition = -2;

				while (searchStart <= searchEnd)
				{
					searchPosition = searchStart + (searchEnd - searchStart) / 2;
					// Compares against the bare float, so an exact match needs equal float values.
					int diff = CompareCueNumbers(cues[searchPosition], currentCueNumber);
					if (diff > 0)
					{
						searchEnd = searchPosition - 1;
					}
					else if (diff < 0)
					{
						searchStart = searchPosition + 1;
					}
					else
					{
						resultPosition = searchPosition;
						// On an exact match, the neighbour in the requested direction is taken.
						// This can be -1 or Count, which are clamped below.
						resultPosition += reverse ? -1 : 1;
						break;
					}
				}

				if (resultPosition == -2) // no exact match
				{
					// After a failed search, searchStart points at the first cue above the number
					// and searchEnd at the last cue below it. For example, 0 in reverse gives -1,
					// which is clamped to the first cue.
					resultPosition = reverse ? searchEnd : searchStart;
				}

				// Clamps to the ends, so stepping past the first or last cue returns that same cue
				// rather than -1.
				if (resultPosition == -1)
				{
					resultPosition = 0;
				}
				else if (resultPosition == cues.Count)
				{
					--resultPosition;
				}

				// This fails only for an empty cue list, where the clamped position 0 equals
				// Count, leaving the result at -1.
				if (resultPosition >= 0 && resultPosition < cues.Count)
				{
					nextCueNumber = cues[resultPosition].CueNumber;
				}
			}
			return nextCueNumber;
		}

		/// <summary>
		/// Used by OrderedBag to sort cues by number.
		/// </summary>
		private static int CompareCueNumbers(PlaybackCueInformation a, PlaybackCueInformation b)
		{
			return a.CueNumber.CompareTo(b.CueNumber);
		}

		/// <summary>
		/// Used during the binary search to compare a sorted cue with the number being searched
		/// for.
		/// </summary>
		private static int CompareCueNumbers(PlaybackCueInformation a, float cueNumber)
		{
			return a.CueNumber.CompareTo(cueNumber);
		}

		/// <summary>
		/// True only when the handle is a SteppedPlaybackHandle whose CueNumberMap holds this exact
		/// float key. For example, 1.5 is valid only if a cue is numbered exactly 1.5.
		/// </summary>
		private bool IsCueNumberValid(Handle handle, float cueNumber)
		{
			bool cueNumberIsValid = false;
			{
				SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
				if (playbackHandle != null)
				{
					SteppedPlaybackStateInfo info = playbackHandle.Info;
					if (info != null && info.CueNumberMap != null)
					{
						cueNumberIsValid = info.CueNumberMap.ContainsKey(cueNumber);
					}
				}
			}
			return cueNumberIsValid;
		}

		/// <summary>
		/// Writes the validity result to the provider property named by propertyId, so the menu can
		/// bind to it.
		/// </summary>
		[MenuAction("CheckCueNumberIsValid", typeof(SteppedPlaybackCuePropertyHandler))]
		public void CheckCueNumberIsValid(Handle handle, float cueNumber, string propertyId)
		{
			Provider.SetProperty(propertyId, IsCueNumberValid(handle, cueNumber));
		}

		/// <summary>
		/// All existing highlights are cleared first, then the cue handles numbered from
		/// startCueNumber to endCueNumber are highlighted. The handle is expected to be a
		/// SteppedPlaybackHandle with Info set.
		/// </summary>
		[MenuAction("HighlightCueRange", typeof(SteppedPlaybackCueRangeHandler))]
		public void HighlightCueRange(Handle handle, float startCueNumber, float endCueNumber)
		{
			handleController.ClearAllHighlights();

			SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
			IEnumerable<PlaybackCueHandle> cueHandles = playbackHandle.Info
				.GetCuesByNumber(startCueNumber, endCueNumber)
				.Select(cueInfo => CueController.GetHandle(playbackHandle.PlaybackId, cueInfo.Id));
			handleController.HighlightHandles(cueHandles);
		}

		/// <summary>
		/// Reads the cue number from a provider property and writes the next or previous cue number
		/// back to it. When no cue is found (-1), the property is left as it was.
		/// </summary>
		[MenuAction("AdvanceCueNumber", typeof(HandlePropertyBoolHandler))]
		public void AdvanceCueNumberProperty(Handle sourceHandle, string cueNumberPropertyName, bool reverse)
		{
			SteppedPlaybackHandle playbackHandle = sourceHandle as SteppedPlaybackHandle;
			if (playbackHandle != null)
			{
				float cueNumber = Provider.GetPropertyFloat(cueNumberPropertyName);
				float nextCueNumber = FindNextCueNumber(playbackHandle, cueNumber,
					reverse);
				if (nextCueNumber >= 0f)
				{
					Provider.SetProperty(cueNumberPropertyName, nextCueNumber);
				}
			}
		}

		#endregion
	}
}
