/*
 * Manages playback handles for the controller: a lazily built cache of live playbacks, menu
 * actions that select, test, play, store and convert handles, and lock-free activation events.
 * EditHandle and EditHandles are two linked menu properties: a change to either, unless authored
 * by synchronisation, rewrites the other, so a single edit handle and its one-item list stay in
 * step. Cue handles are turned into command text such as "4.5 THRO 4.6 PLAYBACK 12", with
 * "PLAYBACK n" added when the cues' playback is not the one being edited. Quick build depends on
 * call order: StartQuickBuildCue resets the sources and records quickBuildCueId, AddQuickBuildCue
 * toggles source ids, and QuickBuildCue converts those sources into the recorded playback.
 * OnPlaybackActivated clears the live-playback cache so the next read rebuilds it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Weltezo.Branolia.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
#endregion
namespace Weltezo.Titan.Controllers
{
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
	{
		#region Methods
		
		/// <summary>
		/// Returns the shared cached list itself, rebuilding it only while the cache is null; if
		/// the rebuild throws, the cache stays null and null is returned.
		/// </summary>
		public List<PlaybackHandle> GetAllLivePlaybackHandles()
		{
			if (livePlaybacks == null)
			{
				LivePlaybackCacheUpdate();
			}

			return livePlaybacks;
		}
		/// <summary>
		/// Clearing to null is the only way to force a rebuild; OnPlaybackActivated calls this.
		/// </summary>
		private void InvalidateLivePlaybackCache()
		{
			this.livePlaybacks = null;
		}
		/// <summary>
		/// Maps every live playback through GetPlaybackHandle; any exception is logged and
		/// swallowed, leaving the cache unchanged.
		/// </summary>
		private void LivePlaybackCacheUpdate()
		{
			try
			{
				this.livePlaybacks = LivePlayback.LivePlaybacks
					.Select(i => GetPlaybackHandle(i))
					.ToList();
			}
			catch (Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}

		[MenuAction("HighlightPlaybackHandles", typeof(VoidHandler))]
		public void HighlightPlaybackHandles()
		{
			// Walks GetAllPlaybackHandles rather than the live-playback cache above.
			foreach (PlaybackHandle handle in GetAllPlaybackHandles())
			{
				handleController.HighlightHandle(handle);
			}
		}

		[MenuAction("IsCueHandle", typeof(PlaybackController.HandleTestHandler))]
		public bool IsCueHandle(Handle handle)
		{
			return (handle is MemoryHandle);
		}

		[MenuAction("IsSteppedPlaybackHandle", typeof(PlaybackController.HandleTestHandler))]
		public bool IsSteppedPlaybackHandle(Handle handle)
		{
			return (handle is SteppedPlaybackHandle);
		}

		[MenuAction("IsUnknownPlaybackHandle", typeof(PlaybackController.HandleTestHandler))]
		public bool IsUnknownPlaybackHandle(Handle handle)
		{
			return (handle is UnknownPlaybackHandle);
		}

		[MenuAction("Select.Process", typeof(GroupItemSelectHandler))]
		public void PlaybackHandleSelect(string group, int playbackId)
		{
			// A second lookup of the same slot checks for a group handle; if neither type matches,
			// the Empty event carries a HandleReference built from the group and index so
			// listeners still know which slot was chosen.
			PlaybackHandle thisPlaybackHandle = handleController.GetHandle(group, playbackId) as PlaybackHandle;

			if (thisPlaybackHandle == null)
			{
				GroupHandle groupHandle = handleController.GetHandle(group, playbackId) as GroupHandle;
				if (groupHandle == null)
				{
					Provider.FireEvent("Playbacks.Select.Empty", new ActionParameter("PlaybackHandle", new HandleReference(handleController.Group(group), playbackId)));
				}
				else
				{
					Provider.FireEvent("Playbacks.Select.Group", new ActionParameter("PlaybackHandle", groupHandle));
				}
			}
			else
			{
				// EditHandle is set before any event fires; a playback handle matching none of the
				// types below still becomes the edit handle but raises no event.
				EditHandle = thisPlaybackHandle;
				if (thisPlaybackHandle is MemoryHandle)
				{
					Provider.FireEvent("Playbacks.Select.Cue", new ActionParameter("PlaybackHandle", thisPlaybackHandle));
				}
				else if (thisPlaybackHandle is ChaseHandle)
				{
					Provider.FireEvent("Playbacks.Select.Chase", new ActionParameter("PlaybackHandle", thisPlaybackHandle));
				}
				else if (thisPlaybackHandle is CueListHandle)
				{
					Provider.FireEvent("Playbacks.Select.CueList", new ActionParameter("PlaybackHandle", thisPlaybackHandle));
				}
				else if (thisPlaybackHandle is ChaseUnfoldHandle)
				{
					Provider.FireEvent("Playbacks.Select.UnfoldedChaseCue", new ActionParameter("PlaybackHandle", thisPlaybackHandle));
				}
				else if(thisPlaybackHandle is CueListUnfoldHandle)
				{
					Provider.FireEvent("Playbacks.Select.UnfoldedCueListCue", new ActionParameter("PlaybackHandle", thisPlaybackHandle));
				}
			}
		}

		[MenuAction("Select.EditHandle", typeof(ItemHandleHandler))]

		public void SetPlaybackEditHandle(Handle handle)
		{
			// Only one PlaybackHandle is set as the Edit objective at a time.

			if (handle is PlaybackHandle)
			{
				// Handles that are not PlaybackHandles are ignored, so the current edit handle is
				// kept.
				EditHandle = handle as PlaybackHandle;
			}
		}

		public PlaybackHandle EditHandle
		{
			get
			{
				// Reads and writes go through the editHandle menu property; its changes are
				// handled by EditHandle_ValueChanged below.
				return editHandle.Value;
			}
			set
			{
				editHandle.Value = value;
			}
		}

		[MenuPropertyChanged("EditHandle")]
		protected void EditHandle_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs parameterChange = args as ActionParameterChangedEventArgs;

			if ((parameterChange != null))
			{
				// The old handle's highlight is cleared for every change, including synchronised
				// ones.
				handleController.ClearHighlight(parameterChange.OldValue as Handle);

				// Only non-synchronisation changes propagate: the edit handle becomes a one-item
				// EditHandles sequence and the playback options are refilled for it.
				if (parameterChange.Author.AuthorType != MenuPropertyAuthorTypes.Synchronisation)
				{
					Handle newHandle = parameterChange.NewValue as Handle;
					// A null edit handle makes EditHandles null rather than empty, which
					// EditHandlesContainsDummy treats as containing a dummy.
					editHandles.SetValue(newHandle == null ? null : newHandle.ToEnumerable(), MenuPropertyAuthorCredentials.Owner);
					FillPlaybackOptions(newHandle);
				}
			}
		}

		public IEnumerable<Handle> EditHandles
		{
			get
			{
				return editHandles.Value;
			}
			set
			{
				editHandles.Value = value;
			}
		}

		[MenuPropertyChanged("EditHandles")]
		protected void EditHandles_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs parameterChange = args as ActionParameterChangedEventArgs;

			if (parameterChange != null)
			{
				// Context info is updated for every change, even synchronised ones, before the
				// author check.
				handleController.SetContextInfo(parameterChange.NewValue as IEnumerable<Handle>);

				if (parameterChange.Author.AuthorType != MenuPropertyAuthorTypes.Synchronisation)
				{
					PlaybackHandle handpb = null;
					if (parameterChange.NewValue != null)
					{
						// The first PlaybackHandle in the sequence becomes EditHandle; if none is
						// a PlaybackHandle, EditHandle becomes null.
						handpb = (PlaybackHandle)((IEnumerable<Handle>)parameterChange.NewValue).FirstOrDefault(h => h is PlaybackHandle);

						SetEditHandlesPlaybackEditCurrentStep(parameterChange.NewValue as IEnumerable<Handle>);
					}
					// A null sequence also clears EditHandle, since handpb stays null.
					editHandle.SetValue(handpb, MenuPropertyAuthorCredentials.Owner);
				}
			}
		}

		private void SetEditHandlesPlaybackEditCurrentStep(IEnumerable<Handle> editHandles)
		{
			// Collects cue numbers in selection order and uses the last one; selecting cues 3 then
			// 1.5 sets the current step to 1.5. A selection with no Info-bearing cue handles
			// leaves the step unchanged.
			var steps = editHandles
				.Where(handle => ((handle is PlaybackCueHandle) && (((PlaybackCueHandle)handle).Info != null)))
				.Select(handle => ((PlaybackCueHandle)handle).Info.Cue.CueNumber)
				.ToList();

			if (steps.Count > 0) 
			{
				PlaybackEditCurrentStep = steps.LastOrDefault();
			}
		}

		[MenuAction("EditHandles.ContainsDummy", typeof(PlaybackController.TestHandler))]
		public bool EditHandlesContainsDummy()
		{
			// An empty or null selection counts as a dummy; otherwise the result is true when any
			// cue handle has CueId 0, the placeholder slot.
			if (EditHandles == null || !EditHandles.Any())
			{
				return true;
			}
			else
			{
				return EditHandles.Where(handle => handle is PlaybackCueHandle).Any(handle => ((PlaybackCueHandle)handle).CueId == 0);
			}
		}

		[MenuAction("GetPlaybackCueHandlesAsCommand", typeof(Func<IEnumerable<Handle>, string>))]
		public String GetPlaybackCueHandlesAsCommand(IEnumerable<Handle> handles)
		{
				// Only PlaybackCueHandles are kept; a sequence with none falls through to the
				// empty string.
				var foundHandle = handles.SelectNotNull(handle => handle as PlaybackCueHandle).ToList();

				if (foundHandle != null && foundHandle.Count > 0)
				{
					if (foundHandle.Count() == 1)
					{
						PlaybackCueHandle foundCue = foundHandle.FirstOrDefault();

						// A single handle without Info and with CueId 0 is the placeholder slot;
						// any other single handle without Info gives an empty string.
						if(foundCue.Info == null && foundCue.CueId == 0 ) 
						{
							// When you create a new stepped playback, this
							// is a placeholder in the stepped playback for 
							// where you can place the next step.

							PlaybackHandle newStepHandle = this.GetPlaybackHandle(foundCue.PlaybackId);
	
							// If the placeholder's playback cannot be found, the method returns
							// the empty string.
							if(newStepHandle != null) 
							{
								// Note that we use the the playback number rather than the new sequence
								// number of the playback as this is the user referable number.

								float newCueNumber = this.GetNextStepHint(newStepHandle);
	
								// For a playback other than the one being edited, the
								// PlaybackAppended property is set and its user number is added; a
								// hint of 5 on playback 12 gives "5 PLAYBACK 12", otherwise just
								// "5".
								if(newStepHandle != PlaybackEditHandle)
								{
									Provider.SetProperty( "Expert.SteppedPlayback.RecordUpdateStep.Base.PlaybackAppended", true);

									return newCueNumber + " PLAYBACK " + newStepHandle.Info.PlaybackInfo.UserNumber;
								}
								
								return newCueNumber.ToString();
							}
						}
						else if(foundCue.Info != null)
						{
							// A single cue with Info gives its own cue number, such as "2.5".
							return foundHandle.FirstOrDefault().Info.Cue.CueNumber.ToString();
						}
					}
					else
					{
						// This will be something like: 1 THRO 2
						// It could also be something like: 4.5   THRO 4.6
				
						foundHandle = foundHandle.OrderBy(cueHandle => cueHandle.Info.Cue.CueNumber).ToList();

						// After sorting, first and last give the range whatever order the cues
						// were selected in; cues 4.6 and 4.5 give "4.5 THRO 4.6".
						float firstCue = foundHandle.FirstOrDefault().Info.Cue.CueNumber;
						float lastCue = foundHandle.LastOrDefault().Info.Cue.CueNumber;

						// The playback is taken from the lowest-numbered cue.
						PlaybackHandle playbackHandle = this.GetPlaybackHandle(foundHandle.FirstOrDefault().PlaybackId);

						if (playbackHandle != null) 
						{
							float newCueNumber = this.GetNextStepHint(playbackHandle);

							if(playbackHandle != PlaybackEditHandle)
							{
								Provider.SetProperty( "Expert.SteppedPlayback.RecordUpdateStep.Base.PlaybackAppended", true);
								return firstCue +  " THRO " + lastCue + " PLAYBACK " + playbackHandle.Info.PlaybackInfo.UserNumber;
							}

							return firstCue +  " THRO " + lastCue;
						}
					}
				}

			// Reached when there are no cue handles, when a single handle lacks Info with a
			// non-zero CueId, or when the playback lookup fails.
			return String.Empty;
		}

		[MenuAction("StoreCue", "Record Cue", false, TestVisible = true)]
		public void StoreCue(string group, int index, bool updateOnly)
		{
			// Each call makes its own script token and addresses the target slot by group and
			// index.
			BranoliaTransactionToken token = Session.CreateScriptToken();
			StorePlaybackCue(token, new HandleReference(handleController.Group(group), index), updateOnly);
		}

		/// <summary>
		/// Any record mode other than Fixture or Stage gets a zero mask.
		/// </summary>
		private BranoliaRecordMask GetIncludeAllMaskForRecordMode()
		{
			// Only the Fixture and Stage record modes use the record mask.

			if (RecordMode != RecordCueMode.RecordCueModeFixture && RecordMode != RecordCueMode.RecordCueModeStage)
			{
				return 0;
			}

			return recordMask.BranoliaAttributeMask;
		}
		
		[MenuAction("MergePlaybackCueIfMatched", "Merge Playback Cue", false)]
		public void MergePlaybackCueIfMatched(Handle handle, Handle testHandle, bool updateOnly)
		{
			BranoliaTransactionToken token = Session.CreateScriptToken();
			// Merges only when handle is non-null and equal to testHandle; otherwise stores a new
			// cue into testHandle.
			if (handle != null && HandleComparer.HandlesAreEqual(handle, testHandle))
			{
				MergePlaybackCue(handle, updateOnly);
			}
			else
			{
				StorePlaybackCue(token, testHandle, updateOnly);
			}
		}

		[MenuAction("QuickBuild", "Start Quick Build", false)]
		public void StartQuickBuildCue(Handle handle)
		{
			BranoliaTransactionToken token = Session.CreateScriptToken();
			// Clears earlier sources, stores an empty Cue playback, claims the slot with a
			// MemoryHandle for it, then reads the handle back from handleController to make it
			// PlaybackEditHandle.
			sourceQuickBuildPlaybacks.Clear();
			int playbackId = TitanCueLibrary.StoreEmptyPlayback(token, BranoliaPlaybackType.Cue, Session.ClientId);
			ClaimHandle(token, new MemoryHandle(handleController.Group(handle.Group), handle.Index, playbackId));
			PlaybackHandle playbackHandle = handleController.GetHandle(handle.Group, handle.Index) as PlaybackHandle;
			PlaybackEditHandle = playbackHandle;

			// Remembered so QuickBuildCue knows which playback to build into.
			quickBuildCueId = playbackId;
		}

		[MenuAction("ReplacePlaybackQuickBuild", typeof(ItemHandleHandler))]
		public void ReplaceQuickBuildCue(Handle handle)
		{
			// The direct cast throws InvalidCastException for handles that are not
			// PlaybackHandles.
			this.EditHandle = (PlaybackHandle)handle;
			PlaybackEditHandle = EditHandle;
		}

		[MenuAction("AddQuickBuildCue", typeof(HandleRangeHandler))]
		public void AddQuickBuildCue(IEnumerable<Handle> handles)
		{
			foreach (Handle item in handles)
			{
				// Memory and palette ids share one list; any other handle type contributes id 0.
				int playbackId = 0;
				MemoryHandle testHandle = item as MemoryHandle;
				if (testHandle != null)
				{
					playbackId = testHandle.PlaybackId;
				}
				PaletteHandle palHandle = item as PaletteHandle;
				if (palHandle != null)
				{
					playbackId = palHandle.PaletteId;
				}

				// Toggles membership: adding the same id twice removes it again and clears its
				// highlight.
				if (!sourceQuickBuildPlaybacks.Contains(playbackId))
				{
					sourceQuickBuildPlaybacks.Add(playbackId);
					handleController.HighlightHandle(item);
				}
				else
				{
					sourceQuickBuildPlaybacks.Remove(playbackId);
					handleController.ClearHighlight(item);
				}
			}
		}

		[MenuAction("QuickBuildCue", "Quick Build Cue", false)]
		public void QuickBuildCue()
		{
			BranoliaTransactionToken token;
			token = Session.CreateToken();
			// Fixture order comes from the pattern-filtered selection, with each fixture's X and Y
			// order recorded as its location.
			List<FixtureLocation> locations = FixtureSelection.ContextSelection.PatternFilteredSelection.GetHandleOrder().Select(item => new FixtureLocation
			{
				Id = item.Handle.FixtureId,
				XPosition = item.OrderX,
				YPosition = item.OrderY
			}).ToList();

			// Converts the collected sources into the playback recorded by StartQuickBuildCue
			// using the current programmers.
			TitanCueLibrary.ConvertPlayback(token, Programmers.CurrentProgrammerIds, sourceQuickBuildPlaybacks, quickBuildCueId, locations, "", BranoliaPlaybackType.Cue, Session.ClientId);
		}

		[MenuAction("ConvertToList", "Convert To List", false)]
		public Handle ConvertToCueList(Handle handle)
		{
			// Only memory handles are converted; anything else returns null.
			if (handle is MemoryHandle)
			{
				BranoliaTransactionToken token = Session.CreateScriptToken();
				Handle newHandle = handleController.MutateHandle(token, handle, typeof(CueListHandle));

				return newHandle;
			}

			return null;
		}

		/// <summary>
		/// Casts the source to MemoryHandle (throwing for other types), mutates its playback, and
		/// returns a new handle at the same group, page and index with the returned playback id.
		/// </summary>
		public Handle MutateHandle(BranoliaTransactionToken token, Handle sourceHandle, Type targetType)
		{
			MemoryHandle mem = (MemoryHandle)sourceHandle;
			if (targetType == typeof(CueListHandle))
			{
				int playbackId = TitanCueLibrary.MutatePlayback(token, mem.PlaybackId, BranoliaPlaybackType.CueList, Session.ClientId);

				return new CueListHandle(mem.Group, mem.Page, mem.Index, playbackId);
			}
			else if (targetType == typeof(ChaseHandle))
			{
				int playbackId = TitanCueLibrary.MutatePlayback(token, mem.PlaybackId, BranoliaPlaybackType.Chase, Session.ClientId);

				return new ChaseHandle(mem.Group, mem.Page, mem.Index, playbackId);
			}
			else
			{
				// Only cue-list and chase targets are handled.
				throw new ArgumentException("Target Type not implemented");
			}
		}

		[MenuAction("ConvertToChase", "Convert To Chase", false)]
		public Handle ConvertToChase(Handle handle)
		{
			if (handle is MemoryHandle)
			{
				BranoliaTransactionToken token = Session.CreateScriptToken();
				Handle newHandle = handleController.MutateHandle(token, handle, typeof(ChaseHandle));

				return newHandle;
			}

			return null;
		}

		[MenuAction("IfDummyCueSelectPlayback", typeof(Func<IEnumerable<Handle>, bool>))]
		public bool IfDummyCueSelectPlayback(IEnumerable<Handle> handles)
		{
			if (handles != null)
			{
				// Only the first handle is checked; a placeholder cue opens its playback for
				// editing and returns true even if that playback is not found.
				PlaybackCueHandle handle = handles.FirstOrDefault() as PlaybackCueHandle;
				if (handle != null && handle.CueId == 0)
				{
					Handle playbackHandle = this.GetHandleFromId(handle.PlaybackId);
					if (playbackHandle != null)
					{
						this.EnterPlaybackEdit(playbackHandle);
					}
					return true;
				}
			}
			return false;
		}

		[MenuAction("PlayCue", typeof(GroupItemLevelAdjustHandler))]
		public void PlayPlayback(string group, int playbackIndex, LevelAdjust level, float accuracy)
		{
			// A slot that does not hold a playback handle resolves to null, which the other
			// overload ignores.
			PlaybackHandle handle = handleController.GetHandle(group, playbackIndex) as PlaybackHandle;
			PlayPlayback(handle, level, accuracy);
		}

		[MenuAction("PlayPlayback", typeof(HandleLevelAccuracyHandler))]
		public void PlayPlayback(Handle handle, LevelAdjust level, float accuracy)
		{
			PlaybackHandle playbackHandle = handle as PlaybackHandle;
			if (playbackHandle != null)
			{
				// Until matched, each call asks TitanCueLibrary whether the level and last level
				// match the playback within accuracy on ABOutputStream; unmatched calls change
				// nothing.
				if (!playbackHandle.IsMatched)
				{
					playbackHandle.IsMatched = TitanCueLibrary.IsPlaybackLevelMatched(playbackHandle.PlaybackId, level.Level, level.LastLevel, accuracy, Programmers.ABOutputStream);
				}

				if (playbackHandle.IsMatched)
				{
					if (handle is CueListHandle)
					{
						// As you can set CueLists to third-state levels,
						// we don't want to switch the Playback off when it
						// gets to zero.

						this.PlayCueList(handle, level);
					}
					else
					{
						// Regular PlaybackCues keep playing while the level
						// changes; only killing the playback restarts it.

						float currentLevel = LoadAndSetPlaybackLevel(playbackHandle, level, true);

						// Only non-cue-list playbacks are killed when the resulting level is
						// exactly zero.
						if (currentLevel == 0)
						{
							KillPlayback(handle);
						}
					}
				}
			}
		}

		[MenuAction("FirePlaybackAtLevel", null, true)]
		public void FirePlaybackAtLevel(Handle handle, LevelAdjust level, bool alwaysRefire)
		{
			if (handle != null)
			{
				// Level zero always kills; with alwaysRefire a cue list is killed first so
				// LoadPlayback starts it again before the level is applied.
				if (level.Level == 0)
				{
					KillPlayback(handle);
				}
				else
				{
					if (alwaysRefire)
					{
						if (handle is CueListHandle)
						{
							KillPlayback(handle);
						}
					}

					LoadPlayback(handle, alwaysRefire);
					SetPlaybackLevel(handle, level);
				}
			}
		}

		[MenuAction("ForceLevelMatch", typeof(Action<string, int, bool>))]
		public void ForceLevelMatch(string group, int index, bool isMatched)
		{
			PlaybackHandle handle = handleController.GetHandle(group, index) as PlaybackHandle;
			if (handle != null)
			{
				// Sets the match flag directly, bypassing the level test in PlayPlayback.
				handle.IsMatched = isMatched;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Lock-free add and remove: read the current delegate, combine or remove, then
		/// CompareExchange, retrying if another thread changed asv in between.
		/// </summary>
		public event EventHandler<PlaybackHandleEventArgs> PlaybackActivated
		{
			add
			{
				EventHandler<PlaybackHandleEventArgs> original;
				do
				{
					original = asv;
				}
				while (Interlocked.CompareExchange(ref asv, (EventHandler<PlaybackHandleEventArgs>)Delegate.Combine(original, value), original) != original);
			}
			remove
			{
				EventHandler<PlaybackHandleEventArgs> original;
				do
				{
					original = asv;
				}
				while (Interlocked.CompareExchange(ref asv, (EventHandler<PlaybackHandleEventArgs>)Delegate.Remove(original, value), original) != original);
			}
		}

		/// <summary>
		/// Same compare-and-swap pattern as PlaybackActivated, applied to asw.
		/// </summary>
		public event EventHandler<PlaybackHandleEventArgs> PlaybackDeactivated
		{
			add
			{
				EventHandler<PlaybackHandleEventArgs> original;
				do
				{
					original = asw;
				}
				while (Interlocked.CompareExchange(ref asw, (EventHandler<PlaybackHandleEventArgs>)Delegate.Combine(original, value), original) != original);
			}
			remove
			{
				EventHandler<PlaybackHandleEventArgs> original;
				do
				{
					original = asw;
				}
				while (Interlocked.CompareExchange(ref asw, (EventHandler<PlaybackHandleEventArgs>)Delegate.Remove(original, value), original) != original);
			}
		}

		internal void OnPlaybackActivated(PlaybackHandle handle, bool localClient)
		{
			try
			{
				// The cache is cleared first so handlers reading live playbacks get a rebuilt
				// list.
				InvalidateLivePlaybackCache();

				if (localClient)
				{
					// The menu event is raised only for the local client; subscribers to
					// PlaybackActivated are called for every activation, and any exception is
					// logged.
					Provider.BeginFireEvent("Playbacks.PlaybackActivated", new ActionParameter("PlaybackHandle", handle));
				}

				// Fire events

				if (asv != null)
				{
					asv(this, new PlaybackHandleEventArgs(handle));
				}
			}
			catch (Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}


		#endregion
	}
}
