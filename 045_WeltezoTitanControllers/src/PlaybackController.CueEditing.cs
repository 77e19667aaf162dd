/*
 * Provides the menu-bound actions for cue and stepped-playback editing: it resolves cue ids and
 * handles, writes playback and cue properties and cue control sources through the cue library
 * under transaction tokens, tracks the playback currently being edited, and works out cue numbers
 * for new steps. Edit state sits in value holders behind the PlaybackEdit properties; entering
 * edit sets the handle, step count and current step, and clearing the handle resets the count and
 * name through the change handler. Insert actions find the target cue, compute a number between
 * its neighbours, and pass it to AppendOrInsertPlaybackStep, which rejects duplicates and
 * dispatches on chase or cue list. Playback-not-found faults are logged rather than rethrown,
 * while unsupported handle types throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Action = System.Action;

namespace Weltezo.Titan.Controllers {
	public partial class PlaybackController : DistributedController
	{
		#region **** Read Only Properties
		[MenuAction("PlaybackOptions.CurveList", typeof(Func<string, List<MenuItem>>))]
		public List<MenuItem> MenuCurveList(string selectedCurveName)
		{
			// Builds one menu item per library curve, keyed by the curve id as a string, with the
			// curve itself kept in Tag so the selection can be read back without a lookup.
			var items = new List<MenuItem>();
			foreach (var curve in CurveLibrary.Curves) {
				var item = new MenuItem(curve.Id.ToString(), curve.Name, curve.Name);
				item.Tag = curve;
				// Only curves whose name matches exactly are highlighted, so a null or unknown
				// name highlights nothing.
				item.Highlight	= (curve.Name == selectedCurveName);
				items.Add(item);
			}
			return items;
		}

		[MenuAction("RenumberCues", "Renumber Cues")]
		public void RenumberPlaybackCues(Handle handle)
		{
			// Handles that are not playbacks are ignored without error.
			if (handle is PlaybackHandle playbackHandle)
			{
				TitanCueLibrary.RenumberPlaybackCues(Session.CreateToken(), playbackHandle.PlaybackId);
			}
		}
		/// <summary>
		/// This function will take the temporary speed and set the speed on a chase to it ie. [BPM]=[TEMP] by making a speed change on the playback.
		/// </summary>
		/// <param name="handle"></param>
		[MenuAction("PlaybackOptions.UpdateSpeedWithTemporarySpeed", "Update Chase Speed")]
		public void UpdateSpeedWithTemporarySpeed(Handle handle)
		{
			var chaseHandle = handle as ChaseHandle;
			if (chaseHandle != null)
			{
				// Only chases carry a temporary BPM; if the playback info is not chase
				// information, nothing is written.
				if (TitanCueLibrary.GetPlayback(chaseHandle.PlaybackId) is PlaybackChaseInformation chaseInfo)
				{
					UpdatePlaybackProperty(Session.CreateToken(), chaseHandle.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.BPM, chaseInfo.TemporyBpm));
				}
			}
		}

		/// <summary>
		/// This function will get the cue id for a playback and cue number.
		/// </summary>
		/// <returns></returns>
		private int GetTimeEditCueId()
		{
			return GetPlaybackCueId(TimeEditHandle, TimeEditCueNumber);
		}

		/// <summary>
		/// Stepped playbacks look the cue up by number, but any other playback takes its first cue
		/// and ignores cueNumber; -1 means no handle, no info or no matching cue.
		/// </summary>
		public int GetPlaybackCueId(PlaybackHandle handle, float cueNumber)
		{
			PlaybackCueInformation playbackCueInformation = null;
			if (handle?.Info != null)
			{
				playbackCueInformation = handle is SteppedPlaybackHandle ? handle.Info.GetCueByNumber(cueNumber) : handle.Info.Cues.FirstOrDefault();
			}

			return playbackCueInformation?.Id ?? -1;
		}
		#endregion read only properties

		#region **** Cue Control Source
		/// <summary>
		/// Gets a cue handle for a playback handle
		/// </summary>
		/// <param name="handle">Playback handle</param>
		/// <param name="cueNumber">MAX cue number</param>
		/// <returns>Playback cue handle</returns>
		[MenuAction("GetPlaybackCueHandle", typeof(Func<Handle, float, PlaybackCueHandle>))]
		public PlaybackCueHandle GetPlaybackCueHandle(Handle handle, float cueNumber)
		{
			var playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{
				int cueId = GetPlaybackCueId(playbackHandle, cueNumber);
				// Catches the -1 from GetPlaybackCueId, so an unknown cue number yields null
				// rather than a handle.
				if (cueId > 0)
				{
					return CueController.GetHandle(playbackHandle.TitanId, cueId);
				}
			}
			return null;
		}
		
		/// <summary>
		/// This function will set the control source on a cue and add a bit mask if the addFlag is set.
		/// </summary>
		public void UpdateCueControlSource(AcwTransactionToken token, string property, AcwControlSource value, PlaybackCueHandle handle, bool addFlag)
		{
			UpdateCueControlSource(token, property, value, handle.CueId, handle.PlaybackId, addFlag);
		}
		
		private void UpdateCueControlSource(AcwTransactionToken token, string property, AcwControlSource value, int cueId, int playbackId, bool addFlag)
		{
			try {
				// A cue id of zero or less is skipped silently, and every exception is logged at
				// error level, so callers never see a failure from this method.
				if (cueId > 0) {
					// The control source enum is sent as its integer value inside a cue property.
					TitanCueLibrary.AlterCuePropertyTimeSource(token, new AcwProgrammerIdPair(playbackId, cueId), new TitanProperty<PlaybackCueProperties>(property, (int)value), addFlag);
				}
			} catch (FaultException<TitanPlaybackNotFoundException> e) {
				ExceptionManager.LogException(e, TraceEventType.Error);
			} catch (FaultException<TitanException> e) {
				ExceptionManager.LogException(e, TraceEventType.Error);
			} catch (Exception e) {
				ExceptionManager.LogException(e, TraceEventType.Error);
			} 
		}
		#endregion cue control source
	
		#region **** PropertyEdit
		/// <summary>
		/// Update a playback property
		/// </summary>
		/// <param name="playbackHandle">The playback handle to update.</param>
		/// <param name="property">The property and value to update</param>
		public void UpdatePlaybackProperty(PlaybackHandle playbackHandle, TitanProperty<PlaybackProperties> property)
		{
			if (playbackHandle != null)
			{
				// The token is built from the playback id and property id, so the edit is tied to
				// that one property of that playback.
				UpdatePlaybackProperty(Session.CreatePropertyEditToken(playbackHandle.PlaybackId, property.PropertyId), playbackHandle.PlaybackId, property);
			}
		}

		/// <summary>
		/// Update a playback property.
		/// </summary>
		/// <param name="token">Acw Transaction Token</param>
		/// <param name="playbackId">Id of the playback</param>
		/// <param name="property">The property and value to update</param>
		public void UpdatePlaybackProperty(AcwTransactionToken token, int playbackId, TitanProperty<PlaybackProperties> property)
		{
			try {
				// Only the playback-not-found fault is caught; other faults and exceptions reach
				// the caller.
				if (playbackId > 0)
				{
					TitanCueLibrary.SetPlaybackPropertyValue(token, playbackId, property);
				}
			} catch (FaultException<TitanPlaybackNotFoundException> e) {
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}
		/// <summary>
		/// Update a playback cue property.
		/// </summary>
		/// <param name="token">Acw Transaction Token</param>
		/// <param name="playbackCueHandle">Playback cue handle to update</param>
		/// <param name="property">The property and value to update</param>
		public void UpdatePlaybackCueProperty(AcwTransactionToken token, PlaybackCueHandle playbackCueHandle, TitanProperty<PlaybackCueProperties> property)
		{
			if (playbackCueHandle != null)
			{
				UpdatePlaybackCueProperty(token, playbackCueHandle.PlaybackId, playbackCueHandle.CueId, property);	
			}
		}
		/// <summary>
		/// Update a playback cue property.
		/// </summary>
		/// <param name="token">Acw Transaction Token</param>
		/// <param name="playbackId">Id of the playback</param>
		/// <param name="cueId">Id of the cue</param>
		/// <param name="property">The property and value to update</param>
		public void UpdatePlaybackCueProperty(AcwTransactionToken token, int playbackId, int cueId, TitanProperty<PlaybackCueProperties> property)
		{
			try {
				if (cueId > 0)
				{
					// When the cue is the one the current programmer is playing back, the write
					// goes to the programmer's cue timing instead of the stored cue, and
					// playbackId is not used.
					if (cueId != Programmers.CurrentProgrammerIds.CueId) {
						TitanCueLibrary.SetPlaybackCuePropertyValue(token, playbackId, cueId, property);
					} else {
						// Playing back programmer
						TitanCueLibrary.SetProgrammerCueTimePropertyValue(token, Programmers.CurrentProgrammerIds, property);
					}
				}
			} catch (FaultException<TitanPlaybackNotFoundException> e) {
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}
		#endregion cue propertyedit
		
		#region Cue Handle control
		[MenuAction("SetEnabledHandlesToFixturesInCue", typeof(PlaybackCueHandleHandler))]
		public void SetEnabledHandlesToFixturesInCue(PlaybackCueHandle cueHandle)
		{
			// A null cue handle clears the enabled set, but a handle with no info leaves it
			// unchanged.
			if (cueHandle != null)
			{
				PlaybackCueStateInfo info = cueHandle.Info;
				if (info != null)
				{
					// Fixtures of the cue that have no handle are dropped, so the enabled set
					// holds only fixtures that can be shown.
					List<int> fixtureIds = info.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
					var handlesAtCue     = new List<Handle>(fixtureIds.Count);
					foreach (int fixtureId in fixtureIds) {
						FixtureHandle fixtureHandle = fixtureController.GetFixtureHandle(fixtureId);
						if (fixtureHandle != null) {
							handlesAtCue.Add(fixtureHandle);
						}
					}

					// Playbacks, groups and workspaces are always added so they stay selectable
					// while only the cue's fixtures are enabled.
					handlesAtCue.AddRange(GetAllPlaybackHandlesAsHandles());
					handlesAtCue.AddRange(handleController.GetAllHandles(typeof(GroupHandle), false));
					handlesAtCue.AddRange(handleController.GetAllHandles(typeof(WorkspaceHandle), false));
					
					handleController.SetEnabledHandles(handlesAtCue);
				}
			} else {
				handleController.ClearEnabledHandles();
			}
		}
		#endregion cue control

		#region Playback editing
		public PlaybackHandle PlaybackEditHandle
		{
			get { return playbackEditHandle.Value;  }
			set { playbackEditHandle.Value = value; }
		}
		
		[MenuPropertyChanged("PlaybackEdit.Handle")]
		private void PlaybackEditHandle_ValueChanged(object sender, EventArgs e)
		{
			// Clearing the edit handle resets the step count and name, but PlaybackEditCurrentStep
			// keeps its last value.
			if (PlaybackEditHandle == null) {
				playbackEditStepCount.Reset();
				playbackEditPlaybackName.Reset();
			} else {
				PlaybackEditPlaybackName = GetDescription(PlaybackEditHandle, false);
			}
		}
		
		public string PlaybackEditPlaybackName
		{
			get { return playbackEditPlaybackName.Value;  }
			set { playbackEditPlaybackName.Value = value; }
		}

		public int PlaybackEditStepCount
		{
			get { return playbackEditStepCount.Value;  }
			set { playbackEditStepCount.Value = value; }
		}
		
		public float PlaybackEditCurrentStep
		{
			get { return playbackEditCurrentStep.Value;  }
			set { playbackEditCurrentStep.Value = value; }
		}

		[MenuAction("GetCueHandlesFromTo", typeof(Func<float, Handle, IEnumerable<Handle>>))]
		public IEnumerable<Handle> GetCueHandlesFromTo(float fromCueNumber, Handle toHandle) {
			// With no end handle, a nonzero start number gives a single cue from the playback in
			// edit; that element is null if the cue is not found.
			if (toHandle == null && fromCueNumber != 0) {
				return Enumerable.Repeat(GetPlaybackCueHandle(PlaybackEditHandle, fromCueNumber), 1);
			}
			// A start number of zero, a non-cue end handle or a cue without a playback id gives an
			// empty result.
			if ((toHandle is PlaybackCueHandle playbackHandle) &&
			     playbackHandle.PlaybackId != 0 && fromCueNumber != 0)
			{
				var fromHandle = GetPlaybackHandle(playbackHandle.PlaybackId, true, true);
				float toCueNumber = playbackHandle.Info.Cue.CueNumber;
				float minCueNumber = fromCueNumber;
				// The bounds are swapped so the range is ascending; from 5 to a handle on cue 2
				// selects cues 2 through 5.
				if(minCueNumber > toCueNumber) 
				{
					float tmp = minCueNumber;
					minCueNumber = toCueNumber;
					toCueNumber = tmp;
				}
				
				return fromHandle.Info.GetCuesByNumber(minCueNumber, toCueNumber).Select(info => CueController.GetHandleFromId(info.Id));
			}

			return Enumerable.Empty<Handle>();
		}
		
		public RecordStepActions PlaybackEditRecordAction
		{
			get { return playbackEditRecordAction.Value;  }
			set { playbackEditRecordAction.Value = value; }
		}
		
		public float PlaybackEditInsertBeforeStep
		{
			get { return playbackEditInsertBeforeStep.Value;  }
			set { playbackEditInsertBeforeStep.Value = value; }
		}

		[MenuAction("SelectPlaybackToAppend", typeof(ItemHandleHandler))]
		public void EnterPlaybackEdit(Handle handle)
		{
			// Exiting first means the previous edit is cleared even when the new handle is neither
			// a chase nor a cue list.
			ExitPlaybackEdit();
			if (handle is ChaseHandle)
			{
				EnterChaseEdit((ChaseHandle)handle);
			} else if (handle is CueListHandle) {
				EnterCueListEdit((CueListHandle)handle);
			}
		}
		
		public void EnterChaseEdit(PlaybackHandle chaseHandle)
		{
			// Missing info is logged as a warning and edit is not entered, leaving
			// PlaybackEditHandle null after the earlier exit.
			PlaybackStateInfo playbackInfo = GetPlaybackInfo(chaseHandle);
			if (playbackInfo == null || playbackInfo.PlaybackInfo == null) {
				ExceptionManager.LogException(new ObvolinException("Unable to get Playback info to enter edit"), TraceEventType.Warning);
				return;
			}

			var steps = new List<PlaybackCueInformation>(playbackInfo.Cues);
			PlaybackEditHandle = chaseHandle;
			PlaybackEditStepCount = steps.Count;
			// The current step starts at the next whole number after the highest cue, so with cues
			// 1, 2 and 3 recording goes to step 4.
			PlaybackEditCurrentStep = CalculateNextHighestIntegerStep(steps);
			CheckCurrentStepForRecordAction();
		}

		[MenuAction("PlaybackEdit.Exit", typeof(VoidHandler), TestVisible = true)]  
		public void ExitPlaybackEdit()
		{
			// The highlight is cleared before the handle is nulled, because clearing it needs the
			// handle.
			handleController.ClearHighlight(PlaybackEditHandle);
			
			PlaybackEditHandle = null;
		}

		[MenuAction("CreateChase", "Create Chase", TestVisible = true)]
		public void CreateChase(string group, int index)
		{
			// An occupied slot is skipped without error; only a vacant slot in a group that does
			// not accept chases throws.
			if (handleController.Vacant(@group, index)) {
				if (handleController.IsAllowedGroup<ChaseHandle>(group)) {
					AcwTransactionToken token = Session.CreateScriptToken();
					StoreChase(token, group, index);
				} else {
					throw new ObvolinExpertPanelException("Attempt to record a playback to an unsupported group " + group);
				}
			}
		}

		[MenuAction("DoesCueExist", "Does Cue Exist", TestVisible = true)]
		public bool DoesCueExist(Handle handle, float cueNumber) {
			return TryGetSteppedPlaybackCue(handle, cueNumber, out _);
		}

		[MenuAction("AppendOrInsertPlaybackStep", "Append Or Insert Playback Step")]
		public EventPropergation AppendPlaybackStep(Handle handle, float cueNumber) {
			// Only the playback in edit is handled; any other handle is returned as unhandled so
			// other handlers can take the event.
			if (handle != PlaybackEditHandle) return EventPropergation.UnHandled;
			return AppendOrInsertPlaybackCue(handle, cueNumber);
		}

		[MenuAction("AppendOrInsertPlaybackCue", "Append Or Insert Playback Cue")]
		public EventPropergation AppendOrInsertPlaybackCue(Handle handle, float cueNumber) {
			var handleSteppedPlaybackHandle = handle as SteppedPlaybackHandle;
			AcwTransactionToken token = Session.CreateScriptToken();

			if (handleSteppedPlaybackHandle != null)
			{
				AppendOrInsertPlaybackStep(token, handleSteppedPlaybackHandle, cueNumber);
				return EventPropergation.Handled;			// Stop the event in case this was triggered with a SoftKey label
			}

			return EventPropergation.UnHandled;
		}

		[MenuAction("AppendCue", "Append Cue", TestVisible = true)]
		public EventPropergation AppendCue(Handle handle)
		{
			var handleSteppedPlaybackHandle = handle as SteppedPlaybackHandle;
			// The info is refreshed before computing the next whole-number step, so the number
			// reflects the latest cues.
			UpdatePlaybackInfo(handleSteppedPlaybackHandle);
			AcwTransactionToken token = Session.CreateScriptToken();

			if (handleSteppedPlaybackHandle != null)
			{
				AppendOrInsertPlaybackStep(token, handleSteppedPlaybackHandle, CalculateNextHighestIntegerStep(handleSteppedPlaybackHandle.Info.Cues));
				return EventPropergation.Handled;			// Stop the event in case this was triggered with a SoftKey label
			}

			return EventPropergation.UnHandled;
		}
		public void AppendOrInsertPlaybackStep(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber)
		{
			// Cue numbers are compared exactly as floats, so an existing number throws a menu
			// error before any step is recorded.
			if (handle.Info != null && handle.Info.Cues.Any(cue => cue.CueNumber == cueNumber)) {
				throw new ObvolinMenuErrorReportException($"Can't append/insert step as Cue {cueNumber} already exists."); 
			}
			if (handle is ChaseHandle) 
			{
				AppendOrInsertChaseStep(token, (handle as ChaseHandle), cueNumber);
			}
			else if (handle is CueListHandle)
			{
				AppendOrInsertCueListStep(token, (handle as CueListHandle), cueNumber);
			}
			else
			{
				throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
			}
		}

		[MenuAction("InsertStepAfter", "Insert Step After")]
		public void InsertPlaybackCueAfterStep(Handle handle, float cueNumber) {
			if (handle is SteppedPlaybackHandle) {
				AcwTransactionToken token = Session.CreateScriptToken();
				InsertSteppedPlaybackCue(token, handle as SteppedPlaybackHandle, cueNumber, false);
			} else {
				throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
			}
		}

		[MenuAction("InsertStepBefore", "Insert Step Before")]
		public void InsertPlaybackCueBeforeStep(Handle handle, float cueNumber) {
			if (handle is SteppedPlaybackHandle) {
				AcwTransactionToken token = Session.CreateScriptToken();
				InsertSteppedPlaybackCue(token, handle as SteppedPlaybackHandle, cueNumber, true);
			} else {
				throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
			}
		}

		public void InsertSteppedPlaybackCue(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber,
			bool reverse) {
			// Missing info, a missing cue list or an unknown cue number returns without recording
			// anything.
			SteppedPlaybackStateInfo playbackInfo = handle.Info;
			if (playbackInfo == null) return;
			var    cues = playbackInfo.CueNumberMap;
			PlaybackCueInformation citInfo;

			if (playbackInfo.Cues == null || cues == null || !cues.TryGetValue(cueNumber, out citInfo)) return;

			// When the computed number equals an existing cue, AppendOrInsertPlaybackStep rejects
			// it as a duplicate.
			float newNumber = CalculateNewInsertStepNumer(citInfo.Id, playbackInfo.Cues, reverse);
			AppendOrInsertPlaybackStep(token, handle, newNumber);
		}

		[MenuAction("OverwritePlaybackStep", "Overwrite Playback Step")]
		public void ReplacePlaybackStep(Handle handle, float cueNumber, bool updateOnly) {
			AcwTransactionToken token = Session.CreateScriptToken();
			UpdatePlaybackStep(token, handle, cueNumber, true, updateOnly);
		}

		[MenuAction("MergePlaybackStep", "Merge Playback Step")]
		public void MergePlaybackStep(Handle handle, float cueNumber, bool updateOnly) {
			AcwTransactionToken token = Session.CreateScriptToken();
			UpdatePlaybackStep(token, handle, cueNumber, false, updateOnly);
		}

		private void UpdatePlaybackStep(AcwTransactionToken token, Handle handle, float cueNumber, bool replace,
			bool updateOnly) {
			if (handle is ChaseHandle) {
				UpdateChaseStep(token, handle as ChaseHandle, cueNumber, replace, updateOnly);
			} else if (handle is CueListHandle) {
				UpdateCueListCue(token, handle as CueListHandle, cueNumber, replace, updateOnly);
			} else {
				throw new ObvolinExpertPanelException("Don't know how to overwrite step for handle " + handle);
			}
		}
		private void RecordSteppedPlaybackUpdateMenuProperties(SteppedPlaybackHandle handle, int newCueId) {
			UpdatePlaybackInfo(handle);
			var playbackInfo = GetPlaybackInfo(handle);
			if (playbackInfo == null || playbackInfo.PlaybackInfo == null) {
				ExceptionManager.LogException(new ObvolinException("Unable to get Playback info after add step"), TraceEventType.Warning);
				return;
			}
			var steps = new List<PlaybackCueInformation>(playbackInfo.Cues);
			PlaybackEditStepCount = steps.Count;
			// The current step becomes the number that would follow the new cue, ready for the
			// next record; after the last cue it is the next whole number.
			PlaybackEditCurrentStep = CalculateNewInsertStepNumer(newCueId, steps, false);
		}

		/// <summary>
		/// Sorts the given list in place by cue number, then walks it to the cue with the given id,
		/// keeping the cue before it and, when not reverse, the cue after it.
		/// </summary>
		internal static float CalculateNewInsertStepNumer(int cueId, List<PlaybackCueInformation> cues,
			bool reverse) {
			PlaybackCueInformation afterCue  = null;
			PlaybackCueInformation beforeCue = null;
			PlaybackCueInformation citInfo   = null;
			float                  cueNumber = -1;
			cues.Sort(CompareCueNumbers);
			var enumerator = cues.GetEnumerator();
			while (enumerator.MoveNext()) {
				beforeCue = citInfo;
				citInfo   = enumerator.Current;
				if (citInfo.Id != cueId) continue;
				cueNumber = citInfo.CueNumber;
				// Reverse never reads the following cue, and the last cue has none, so afterCue
				// stays null in both cases.
				if (reverse || !enumerator.MoveNext()) {
					break;
				}
				afterCue = enumerator.Current;
				break;
			}

			float lowCueNumber;
			float highCueNumber;
			if (reverse) {
				// Inserting before the first cue uses 0 as the lower bound, so before cue 1 the
				// number comes out as 0.9.
				lowCueNumber  = beforeCue == null ? 0f : beforeCue.CueNumber;
				highCueNumber = cueNumber;
			} else {
				if (afterCue == null) {
					// Inserting after the last cue gives the next whole number, so after cues 1, 2
					// and 3 the result is 4.
					return CalculateNextHighestIntegerStep(cues);
				} else {
					lowCueNumber  = cueNumber;
					highCueNumber = afterCue.CueNumber;
				}
			}
			return CalculateInsertCueNumber(lowCueNumber, highCueNumber, reverse);
		}

		/// <summary>
		/// Picks a number strictly between the bounds with the fewest decimals the loop can find.
		/// Forward from 1 to 2 it tries 2 and then 1.1, returning 1.1; forward from 1 to 3 it
		/// returns 2; reverse from 1 to 2 it returns 1.9; forward from 1.5 to 2 it returns 1.6.
		/// </summary>
		internal static float CalculateInsertCueNumber(float lowCueNumber, float highCueNumber, bool reverse) {
			// Equal bounds leave no gap, so the bound itself is returned unchanged.
			if (lowCueNumber == highCueNumber) {
				return highCueNumber;
			}

			// The fraction of the bound being stepped from sets the starting decimal count: a
			// fraction of 0.5 gives a depth of about 0.301 and so one place, and 0.05 gives about
			// 1.301 and so two places.
			double fractionDepth = reverse
				? Math.Log10(highCueNumber - Math.Floor(highCueNumber)) * -1
				: Math.Log10(lowCueNumber - Math.Floor(lowCueNumber)) * -1;
			// Rounding to three places absorbs float error, so a fraction of 0.1 still gives a
			// depth of 1 and one decimal place.
			fractionDepth = Math.Round(fractionDepth, 3);
			int decimalPlaces = 0;
			     // Depths above 3, and the infinite depth from a zero fraction, leave
			     // decimalPlaces at 0.
			     if (fractionDepth > 0 && fractionDepth <= 1) decimalPlaces = 1;
			else if (fractionDepth > 1 && fractionDepth <= 2) decimalPlaces = 2;
			else if (fractionDepth > 2 && fractionDepth <= 3) decimalPlaces = 3;
			
			// A whole-number bound starts at zero decimals, so the first step tried is a full
			// unit.
			if (reverse && highCueNumber == Math.Floor(highCueNumber) || !reverse && lowCueNumber == Math.Floor(lowCueNumber)) {
				decimalPlaces = 0;
			}

			var number = reverse ? (float)lowCueNumber : (float)highCueNumber;
			// The first pass never passes the check because the number starts on the opposite
			// bound. Each later pass tries one more decimal place, up to three. The check undoes
			// the extra increment, so decimalPlaces ends as the decimal count used for rounding.
			for (; decimalPlaces < 4; decimalPlaces++) {
				if (!reverse && number < highCueNumber || reverse && number > lowCueNumber) {
					decimalPlaces--;
					break;
				}

				// The candidate steps one unit of the current decimal place away from the starting
				// bound and is rounded to five places to drop float noise.
				number =
					(float)Math.Round(
						reverse
							? (float)highCueNumber - 1f / (float)Math.Pow(10, decimalPlaces)
							: (float)lowCueNumber + 1f / (float)Math.Pow(10, decimalPlaces), 5);
			}

			// If no candidate fits within three decimals, the loop ends with decimalPlaces at 4
			// and the last candidate is returned rounded to four places.
			return (float)Math.Round(number, decimalPlaces);
		}

		static float CalculateNextHighestIntegerStep(IEnumerable<PlaybackCueInformation> cues) {
			// With no cues the first step is 1.
			if (!cues.Any()) return 1.0f;
			// Takes the floor of the highest cue number and adds 1, so 2.5 gives 3 and 3 gives 4.
			return (float)Math.Floor((float)cues.OrderBy(cue => cue.CueNumber).Last().CueNumber) + 1.0f;
		}

		#endregion
	}
}
