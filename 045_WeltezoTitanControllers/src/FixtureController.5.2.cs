/*
 * Maps the generic Handle-based operations (notes, legend, icon, halo, user numbers, info
 * registration) onto fixture ids, mostly by casting each Handle to FixtureHandle and working with
 * that fixture id. Reads come from the FixtureStateInfo items that the InfoController base keeps
 * per fixture id. When an item is missing, reads fall back to an empty string, 0 or
 * AcwColour.Empty. Writes carry an AcwTransactionToken to TitanFixtures or Patch. When info items
 * are added or removed, the id is added to or removed from a shared notification filter under
 * controlsChangedFilterLock, and a resubscription is scheduled. Live video streams are also
 * started or stopped for matching fixtures. UpdateInfoItemMarshalled refetches a fixture and drops
 * the cached item if the server reports that the fixture no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Data.System;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Reactive;
using Weltezo.General.Utilities.Threading;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
	public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
	{
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
		}

		/// <summary>
		/// Read from the provider property "Global.FixtureHandleGroups" on every access, so
		/// IsAllowedGroup always sees the current setting.
		/// </summary>
		string AllowedHandleGroups
		{
			get
			{
				return Provider.GetPropertyString("Global.FixtureHandleGroups");
			}
		}

		public bool IsAllowedGroup(Handle handle, string group)
		{
			// The group is allowed when it appears in the list produced by splitting the property
			// with SplitStringList.
			return ActionParameter.SplitStringList(AllowedHandleGroups, true).Contains(group);
		}

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
			// Handles given to these methods must be FixtureHandle instances, because the direct
			// cast throws InvalidCastException for any other type. IsUserNumberFree, by contrast,
			// uses "as" and tolerates other handle types.
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			TitanFixtures.SetFixtureNotes(token, fixtureHandle.FixtureId, newNotes);
		}

		public string GetNotes(Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			// Goes through GetFixtureInfo, which uses its own fixed options rather than
			// InfoOptions, so this returns whatever cached state that lookup yields.
			FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
			if (fixtureInfo != null && fixtureInfo.FixtureInfo != null) {
				return fixtureInfo.FixtureInfo.Notes;
			}
			return string.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			TitanFixtures.SetFixtureLegend(token, fixtureHandle.FixtureId, newLegend);
		}

		public string GetLegend(Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
			if (fixtureInfo != null && fixtureInfo.FixtureInfo != null) {
				return fixtureInfo.FixtureInfo.Legend;
			}
			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			TitanFixtures.SetFixtureIcon(token, fixtureHandle.FixtureId, iconId);
		}

		public int GetIconId(Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
			if (fixtureInfo != null && fixtureInfo.FixtureInfo != null) {
				return fixtureInfo.FixtureInfo.IconId;
			}
			return 0;
		}

		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			TitanFixtures.SetFixtureHalo(token, fixtureHandle.FixtureId, newHalo);
		}

		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
			// Needs FixtureModelModeInfo as well as FixtureInfo. The type colour is looked up by
			// manufacturer and model joined with one space, and AcwColour.Empty is used as the
			// type colour when Patch is null.
			if (fixtureInfo != null && fixtureInfo.FixtureInfo != null && fixtureInfo.FixtureModelModeInfo != null) {
				return haloView.GetDisplayHalo(fixtureInfo.FixtureInfo.Halo, Patch != null ? Patch.GetFixtureTypeColour(string.Format("{0} {1}", fixtureInfo.Manufacturer, fixtureInfo.Model)) : AcwColour.Empty);
			}
			return AcwColour.Empty;
		}

		public GetInfoOptions InfoOptions
		{
			get;
			set;
		}

		public StateInfo GetInfo(Handle handle)
		{
			// Uses the InfoOptions property, which is the enum's zero value until someone sets it.
			return GetInfo(handle, InfoOptions);
		}

		public StateInfo GetInfo(Handle handle, GetInfoOptions options)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			return GetInfoItem(fixtureHandle.FixtureId, options);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			// Interest is registered against the fixture id, the key the base controller uses for
			// its info items.
			base.RegisterInfoClient(client, fixtureHandle.FixtureId);
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			base.DeRegisterInfoClient(client, fixtureHandle.FixtureId);
		}

		public AcwUserNumber GetUserNumber(Handle handle)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			return GetUserNumberFromFixtureId(fixtureHandle.FixtureId);
		}

		public AcwUserNumber GetUserNumberFromFixtureId(int fixtureId)
		{
			FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureId);
			if (fixtureInfo != null && fixtureInfo.FixtureInfo != null) {
				return fixtureInfo.FixtureInfo.UserNumber;
			}
			// A fixture with no cached info reports user number 0, relying on AcwUserNumber's
			// implicit conversion from int.
			return 0;
		}

		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			// Without TitanFixtures nothing can be checked, so the number is reported as taken.
			if (TitanFixtures != null) {
				FixtureHandle fixtureHandle = handle as FixtureHandle;
				if (fixtureHandle != null) {
					FixtureStateInfo info = fixtureHandle.Info;
					// A handle's own current number counts as free, so reapplying an unchanged
					// number to the same fixture is accepted even though the number exists.
					if (info != null && info.FixtureInfo != null && info.FixtureInfo.UserNumber == userNumber) {
						return true;
					}
				}
				return !TitanFixtures.DoesUserNumberExist(userNumber);
			}
			return false;
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			return TitanFixtures.GetNextAvailableFixtureNumber(start);
		}

		public bool CanSetUserNumber
		{
			get
			{
				return true;
			}
		}

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			FixtureHandle fixtureHandle = (FixtureHandle)handle;
			Patch.SetFixtureUserNumber(token, fixtureHandle.FixtureId, userNumber);
		}

		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			// The whole id-to-number dictionary is applied in one TitanFixtures call, keyed by
			// fixture id.
			TitanFixtures.SetFixtureUserNumbers(token, idToUserNumber);
		}

		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			Dictionary<int, AcwUserNumber> dictionary = new Dictionary<int, AcwUserNumber>();
			// Each handle is resolved through GetInfo with the current InfoOptions. Handles
			// without info are skipped, and repeated fixtures simply overwrite their own key.
			foreach (FixtureStateInfo item in from h in handles
				select (FixtureStateInfo)GetInfo(h)) {
				if (item != null && item.FixtureInfo != null) {
					dictionary[item.FixtureInfo.Id] = item.FixtureInfo.UserNumber;
				}
			}
			return dictionary;
		}

		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			// This projection stays lazy and is enumerated inside TitanFixtures. The ignore set,
			// by contrast, is built immediately.
			IEnumerable<int> fixtureIds = from h in handles
				select ((FixtureHandle)h).FixtureId;
			HashSet<int> fixturesToIgnore = new HashSet<int>(from h in handlesToIgnore
				select ((FixtureHandle)h).FixtureId);

			// start is passed by reference, so the caller gets back the position reached and can
			// continue numbering from there in a later call.
			return TitanFixtures.GetSequentialUserNumberMapping(fixtureIds, fixturesToIgnore, ref start, first);
		}

		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			// Drops null entries, and drops handles in the "Unassigned" group unless
			// includeUnassignedHandles is true.
			return from handle in TitanIdToHandleMap.AllHandles
				where handle != null && (handle.Group != "Unassigned" || includeUnassignedHandles != false)
				select handle;
		}

		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			// Resolves through Patch and returns null when no fixture has that user number.
			FixtureInformation fixtureByUserNumber = Patch.GetFixtureByUserNumber(userNumber);
			if (fixtureByUserNumber != null) {
				return GetFixtureHandle(fixtureByUserNumber.Id);
			}
			return null;
		}

		public Handle GetHandleFromId(int id)
		{
			return GetFixtureHandle(id);
		}

		/// <summary>
		/// Expands each fixture into the ids of its cells whose user numbers fall inside
		/// fixtureRange, sorted by user number, keeping the input fixture order. Fixtures without
		/// info are skipped. A fixture with no cells contributes its own id only when
		/// retainNoCellMasters is set.
		/// </summary>
		public IEnumerable<int> GetFixtureSubfixtures(IEnumerable<FixtureHandle> fixtureHandles, FixtureRange<int> fixtureRange, bool retainNoCellMasters)
		{
			List<int> list = new List<int>();
			foreach (FixtureHandle fixtureHandle in fixtureHandles) {
				FixtureStateInfo info = GetFixtureInfo(fixtureHandle.FixtureId);
				if (info != null && info.FixtureInfo != null) {
					List<int> list2 = new List<int>();
					var source = from cellId in info.FixtureInfo.Cells.Keys
						select new {
							Id = cellId,
							UserNumber = GetUserNumberFromFixtureId(cellId)
						};

					foreach (var item in 
						from c in source
						where FixtureRange<int>.ContainsUserNumber(fixtureRange, c.UserNumber)
						orderby c.UserNumber
						select c) {
						list2.Add(item.Id);
					}
					if (info.FixtureInfo.Cells.Count == 0) {
						if (retainNoCellMasters) {
							list2.Add(fixtureHandle.FixtureId);
						}
					}
					// A descending range flips the order per fixture. For example, if the matching
					// cells sort as ids 7, 8 and 9 and StartIndex exceeds EndIndex, this fixture
					// contributes 9, 8, 7.
					if (fixtureRange.StartIndex > fixtureRange.EndIndex) {
						list2.Reverse();
					}
					list.AddRange(list2);
				}
			}
			return list;
		}

		/// <summary>
		/// Works like the range overload, but each cell is selected when element [1] of its user
		/// number is in cellUserNumbers, and the result is never reversed.
		/// </summary>
		public IEnumerable<int> GetFixtureSubfixtures(IEnumerable<FixtureHandle> fixtureHandles, HashSet<int> cellUserNumbers, bool retainNoCellMasters)
		{
			List<int> list = new List<int>();
			foreach (FixtureHandle fixtureHandle in fixtureHandles) {
				FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
				if (fixtureInfo != null && fixtureInfo.FixtureInfo != null) {
					List<int> list2 = new List<int>();
					var source = from cellId in fixtureInfo.FixtureInfo.Cells.Keys
						select new {
							Id = cellId,
							UserNumber = GetUserNumberFromFixtureId(cellId)
						};

					foreach (var item in 
						from c in source
						where c.UserNumber.Length >= 1 && cellUserNumbers.Contains(c.UserNumber[1])
						orderby c.UserNumber
						select c) {
						list2.Add(item.Id);
					}
					if (fixtureInfo.FixtureInfo.Cells.Count == 0) {
						if (retainNoCellMasters) {
							list2.Add(fixtureHandle.FixtureId);
						}
					}
					list.AddRange(list2);
				}
			}
			return list;
		}

		protected override bool PollRequired
		{
			get
			{
				return false;
			}
		}

		public FixtureStateInfo GetFixtureInfo(int fixtureId)
		{
			// Plain lookups use these two flags instead of InfoOptions, so their behaviour does
			// not depend on what a caller set there.
			return GetFixtureInfo(fixtureId, GetInfoOptions.IgnoreForceAsyncUpdate | GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
		}

		public FixtureStateInfo GetFixtureInfo(int fixtureId, GetInfoOptions options)
		{
			return GetInfoItem(fixtureId, options) as FixtureStateInfo;
		}

		public IEnumerable<FixtureStateInfo> GetAllInfo()
		{
			// The cast holds because CreateInfoItem only ever creates FixtureStateInfo items.
			return from info in base.infoMap.Values
				select (FixtureStateInfo)info;
		}

		public bool TryGetFixtureInfo(int fixtureId, out FixtureStateInfo info)
		{
			StateInfo info2;
			// If an item is found but is not a FixtureStateInfo, this still returns true while
			// info is null.
			bool flag = TryGetInfoItem(fixtureId, out info2);
			if (flag) {
				info = (info2 as FixtureStateInfo);
			} else {
				info = null;
			}
			return flag;
		}

		protected override StateInfo CreateInfoItem()
		{
			// Factory the base controller uses for every new info item, which is what makes the
			// casts elsewhere in this class hold.
			return new FixtureStateInfo();
		}

		protected virtual void BeginSubscribeToFilteredFixtureNotifications()
		{
			// Rather than subscribing immediately, schedules BackgroundSubscribeFixtures to run
			// after 0.2 seconds.
			BackgroundSubscribeFixtures.RunDefered(TimeSpan.FromSeconds(0.2));
		}

		public void CompleteSubscription()
		{
			// Calls CompleteDefered on the same deferred runner that
			// BeginSubscribeToFilteredFixtureNotifications schedules.
			BackgroundSubscribeFixtures.CompleteDefered();
		}

		private void SubscribeToFilteredFixtureNotifications()
		{
			if (FixtureNotifications != null) {
				// Holding the filter lock keeps controlsChangedFilter unchanged while all three
				// event kinds are subscribed with it.
				lock (controlsChangedFilterLock) {
					try {
						FixtureNotifications.Subscribe(FixtureEvents.RemovedFixtures, controlsChangedFilter, Session.ClientId.ClientId);
						FixtureNotifications.Subscribe(FixtureEvents.UpdatedFixtures, controlsChangedFilter, Session.ClientId.ClientId);
						FixtureNotifications.Subscribe(FixtureEvents.ChangedFixtures, controlsChangedFilter, Session.ClientId.ClientId);
					} catch (Exception) {
						// Any exception ends the method here, so the event kinds after the failing
						// call are not subscribed.
						return;
					}
				}
			}
		}

		protected override void InfoItemAdded(int id)
		{
			base.InfoItemAdded(id);
			if (FixtureNotifications != null) {
				// The filter is changed under its lock, and the resubscription is scheduled
				// afterwards, outside the lock.
				lock (controlsChangedFilterLock) {
					controlsChangedFilter.Subscribe(id);
				}
				BeginSubscribeToFilteredFixtureNotifications();
			}

			// Video handling runs only when the LiveVideoSwatches app setting exists, whatever its
			// value.
			if (ConfigurationManager.AppSettings["LiveVideoSwatches"] != null)
			{
				try
				{
					if (ActiveFixtureVideo != null && TitanFixtures != null)
					{
						foreach (var src in ActiveFixtureVideo.VideoSources)
						{
							// Video sources are keyed by an active fixture id, so each one is
							// mapped to its patched id before comparing with this info item's id.
							if (id == TitanFixtures.GetActiveFixturePatchedId(src.FixtureId))
							{
								VideoStreamSettings defaultStreamSettings = new VideoStreamSettings();
								defaultStreamSettings.Format = GraphicFormats.Bmp;
								defaultStreamSettings.FramesPerSecond = 1f;
								defaultStreamSettings.Height = 64;
								defaultStreamSettings.Width = 64;
								
                                // Records which source feeds this fixture so InfoItemRemoved can
                                // stop it. If several sources match, the last one started is the
                                // one kept.
                                ActiveVideoStreams[id] = src.SourceId;
								ActiveFixtureVideo.StartStream(src.SourceId, defaultStreamSettings);
							}
						}
					}
				}
				catch(CommunicationException)
				{
				}

			}
		}

		public Dictionary<int, string> ActiveVideoStreams
		{
			get
			{
				return activeVideoStreams;
			}
		}

		protected override void InfoItemRemoved(int id)
		{
			base.InfoItemRemoved(id);
			// Waits at most 1000 ms for disposeLock. If the lock is not obtained, the filter
			// update and stream stop are skipped for this id.
			if (Monitor.TryEnter(this.disposeLock, 1000))
			{
				try
				{
					if (FixtureNotifications != null)
					{
						lock (controlsChangedFilterLock)
						{
							controlsChangedFilter.UnSubscribe(id);
						}
						BeginSubscribeToFilteredFixtureNotifications();
					}

					if (ActiveFixtureVideo != null && TitanFixtures != null)
					{
						string srcId;
						if (ActiveVideoStreams.TryGetValue(id, out srcId))
						{
							// Only a stream recorded in ActiveVideoStreams by InfoItemAdded can be
							// stopped here.
							ActiveFixtureVideo.StopStream(srcId);
						}
					}
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
					catch (ObjectDisposedException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Warning);
				}
				finally
				{
					Monitor.Exit(this.disposeLock);
				}
			}
		}

		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
			try {
				if (TitanFixtures != null) {
					// Refetches the fixture and pushes it into the cached item through
					// UpdateInfoItem.
					FixtureInformation thisFixture = TitanFixtures.GetFixture(id);
					UpdateInfoItem(id, thisFixture, true);
				}
			} catch (FaultException<TitanFixtureNotFoundException> ex) {
				// The requested and faulted ids are attached to the logged exception, since they
				// can differ.
				ex.Data["RequestedId"] = id;
				ex.Data["FaultedId"] = ex.Detail.FixtureId;
				ExceptionManager.LogException(ex, TraceEventType.Warning);
				// Removing the item and raising the deletion happen together under itemMapLock, so
				// other code holding that lock does not see the removal without the deletion.
				lock (itemMapLock) {
					RemoveInfoItem(id);
					InfoItemDeleted(id);
				}
			} catch (FaultException<TitanFixtureNotAvailableException> ex2) {
				// The remaining failures are only logged, at levels that differ by exception type,
				// and the cached item is kept.
				ExceptionManager.LogException(ex2, TraceEventType.Information);
			} catch (CommunicationException ex3) {
				ExceptionManager.LogException(ex3, TraceEventType.Warning);
			} catch (ObjectDisposedException ex4) {
				ExceptionManager.LogException(ex4, TraceEventType.Information);
			}
		}
	}
}
