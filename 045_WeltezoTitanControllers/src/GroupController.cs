/*
 * Connects show groups held by the Titan server to console handles, menus and the fixture
 * selection. Group data reaches the controller as per-group state items, either pulled during show
 * initialisation or fetched again after a group-changed event, and each update rewrites a
 * fixture-to-group index. Context selection events use that index to keep each group's set of
 * selected fixtures current, which in turn sets each group handle's Selected flag. Menu actions
 * read the current group id, user number and pending name properties, call the Titan groups client
 * with a transaction token, and then move those properties on to the next free user number. The
 * groups client exists only while the session is connected, so most actions assume a connected
 * session and an assigned Programmers controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.General.Utilities;

using System.Diagnostics;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Exceptions;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.ServiceModel;
using Weltezo.Menus.Property;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{

	/// <summary>
	/// Handles the interface between the Groups (formerly FixtureGroups) and the UI
	/// </summary>
	[MenuProvider("Group", DefaultHandle = "groupHandle")]
	public class GroupController : InfoController<int, GroupStateInfo>, ITitanController, IHandleFunctionProvider
	{
		/// <summary>
		/// Collaborators passed to the constructor; handleController places, claims, moves and
		/// releases handles, and this controller delegates all handle layout changes to it.
		/// </summary>
		protected HandleController handleController;
		protected FixtureController fixtureController;
		protected FixtureSelectionController selectionController;
		/// <summary>
		/// Map from titan id to handle
		/// </summary>
		private TitanToHandleMap<GroupHandle> titanIdMap;
	    /// <summary>
	    /// Assigned after construction through Programmers; store, master, flash and fader actions
	    /// dereference it for programmer ids, blind state and the output stream.
	    /// </summary>
	    private ProgrammerController programmerController;
	    private ITitanSession session;
	    /// <summary>
	    /// Created when the session raises Connected and cleared when it raises Disconnected;
	    /// TitanGroups reads through it, so it returns null while no session is connected.
	    /// </summary>
	    private TitanClientAdaptor<IGroups, INullInterface> groupsClient;
		/// <summary>
		/// The selection used when editing fixture group sub-selections
		/// </summary>
		protected FixtureSelectionEditor GroupEditSelection { get; set; }

		/// <summary>
		/// The setter disposes the map it replaces, so assigning a new map or null also releases
		/// the old one; Dispose relies on this.
		/// </summary>
		private TitanToHandleMap<GroupHandle> TitanIdMap
		{
			get { return titanIdMap; }
			set
			{
				if (titanIdMap != null)
					titanIdMap.Dispose();
				titanIdMap = value;
			}
		}

		/// <summary>
		/// Converter for user-number menu properties, registered with the menu provider under the
		/// attribute name.
		/// </summary>
		[MenuPropertyConverter("UserNumberConverter")]
		private readonly UserNumberConverter userNumberConverter = new UserNumberConverter();

		/// <summary>
		/// Menu properties back the typed properties declared further down; menus bind to them by
		/// the attribute names, for example "SourceId" for sourceGroupId, not by the field names.
		/// </summary>
		[MenuProperty("CurrentGroupId", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<int> currentGroupId = new MenuProperty<int>(0);

		[MenuProperty("CurrentGroupExists", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<bool> currentGroupExists = new MenuProperty<bool>(false);
		[MenuProperty("CurrentGroupUserNumber", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<AcwUserNumber> currentGroupUserNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(1));

		[MenuProperty("Numeric.IsValid", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<bool> numericIsValid = new MenuProperty<bool>(false);

		[MenuProperty("CurrentGroupName", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<string> currentGroupName = new MenuProperty<string>(string.Empty);

		[MenuProperty("PreviewGroupName", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<string> previewGroupName = new MenuProperty<string>(string.Empty);

		[MenuProperty("SourceId", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<int> sourceGroupId = new MenuProperty<int>(0);
		[MenuProperty("SourceGroupUserNumber", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<AcwUserNumber> sourceGroupUserNumber = new MenuProperty<AcwUserNumber>(1);

		[MenuProperty("SelectedGroupHandle", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<GroupHandle> selectedGroupHandle = new MenuProperty<GroupHandle>(null);

		/// <summary>
		/// Guards FixtureToGroupMapping, every info's SelectedFixtureIds, and info lookups done
		/// through GetGroupInfoFromTitanId. UpdateInfoItem takes this lock before it locks an
		/// individual info object, so code that holds an info lock should not then take this one.
		/// </summary>
		private object fixtureGroupMappingLock = new object();

		/// <summary>
		/// The session is copied from the fixture controller before anything else, so TitanGroups
		/// becomes available once that session connects. Selection events and handle registration
		/// are wired before Reset runs.
		/// </summary>
		public GroupController(HandleController handles, FixtureController fixtures, FixtureSelectionController selectionController) 
            : base(true)
		{
			handleController = handles;
			fixtureController = fixtures;
		    Session = fixtures.Session;

			// The map must exist before Reset, because Reset clears it; the fixture mapping
			// likewise has to exist before any selection event can arrive.
			TitanIdMap = new TitanToHandleMap<GroupHandle>(handleController);
			FixtureToGroupMapping = new MultiDictionary<int, GroupStateInfo>(false);

			this.selectionController = selectionController;

			//Register event and selectionManager changes
			fixtures.GroupChanged += fixtures_GroupChanged;
			// These two selection events drive the per-group selected fixture sets: the first
			// applies incremental changes and the second triggers a full rebuild.
			selectionController.ContextSelection.SelectionChanged += Selection_FixtureSelectionChanged;
			selectionController.ContextSelection.ContextSelectionChanged += SelectionManager_ContextSelectionChanged;

			handleController.RegisterHandleActionsController(typeof(GroupHandle), this);

			// A separate fixture selection used while editing a group's contents; it shares the
			// context selection's history and is registered under the same name so menus can
			// address it.
			GroupEditSelection = new FixtureSelectionEditor("GroupEditSelection", handles, fixtures, selectionController.History);
			selectionController.RegisterSelection("GroupEditSelection", GroupEditSelection);
			
			RegisterInterfaces();
			// Runs last so the handle map and menu properties start from their defaults once every
			// registration is in place.
			Reset();
		}

	    /// <summary>
	    /// Passes false to the base and sets none of the collaborators, maps, session or
	    /// subscriptions; a derived type built this way has to provide whatever it uses.
	    /// </summary>
	    protected GroupController()
            :base(false)
	    {
	    }

	    /// <summary>
	    /// Maps a fixture id to every group info that contains that fixture; one fixture can appear
	    /// under several groups. It is rebuilt by RefreshFixtureToGroupsMap and changed
	    /// incrementally by UpdateFixtureToGroupMap.
	    /// </summary>
	    protected MultiDictionary<int, GroupStateInfo> FixtureToGroupMapping { get; set; }
		public override void RegisterInterfaces()
		{
			// Exposes the controller itself as a menu property, registers its MenuAction and
			// MenuProperty members, and declares the event raised by SetCurrentGroup.
			Provider.RegisterProperty("Group.Controller", this);
			
			Provider.RegisterProvider(this);
			Provider.RegisterEvent("Group.GroupSelected");
		}

	    public ProgrammerController Programmers
	    {
	        get { return programmerController; }
	        set
	        {
	            // Moves the output-stream subscription from the old programmer controller to the
	            // new one, so stream changes are only heard from the current assignment.
	            if (programmerController != null)
	                programmerController.ABOutputStreamChanged -= Programmers_OutputStreamChanged;
	            programmerController = value;
	            if (programmerController != null)
	                programmerController.ABOutputStreamChanged += Programmers_OutputStreamChanged;
	        }
	    }

	    private AcwOutputStream CurrentOutputStream {
	        // With no programmer controller assigned this yields the default stream value, which
	        // keeps level lookups and Titan calls from dereferencing null.
	        get { return Programmers?.ABOutputStream ?? default(AcwOutputStream); }
	    }

	    private void Programmers_OutputStreamChanged(object sender, EventArgs<AcwOutputStream> e)
	    {

	        // Pushes the new output stream to every group info in parallel; this does not take
	        // itemMapLock or the mapping lock while iterating.
	        Parallel.ForEach(infoMap.Values,
	            (GroupStateInfo groupInfo) => {
	            groupInfo.SetContextStream(e.Data);
	            }
	        );
	    }


	    /// <summary>
	    /// Resets the menu-facing properties; CurrentGroupId becomes -1, the value used throughout
	    /// for "no current group", while the user number goes back to 1.
	    /// </summary>
	    protected override void RefreshProperties()
		{
			CurrentGroupUserNumber = 1;
			CurrentGroupId = -1;
			CurrentGroupExists = false;
			CurrentGroupName = "";
			PreviewGroupName = "";
			NumericIsValid = false;
			SelectedGroupHandle = null;
		}

		/// <summary>
		/// Pulls every group from Titan and, for each one, makes sure a handle and a state item
		/// exist and then fills the item from the fetched information. The handleType argument is
		/// not read.
		/// </summary>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			//Get the builds and prepare for handle event subscription
			if (TitanGroups != null)
			{
				var FGroups = TitanGroups.Groups;

				foreach (GroupInformation group in FGroups)
				{
					GetGroupHandle(group.Id);
					bool n, o;
                    GroupStateInfo df;
					EnsureItemExists(group.Id, GetInfoOptions.None, out n, out o, out df);
					// SignalInitialised is in the finally block so anything waiting on the item is
					// released even if filling it from the group information throws.
					try
					{
						UpdateInfoItem(df, group);
					}
					finally
					{
						if (df != null)
							df.SignalInitialised();
					}
				}
			}
		}


	    /// <summary>
	    /// Rebuilds the fixture-to-group index from scratch, including groups whose handles sit in
	    /// "Unassigned", so membership is tracked whether or not a group is on a button. Handles
	    /// without info or group information contribute nothing.
	    /// </summary>
	    private void RefreshFixtureToGroupsMap()
		{
		    lock (fixtureGroupMappingLock)
		    {
		        FixtureToGroupMapping.Clear();
		        foreach (var handle in GetAllHandles(typeof(GroupHandle), true))
		        {
		            var groupHandle = ((GroupHandle) handle);
		            var info = groupHandle.Info;
		            if (info != null && info.GroupInfo != null)
		            {
		                foreach (var fixtureId in info.GroupInfo.FixtureIds)
		                {
		                    FixtureToGroupMapping.Add(fixtureId, info);
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Applies only the difference between a group's old and new fixture lists. Example: old
		/// {1,2}, new {2,3}: fixture 1 loses this group in the index and in SelectedFixtureIds;
		/// fixture 3 gains it and is marked selected only if the context selection contains it;
		/// fixture 2 is untouched. The group's selection state is recalculated only when its
		/// selected set actually changed.
		/// </summary>
		private void UpdateFixtureToGroupMap(GroupStateInfo groupInfo, IEnumerable<int> oldFixtureIds, IEnumerable<int> newFixtureIds)
		{
			if (oldFixtureIds != null)
			{
				bool toRefreshSelected = false;
				lock (fixtureGroupMappingLock)
				{
					// SetDifference yields the ids in the first sequence that are absent from the
					// second, so this loop handles fixtures that have left the group.
					foreach (var fixtureId in Algorithms.SetDifference(oldFixtureIds, newFixtureIds))
					{
						FixtureToGroupMapping.Remove(fixtureId, groupInfo);
						toRefreshSelected |= groupInfo.SelectedFixtureIds.Remove(fixtureId);
					}
					foreach (var fixtureId in Algorithms.SetDifference(newFixtureIds, oldFixtureIds))
					{
						FixtureToGroupMapping.Add(fixtureId, groupInfo);
						if (selectionController.ContextSelection.Contains(fixtureId))
							toRefreshSelected |= groupInfo.SelectedFixtureIds.Add(fixtureId);
					}
				}
				// Done after the lock is released, because the refresh reads handles and updates
				// their Selected flag.
				if (toRefreshSelected)
					RefreshGroupSelectionState(groupInfo);
			}
		}

		/// <summary>
		/// Applies incremental selection changes to the groups holding each affected fixture:
		/// removals are processed first, then additions.
		/// </summary>
		private void Selection_FixtureSelectionChanged(object sender, EventArgs e)
		{
			var args = e as FixtureSelectionChangedEventArgs;
			// A set, so a group touched by several fixtures is refreshed once, after the lock is
			// released.
			var modifiedGroupSet = new Set<GroupStateInfo>();

			lock (fixtureGroupMappingLock)
			{
				//If selection removed
				foreach (var handle in args.FullSelectionRemovedFixtures.Select(item => item.Handle))
				{
					foreach (var info in FixtureToGroupMapping[handle.FixtureId])
					{
						info.SelectedFixtureIds.Remove(handle.FixtureId);
						modifiedGroupSet.Add(info);
					}
				}
				//If selection added
				foreach (var handle in args.FullSelectionAddedFixtures.Select(item => item.Handle))
				{
					foreach (var info in FixtureToGroupMapping[handle.FixtureId])
					{
						info.SelectedFixtureIds.Add(handle.FixtureId);
						modifiedGroupSet.Add(info);
					}
				}
			}

			//Update all modified groups
			foreach (var info in modifiedGroupSet)
				RefreshGroupSelectionState(info);
		}

		private void SelectionManager_ContextSelectionChanged(object sender, EventArgs e)
		{
			RefreshAllGroupSelectedFixtureLists();
		}

		/// <summary>
		/// Full rebuild used when the context selection itself is replaced: every non-empty
		/// selected set is cleared, then refilled from the fixtures selected now. Groups that were
		/// cleared and not refilled are still refreshed, so their handles drop to unselected.
		/// </summary>
		private void RefreshAllGroupSelectedFixtureLists()
		{
			var modifiedGroupSet = new Set<GroupStateInfo>();
			lock (fixtureGroupMappingLock)
			{
				//Clear all the fixtures
				foreach (var info in infoMap.Values)
				{
					if (info.SelectedFixtureIds.Count > 0)
					{
						info.SelectedFixtureIds.Clear();
						modifiedGroupSet.Add(info);
					}
				}
				//Go through all currently selected fixtures
				foreach (var fixtureHandle in selectionController.ContextSelection.AllSelectedFixtures)
				{
					//Find any groups containing this fixture and mark it as selected in those groups
					foreach (var info in FixtureToGroupMapping[fixtureHandle.FixtureId])
					{
						info.SelectedFixtureIds.Add(fixtureHandle.FixtureId);
						modifiedGroupSet.Add(info);
					}
				}
			}
			//Update all modified groups
			foreach (var info in modifiedGroupSet)
				RefreshGroupSelectionState(info);
		}

		/// <summary>
		/// Recomputes the info's selection state and mirrors it onto the handle: the handle is
		/// Selected only when the state is Full.
		/// </summary>
		private void RefreshGroupSelectionState(GroupStateInfo info)
		{
			//Recalculate the handle state
			info.RefreshSelectionState();

			//Update the related handle
			var handle = GetGroupHandle(info.GroupInfo.Id);
			if (handle != null)
			{
				// LastSelectedTime is stamped only on the transition from not selected to fully
				// selected for a user-selected group, so repeated refreshes of an already selected
				// handle keep the original time.
				if (!handle.Selected && info.UserSelected && info.SelectionState == GroupStateInfo.SelectionStates.Full)
					handle.LastSelectedTime = DateTime.Now;
				handle.Selected = info.SelectionState == GroupStateInfo.SelectionStates.Full;
			}
		}

		[MenuAction("HasUserSelectedGroups", typeof(TestHandler), null, false, MenuAPIVisibility.None)]
		public bool HasUserSelectedGroups()
		{
			// Reads infoMap under itemMapLock, so it does not see an item map that is being
			// changed mid-scan; null entries are ignored.
			lock (itemMapLock)
			{
				return (from info in infoMap.Values.Cast<GroupStateInfo>()
						where info != null && info.UserSelected
						select info).Any();
			}
		}

		public List<int> GetUserSelectedGroups()
		{
			lock (itemMapLock)
			{
                // Returns the Titan ids of user-selected groups; entries whose group information
                // has not loaded are left out.
                return (from info in infoMap.Values.Cast<GroupStateInfo>()
						where info != null && info.GroupInfo != null && info.UserSelected
						select info.GroupInfo.Id).ToList();
			}
		}

		/// <summary>
		/// Ids with no state item are skipped. Only the info's own state is recalculated here; the
		/// handle's Selected flag changes at the next RefreshGroupSelectionState.
		/// </summary>
		internal void RestoreUserSelectedGroups(List<int> groupIds)
		{
			foreach (var groupId in groupIds)
			{
				var info = GetGroupInfoFromTitanId(groupId);
				if (info != null)
				{
					info.UserSelected = true;
					info.RefreshSelectionState();
				}
			}
		}
		/// <summary>
		/// Walks every mapped handle. With userSelected true, a handle is returned when its group
		/// was picked by the user; otherwise when all its fixtures are selected. Handles without a
		/// state item are skipped in both modes.
		/// </summary>
		public IEnumerable<GroupHandle> GetSelectedGroupHandles(bool userSelected, bool sorted = false)
		{
			var handles = new List<GroupHandle>();
			foreach (var handle in TitanIdMap.AllHandles)
			{
				//Retrieve the infoItem
				var info = GetGroupInfoFromTitanId(handle.TitanId);
				if (info != null)
				{
					if (userSelected)
					{
						if (info.UserSelected)
						{
							handles.Add(handle);
						}
						continue;
					}
					if (info.SelectionState == GroupStateInfo.SelectionStates.Full)
					{
						handles.Add(handle);
						continue;
					}
				}
			}
			if (sorted)
			{
				// StatusOrder puts user-selected groups first, then orders by how many of their
				// fixtures are selected.
				handles.Sort(StatusOrder);
			}
			return handles;
		}

		/// <summary>
		/// Comparison for sorting: user-selected before not user-selected, then descending
		/// selected-fixture count. Example: a has 3 selected and b has 5, both user-selected, so
		/// 5.CompareTo(3) = 1 and a sorts after b. If either handle has no state item the pair
		/// compares as equal.
		/// </summary>
		private int StatusOrder(GroupHandle a, GroupHandle b)
		{
			var aInfo = GetGroupInfoFromTitanId(a.TitanId);
			if (aInfo == null)
				return 0;
			var bInfo = GetGroupInfoFromTitanId(b.TitanId);
			if (bInfo == null)
				return 0;

			if (aInfo.UserSelected && !bInfo.UserSelected)
				return -1;
			if (bInfo.UserSelected && !aInfo.UserSelected)
				return 1;

			return  bInfo.SelectedFixtureIds.Count.CompareTo(aInfo.SelectedFixtureIds.Count);
		}

		/// <summary>
		/// Titan id of the group the menus are working on; -1 when the entered user number has no
		/// group.
		/// </summary>
		public int CurrentGroupId
		{
			get { return currentGroupId.Value; }
			set { currentGroupId.Value = value; }			
		}

		public bool CurrentGroupExists
		{
			get { return currentGroupExists.Value; }
			set { currentGroupExists.Value = value; }			
		}

		public AcwUserNumber CurrentGroupUserNumber
		{
			get { return currentGroupUserNumber.Value; }
			set { currentGroupUserNumber.Value = value; }			
		}

		public bool NumericIsValid
		{
			get { return numericIsValid.Value; }
			set { numericIsValid.Value = value; }			
		}

		/// <summary>
		/// Pending legend for the next store or replace; storing consumes it and clears it to an
		/// empty string.
		/// </summary>
		string CurrentGroupName
		{
			get { return currentGroupName.Value; }
			set { currentGroupName.Value = value; }			
		}

		string PreviewGroupName
		{
			get { return previewGroupName.Value; }
			set { previewGroupName.Value = value; }			
		}

		/// <summary>
		/// Snapshot of the group being renumbered, taken when the renumber menu opens so the
		/// entered number can be compared with the original.
		/// </summary>
		public int SourceGroupId
		{
			get { return sourceGroupId.Value; }
			set { sourceGroupId.Value = value; }
		}

		public AcwUserNumber SourceGroupUserNumber
		{
			get { return sourceGroupUserNumber.Value; }
			set { sourceGroupUserNumber.Value = value; }
		}

		GroupHandle SelectedGroupHandle
		{
			get { return selectedGroupHandle.Value; }
			set { selectedGroupHandle.Value = value; }
		}

		//INPUT PROCESSING METHODS

		[MenuAction("KillGroupMaster", "Release Group Master", false, MenuAPIVisibility.None)]
		public void KillGroupMaster(string group, int index)
		{
			// Handles that are missing or not group handles are ignored. Otherwise the handle is
			// deactivated locally before Titan removes the master, and the menu's selected handle
			// is cleared.
			var handle = handleController.GetHandle(group, index) as GroupHandle;
			if (handle == null)
				return;
			handle.Active = false;
			TitanGroups.RemoveGroupMaster(Session.CreateToken(), handle.GroupId);
			SelectedGroupHandle = null;
		}

		[MenuAction("ResetAllMasters", "Release all Group Masters", false, MenuAPIVisibility.None)]
		public void ResetAllMasters()
		{
			// Resets the masters for the current programmers on the current output stream,
			// honouring blind mode.
			TitanGroups.ResetGroupMasters(this.Session.CreateToken(), Programmers.CurrentProgrammerIds, CurrentOutputStream, false, Programmers.BlindActive);
		}

		[MenuAction("ResetMaster", "Reset Master", false, MenuAPIVisibility.None)]
		public void ResetMaster(Handle handle)
		{
			// Non-group handles are ignored; otherwise only this group's master is reset, with the
			// same programmer, stream and blind arguments used by ResetAllMasters.
			var groupHandle = (handle as GroupHandle);
			if (groupHandle != null)
				TitanGroups.ResetGroupMaster(this.Session.CreateToken(), groupHandle.GroupId, Programmers.CurrentProgrammerIds, CurrentOutputStream, false, Programmers.BlindActive);
		}

		[MenuAction("SetGroupFaderLevel", "Change Group Level", false, MenuAPIVisibility.None)]
        [Obsolete("Use SetGroupHandleFaderLevel instead")]
		public void SetGroupFaderLevel(string group, int index, LevelAdjust value, float accuracy)
		{
			// Resolves the handle by group name and index and forwards to the handle overload;
			// unresolved or non-group handles do nothing.
			var handle = handleController.GetHandle(group, index) as GroupHandle;
			if (handle == null)
				return;
			SetGroupFaderLevel(handle, value, accuracy);
		}

        [MenuAction("SetGroupHandleFaderLevel", "Change Group Level", false, MenuAPIVisibility.None)]
        public void SetGroupFaderLevel(Handle handle, LevelAdjust value, float accuracy)
        {
            var groupHandle = handle as GroupHandle;
            if (groupHandle == null)
                return;
            // A level-match adjustment only takes effect once the fader has caught up with the
            // group's current level. The match is asked of Titan only while the handle is
            // unmatched, and the flag stays set until UpdateInfoItem sees the level or scale
            // change.
            if (value.Adjustment == AdjustmentType.LevelMatch && !groupHandle.IsMatched)
                groupHandle.IsMatched = TitanGroups.IsGroupLevelMatched(
                    groupHandle.GroupId, value, accuracy, this.CurrentOutputStream);

            // Any adjustment other than level-match passes straight through; level-match passes
            // only after the handle is matched.
            if (value.Adjustment != AdjustmentType.LevelMatch || groupHandle.IsMatched)
                AdjustGroupFaderLevel(groupHandle, value);
        }

        
        public void AdjustGroupFaderLevel(GroupHandle handle, LevelAdjust level)
        {
            // Returns quietly when the group's information has not loaded yet.
            var info = GetGroupInfo(handle);
            if (info == null || info.GroupInfo == null) return;

            var gmasterType = info.GroupInfo.MasterInfo.Type;
            var fixtureIds = info.GroupInfo.FixtureIds;
            // Records, in the same order as the group's fixture ids, whether each fixture has been
            // zeroed since the last clear; Titan receives this list with the new level.
            var wasZeroedPrior = new List<bool>();
            foreach (var id in fixtureIds)
            {
                var h = fixtureController.GetFixtureHandle(id);
                wasZeroedPrior.Add(h.ZeroedSinceClear);
            }

            //Group master type is changed to None in the fixtureController if this Group is the only master that
            //a fixture is belongs to 
            if (gmasterType == AcwGroupMasterType.Disabled)
            {
                // A disabled master is released instead of being set, and no level is sent.
                KillGroupMaster(handle.Group, handle.Index);
                return;
            }
            var clientId = this.Session.ClientId;
            // Titan answers with per-fixture results; each fixture's ZeroedSinceClear is written
            // back so the next call reports the updated flags.
            var setLevelReturns = TitanGroups.UpdateGroupMaster(clientId, Programmers.CurrentProgrammerIds, handle.GroupId, 
                level, false, wasZeroedPrior, Programmers.BlindActive, CurrentOutputStream);
            foreach (var sr in setLevelReturns)
            {
                var fh = fixtureController.GetFixtureHandle(sr.FixtureId);
                fh.ZeroedSinceClear = sr.HasBeenZeroed;
            }
        }

		/// <summary>
		/// Gets the percentage output based on a fader input and scale setting
		/// </summary>
		/// <param name="faderLevel">0 - 1.0 input based on fader percentage</param>
		/// <param name="scale">Scale percentage based in 0.5 floats</param>
		/// <returns>0 - 1.0 based on scale setting</returns>
		public float GetMasterLevelFromFader(float faderLevel, float scale)
		{
			// Maps a 0-1 fader position through a scale. Above 1, the lower half of travel covers
			// 0-1 and the upper half covers 1 up to the scale: with scale 1.5, fader 0.25 gives
			// 0.5 and fader 0.75 gives 0.5 * 0.5 + 1 = 1.25, reaching 1.5 at full travel. Below 1
			// the fader is multiplied by the scale; at exactly 1 it is returned unchanged.
			if (scale > 1)
			{
				if (faderLevel <= 0.5)
				{
					faderLevel = faderLevel * 2;
				}
				else
				{
					faderLevel = ((scale - 1.0f) * ((faderLevel - 0.5f) * 2.0f)) + 1.0f;
				}
			}
			else if (scale < 1)
			{
				faderLevel = faderLevel * scale;
			}

			return faderLevel;
		}
		
		
		public bool IsLevelMatched(GroupHandle master, float fStartLevel, float fEndLevel, float fAccuracy)
		{
			// A missing handle or missing info counts as level 0.
			float fGroupLevel = master?.Info?.Level ?? 0;
			float fLowLevel = 0;
			float fHighLevel = 0;

			// The start and end may arrive in either order; they are sorted into low and high
			// first.
			if (fStartLevel > fEndLevel)
			{
				fLowLevel = fEndLevel;
				fHighLevel = fStartLevel;
			}
			else
			{
				fLowLevel = fStartLevel;
				fHighLevel = fEndLevel;
			}

			// The tolerance widens only the upper bound. Example: start 0.6, end 0.4, accuracy
			// 0.05 gives the range [0.4, 0.65], so a group level of 0.63 matches and 0.38 does
			// not.
			fHighLevel = fHighLevel + fAccuracy;

			return (fGroupLevel >= fLowLevel && fGroupLevel <= fHighLevel);
		}

		[MenuAction("SetCurrentGroupFromUserNumber", typeof(UserNumberHandler), null, false, MenuAPIVisibility.None)]
		public void SetCurrentGroupFromUserNumber(AcwUserNumber userNumber)
		{
			// The entered number is kept even when no group uses it, so store actions can create a
			// new group with that number.
			CurrentGroupUserNumber = userNumber;
            if (!TitanGroups.DoesUserNumberExist(userNumber)) {
			    // Passes false so the number the user typed is not overwritten by the group's own
			    // number.
			    SetCurrentGroupId(-1, false);
				return;
			}
		    var group = TitanGroups.GetGroupFromUserNumber(userNumber);
		    SetCurrentGroupId(group.Id, false);
		}

		/// <summary>
		/// Sets the existence flag, preview name and id together; an invalid id sets them to false,
		/// an empty string and -1.
		/// </summary>
		private void SetCurrentGroupId(int groupId, bool updateUserNumber)
		{
			if (IsGroupIdValid(groupId))
			{
			    var group = TitanGroups.GetGroup(groupId);
			    CurrentGroupExists = true;
				PreviewGroupName = group.Name;
				// Only handle-driven selection copies the group's user number back; user-number
				// entry keeps what was typed.
				if (updateUserNumber)
					CurrentGroupUserNumber = group.UserNumber;
				CurrentGroupId = groupId;
			}
			else
			{
				CurrentGroupExists = false;
				PreviewGroupName = "";
				CurrentGroupId = -1;
			}
		}

		[MenuAction("SetCurrentGroup", typeof(ItemHandleHandler), null, false, MenuAPIVisibility.None)]
		public void SetCurrentGroup(Handle handle)
		{
			// Non-group handles are ignored. The "Group.GroupSelected" event fires after the
			// current group properties are updated, so listeners read the new values.
			var groupHandle = handle as GroupHandle;
			if (groupHandle != null)
			{
				SelectedGroupHandle = groupHandle;
				SetCurrentGroupId(groupHandle.GroupId, true);
				Provider.FireEvent("Group.GroupSelected");
			}
		}

		[MenuAction("FindFreeUserNumber")]
		public void FindFreeUserNumber()
		{
            // Advances the current user number to the next free one, starting from the number
            // already there.
            CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(this.CurrentGroupUserNumber, true);			
		}

		[MenuAction("ClearPendingGroupName")]
		public void ClearPendingGroupName()
		{
			CurrentGroupName = string.Empty;
		}

        [MenuAction("StoreMenu.Action.GroupNumber")]
		public void StoreMenuGroupNumberSelected(IMenu menu, MenuItem menuItem)
		{
			// Toggles the number item between its "view" and "edit" pages, then resets the legend
			// item to "create" or "view" depending on whether a pending name exists. Throws if the
			// menu has no "groupLegend" item.
			MenuItem groupLegendMenuItem;
			if (!menu.LookupItem("groupLegend", out groupLegendMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			
            if (menuItem.Page == "view")
            {
                menuItem.Page = "edit";
                StoreMenuSetGroupLegendPageNoEdit(groupLegendMenuItem);
            }
            else
			{
                menuItem.Page = "view";
			    StoreMenuSetGroupLegendPageNoEdit(groupLegendMenuItem);
			}
		}

        [MenuAction("StoreMenu.Action.GroupName")]
        public void StoreMenuGroupNameSelected(IMenu menu, MenuItem nameItem)
		{
			MenuItem numberMenuItem;
			if (!menu.LookupItem("groupNumber", out numberMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

		    // Entering name edit forces the number item back to "view"; leaving it sets the legend
		    // page from the pending name.
		    if (nameItem.Page == "view" || nameItem.Page == "create")
            {
                nameItem.Page = "edit";
                numberMenuItem.Page = "view";
            }
            else
        	{
        	    StoreMenuSetGroupLegendPageNoEdit(nameItem);
                numberMenuItem.Page = "view";				
			}
		}

        /// <summary>
        /// An empty pending name shows the "create" page, any other name shows "view".
        /// </summary>
        private void StoreMenuSetGroupLegendPageNoEdit(MenuItem legendItem)
		{
			if (this.CurrentGroupName == "")
			{
			    legendItem.Page = "create";
			}
			else
			{
				legendItem.Page = "view";
			}
		}

        [MenuAction("StoreMenu.SetLegendPage")]
        public void StoreMenuSetGroupLegendPage(MenuItem legendItem)
        {
            // Leaves the legend on "create" if it is already there, and otherwise recomputes its
            // page.
            if (legendItem.Page != "create")
                StoreMenuSetGroupLegendPageNoEdit(legendItem);
        }

		private delegate void QuickCreateGroupHandler(Handle handle, AcwUserNumber userNumber, string legend, int iconId);
		[MenuAction("QuickCreateGroup", "Quick Record Group {0}", false, MenuAPIVisibility.None)]
		public void QuickCreateGroup(Handle handle, AcwUserNumber userNumber, string legend, int iconId)
		{
			// Without a legend, the context fixture's short description is used as the name.
			CurrentGroupName = GetQuickRecordLegend(legend);
            // The requested number is advanced to the next free one, starting from the requested
            // value.
            userNumber = this.GetNextFreeUserNumber(null, userNumber);
			ActionScript.AnnotateContextDescription(CurrentGroupName);
            // The group creation and the icon assignment share this token.
            var token = Session.CreateScriptToken(null, false);
			var resultHandle = CreateCurrentGroup(token, handle.Group, handle.Page, handle.Index, userNumber);
			// The icon is set only when a group was created and a handle claimed for it.
			if (resultHandle != null)
				SetIconId(token, resultHandle, iconId);
		}

		private string GetQuickRecordLegend(string legend)
		{
			// Falls back to the context fixture's description only when the legend is null or
			// empty and a context fixture exists; otherwise the legend is returned unchanged, even
			// if empty.
			if (String.IsNullOrEmpty(legend) && selectionController.ContextSelection.ContextFixtureHandle != null)
				return selectionController.ContextSelection.ContextFixtureHandle.GetDescription(true);
			return legend;
		}

		[MenuAction("StoreMenu.StoreOnButton", "Record Group", false, MenuAPIVisibility.None)]
		public void StoreGroupOnPresetButton(string group, int index, AcwUserNumber userNumber)
		{
			var token = Session.CreateScriptToken(null, false);
            // A user number that is already taken ends the action without creating anything.
            if (TitanGroups.DoesUserNumberExist(userNumber))
            {
                return;
            }
			// On a vacant slot a group is created and claimed there only if the handle group
			// accepts group handles; a vacant slot in a handle group that does not accept them
			// ends without any action.
			if (handleController.Vacant(group, index))
			{
				if (handleController.IsAllowedGroup<GroupHandle>(group))
				{
					var groupStored = CreateCurrentGroup(token, group, handleController[group].Page, index, userNumber);
					// The new handle is fully locked, then the preset LED pulses once and the menu
					// moves up.
					handleController.SetLockState(groupStored, HandleGroup.LockStates.FullyLocked);

					Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"), new ActionParameter("group", "Presets"), new ActionParameter("index", index));
					Provider.FireEvent("Menu.Move.UpRootOrLatched");
					return;
				}
			}
			else
			{
				// The slot is occupied. Only an occupied group handle can be merged into; any
				// other occupant leads to the in-use exception below.
				var targetHandle = handleController.GetHandle(group, index) as GroupHandle;
				if (targetHandle != null)
				{
					// Remembered before any exception, so the menu that asks how to resolve the
					// clash knows which group is meant.
					SelectedGroupHandle = targetHandle;

					// Unless the setting is AlwaysMerge, recording onto an occupied group button
					// throws, so that the menu can ask whether to merge or replace.
					if (((MergeReplaceSettings)this.Provider.GetPropertyValue("UserSettings.PromptForReplace")) != MergeReplaceSettings.AlwaysMerge)
						// User needs to provide input as to how record should handle overwrite
						throw new ObvolinGroupHandleInUseException();

					// We target the recording at the specific thing we know we want to target
					MergeGroupOnHandle(targetHandle);

					handleController.SetLockState(targetHandle, HandleGroup.LockStates.FullyLocked);
					Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"), new ActionParameter("group", "Presets"), new ActionParameter("index", index));
					Provider.FireEvent("Menu.Move.UpRootOrLatched");
					return;
				}
				else
					SelectedGroupHandle = null;

				// No idea what's gone wrong here, but we'll throw an exception anyway
				throw new ObvolinGroupHandleInUseException();
			}
		}

		[MenuAction("StoreMenu.EnterPressed", "Record Group", false, MenuAPIVisibility.None)]
		public void StoreMenuEnterPressed(IMenu menu)
		{
			// Three states of the store menu: editing the legend completes the name edit; editing
			// the number merges into an existing group or stores a new one; otherwise an existing
			// group is replaced or a new one stored. Throws if any of the three menu items is
			// missing.
			MenuItem numberMenuItem, legendMenuItem, actionsMenuItem;
			if (!menu.LookupItem("groupNumber", out numberMenuItem)
				|| !menu.LookupItem("groupLegend", out legendMenuItem)
				|| !menu.LookupItem("actions", out actionsMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			if (legendMenuItem.Page == "edit")
			{
				StoreMenuGroupNameSelected(menu, legendMenuItem);
			}
			else if (numberMenuItem.Page == "edit")
			{
				if (CurrentGroupExists)
					MergeIntoGroup(CurrentGroupId);
				else
					StoreGroup(CurrentGroupUserNumber);
				Provider.FireEvent("Menu.Move.UpRootOrLatched");
			}
			else
			{
				if (CurrentGroupExists)
				{
					StoreGroupReplace(CurrentGroupId);
					Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
				else
				{
					StoreGroup(CurrentGroupUserNumber);
					Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
			}
		}

		[MenuAction("EditMenu.GroupNumberChange")]
		public void EditMenuGroupNumberChange(IMenu menu)
		{
			// The main prompt changes before the legend item is looked up, so the page is already
			// switched when the missing-item exception is thrown.
			menu.Prompt("main").Page = "setGroupNumber";
			MenuItem groupLegendMenuItem;
			if (!menu.LookupItem("groupLegend", out groupLegendMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			EditMenuSetLegendPageNoEdit(groupLegendMenuItem);
		}

		private void EditMenuSetLegendPage(MenuItem legendItem)
		{
			if (CurrentGroupExists)
			{
				if (legendItem.Page != "edit")
					EditMenuSetLegendPageNoEdit(legendItem);
			}
			else
			{
				legendItem.Page = "hide";
			}
		}

		/// <summary>
		/// With no current group the legend is hidden; otherwise its page is "create" or "view"
		/// depending on whether the group has a name.
		/// </summary>
		private void EditMenuSetLegendPageNoEdit(MenuItem legendItem)
		{
			if (CurrentGroupExists)
			{
				if (PreviewGroupName == "")
				{
					legendItem.Page = "create";
				}
				else
				{
					legendItem.Page = "view";
				}
			}
			else
			{
				legendItem.Page = "hide";
			}
		}

		[MenuAction("EditMenu.Action.GroupName")]
		public void EditMenuGroupNameSelected(IMenu menu, MenuItem menuItem)
		{
			// Opening the legend editor preloads the pending name with the group's current name
			// and switches the main prompt away from number entry.
			if (menuItem.Page == "view" || menuItem.Page == "create")
			{
				menuItem.Page = "edit";
				CurrentGroupName = PreviewGroupName;
				menu.Prompt("main").Page = "editingSomethingElse";
			}
			else if (menuItem.Page == "edit")
			{
				// Closing the editor picks the page from the pending name and returns the main
				// prompt to number entry.
				if (CurrentGroupName == "")
				{
					menuItem.Page = "create";
				}
				else
				{
					menuItem.Page = "view";
				}
				menu.Prompt("main").Page = "setGroupNumber";
			}
		}

		[MenuAction("EditMenu.EnterPressed")]
		public void EditMenuEnterPressed(IMenu menu)
		{
			MenuItem groupLegendMenuItem;
			if (!menu.LookupItem("groupLegend", out groupLegendMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			// Enter only has an effect while the legend is being edited, where it closes the name
			// editor.
			if (groupLegendMenuItem.Page == "edit")
			{
				EditMenuGroupNameSelected(menu, groupLegendMenuItem);
			}
		}

		[MenuAction("EditMenu.SelectFixtures", "Edit Group Fixtures", false, MenuAPIVisibility.None)]
		public void EditMenuSelectFixtures(string group, List<int> handleIndexList)
		{
			// Selects the given handles into the edit selection and then rewrites the current
			// group from the context selection without forcing, so emptying a group used by shapes
			// raises the exception described in SetGroupContentsToSelection.
			var token = Session.CreateScriptToken(null, false);
			GroupEditSelection.SelectFixtures(group, handleIndexList, token);
			SetGroupContentsToSelection(CurrentGroupId, false, token, false);
		}

		[MenuAction("EditMenu.SetGroupToSelection", "Set Group To Selection", false, MenuAPIVisibility.None)]
		public void EditMenuSelectFixtures()
		{
			// Forced: the group is rewritten from the context selection even when that empties a
			// group used by shapes.
			var token = Session.CreateScriptToken(null, false);
			SetGroupContentsToSelection(CurrentGroupId, false, token, true);
		}

		[MenuAction("RenumberMenu.EnterMenu")]
		public void RenumberMenuOnLoad(IMenu menu)
		{
			// Snapshots the group being renumbered before the page is chosen, so the first
			// comparison shows the "equal" page.
			SourceGroupId = CurrentGroupId;
			SourceGroupUserNumber = CurrentGroupUserNumber;
			RenumberMenuGroupNumberChange(menu);
		}

		[MenuAction("RenumberMenu.GroupNumberChange")]
		public void RenumberMenuGroupNumberChange(IMenu menu)
		{
			// Chooses the page from the entered number: "equal" when unchanged, "exists" or
			// "existsNoLegend" when another group already has it, and "vacant" when it is free.
			// The same page name is applied to the main prompt and to the "action" item.
			string page = "";
            if (CurrentGroupUserNumber == SourceGroupUserNumber)
			{
                page = "equal";
			}
			else if (CurrentGroupExists)
			{
				if (PreviewGroupName == "")
				{
					page = "existsNoLegend";
				}
				else
				{
					page = "exists";
				}
			}
			else
			{
				page = "vacant";
			}
			menu.Prompt("main").Page = page;
			MenuItem actionMenuItem;
			if (!menu.LookupItem("action", out actionMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			actionMenuItem.Page = page;
		}

		[MenuAction("RenumberMenu.DefaultAction", "Change Group User Number", false, MenuAPIVisibility.None)]
		public void RenumberMenuDefaultAction()
		{
			//The Numbers are already set to where they need to get to, and the show dialog and messages sheet handle the other cases.
            if (CurrentGroupUserNumber != SourceGroupUserNumber)
			{
				// A free number simply moves the group to it; a taken number swaps numbers with
				// the group that holds it.
				if (!this.CurrentGroupExists)
				{
					RenumberGroup(SourceGroupId, CurrentGroupUserNumber);
				}
				else
				{
					SwapGroupNumbers(SourceGroupId, CurrentGroupId);
				}
			}
		}

		[MenuAction("DeleteMenu.EnterMenu")]
		public void DeleteMenuOnLoad(IMenu menu)
		{
			// Throws if the confirmation item is missing; a group with a name switches both the
			// prompt and the confirm item to their "legend" pages.
			MenuItem confirmMenuItem;
			if (!menu.LookupItem("confirm", out confirmMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, confirm item not found in delete confirm menu");
			}
			if (this.PreviewGroupName != "")
			{
				menu.Prompt("main").Page = "legend";
				confirmMenuItem.Page = "legend";
			}
		}

		[MenuAction("EditMenu.SelectGroup")]
		public void PreviewGroup(int groupId)
		{
			// Highlights and the edit selection are cleared before the id is checked, so an
			// invalid id leaves nothing previewed.
			handleController.ClearAllHighlights();
            GroupEditSelection.Clear(false);
			if (!IsGroupIdValid(groupId))
				return;

		    var info = GetGroupInfoFromTitanId(groupId);
            // An empty group is not marked user-selected and adds nothing to the edit selection,
            // but its handle is still highlighted.
            if (info.GroupInfo.FixtureIds.Count() > 0)
            {
                info.UserSelected = true;
                GroupEditSelection.AddSelectFixturesWithTitanIds(info.GroupInfo.FixtureIds, new SelectionPattern(), false);
            }
            var handle = GetGroupHandle(groupId);
			if (handle != null)
			{
				handleController.HighlightHandle(handle);
				SelectedGroupHandle = handle;
			}
		}

		/// <summary>
		/// Returns null when no handle is found for the number; otherwise the handle's legend.
		/// </summary>
		private string GetGroupNameFromUserNumber(AcwUserNumber userNumber)
		{
			var handle = GetHandleFromUserNumber(userNumber);
			if (handle == null)
				return null;
			return handle.Legend;
		}

		[MenuAction("CheckIfGroupExists")]
		public void CheckIfGroupExists(string value, string propertyId)
		{
			AcwUserNumber userNumber;
			// The number only counts as existing if it parses and Titan has a group with it; the
			// preview name and the result property follow that outcome.
			var exists = AcwUserNumber.TryParse(value, out userNumber, false) && TitanGroups.DoesUserNumberExist(userNumber);
			PreviewGroupName = exists ? GetGroupNameFromUserNumber(userNumber) : string.Empty;
			Provider.SetProperty(propertyId, exists);
		}
		
		private delegate void FillFixtureHandleListFromGroupHandler(Handle group, HandleReferenceList fixtureHandles);
		[MenuAction("FillFixtureHandleListFromGroup", typeof(FillFixtureHandleListFromGroupHandler), null, false, MenuAPIVisibility.None)]
		public void FillFixtureHandleListFromGroup(Handle group, HandleReferenceList fixtureHandles)
		{
			// The list is cleared first, so a non-group handle leaves it empty.
			fixtureHandles.Clear();
			var groupHandle = group as GroupHandle;
			if (groupHandle != null)
			{
				// Fixture handles are looked up by the group's fixture ids.
				foreach (var fixtureHandle in fixtureController.GetFixtureHandles(groupHandle.Info.GroupInfo.FixtureIds))
					fixtureHandles.Add(new HandleReference(fixtureHandle));
			}
		}

		[MenuAction("StoreGroupReplace", "Replace Group", false, MenuAPIVisibility.None)]
		public void StoreGroupReplace(int groupId)
		{
            // Invalid ids do nothing. The rewrite keeps the selection order and is not forced,
            // then a pending name, if any, renames the group.
            if (IsGroupIdValid(groupId))
			{
				var token = Session.CreateScriptToken(null, false);
                SetGroupContentsToSelection(groupId, true, token, false);			    
				if (CurrentGroupName != "")
				{
                    TitanGroups.RenameGroup(token, groupId, CurrentGroupName);
				}
                // After replacing, the menu moves on to the next free number, clears the pending
                // name and starts a new selection, ready for the next store.
                CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(CurrentGroupUserNumber, true);
				CurrentGroupName = "";
				SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);
				selectionController.ContextSelection.StartNewSelection = true;
			}
		}

		/// <summary>
		/// Makes a group's fixtures equal the context selection. With useSelectionOrder every
		/// stored fixture is removed and the whole selection added, so the stored order follows the
		/// selection: group {1,2,3} and selection {3,4} gives remove {1,2,3} and add {3,4}.
		/// Otherwise only the difference is sent: remove {1,2}, add {4}.
		/// </summary>
		private void SetGroupContentsToSelection(int groupId, bool useSelectionOrder, AcwTransactionToken token, bool force)
		{
            if (IsGroupIdValid(groupId))
            {
                var currentGroupStoredList = TitanGroups.GetGroup(groupId);
                var currentSelectionIds = selectionController.ContextSelection.GetSelectedFixtureIds();
                IEnumerable<int> toRemove = currentGroupStoredList.FixtureIds;
                List<int> toAdd = currentSelectionIds;
                if (!useSelectionOrder)
                {
                    var storedIdSet = new HashSet<int>(currentSelectionIds);
                    toRemove = currentGroupStoredList.FixtureIds.Where((id) => !storedIdSet.Contains(id)).ToList();
                    storedIdSet = new HashSet<int>(currentGroupStoredList.FixtureIds);
                    toAdd = currentSelectionIds.Where((id) => !storedIdSet.Contains(id)).ToList();
                }
                // Unless forced, an update that adds nothing and removes every stored fixture is
                // refused with an exception when shapes use the group. In ordered mode this
                // happens exactly when the selection is empty.
                if (!force && toAdd.Count == 0 && toRemove.Count() == currentGroupStoredList.FixtureIds.Count() &&
                    TitanGroups.IsGroupInUseByShapes(groupId))
                {
                    throw new ObvolinRemoveGroupFinalFixtureException();
                }
                TitanGroups.UpdateFixturesInGroup(token, groupId, toAdd, toRemove);
            }
		}
		
		[MenuAction("ReplaceGroupOnHandle", "Replace Group", false, MenuAPIVisibility.None)]
		public void ReplaceGroupOnHandle(Handle handle)
		{
			var groupHandle = handle as GroupHandle;
			if (groupHandle == null)
				return;
            
            StoreGroupReplace(groupHandle.GroupId);
		}

		/// <summary>
		/// Merges only when the source handle is the same as the target; a null or different source
		/// records onto the target slot instead, using the current user number.
		/// </summary>
		[MenuAction("MergeGroupIfMatchesSourceHandle", "Merge Group", false, MenuAPIVisibility.None)]
		public void MergeGroupOnHandleIfMatched(Handle srcHandle, Handle targetHandle)
		{
			//Logic: if the src handle is the same as the target then add the fixtures, otherwise, we need to store on a potentially different handle
			if (srcHandle != null && HandleComparer.HandlesAreEqual(srcHandle, targetHandle))
			{
				MergeGroupOnHandle(targetHandle);
			}
			else
			{
				StoreGroupOnPresetButton(targetHandle.Group, targetHandle.Index, CurrentGroupUserNumber);
			}
		}

		[MenuAction("MergeGroupOnHandle", "Merge Group", false, MenuAPIVisibility.None)]
		public void MergeGroupOnHandle(Handle handle)
		{
			var groupHandle = handle as GroupHandle;
			if (groupHandle == null)
				return;
            
            MergeIntoGroup(groupHandle.GroupId);
		}

		[MenuAction("MergeGroup", "Merge Group", false, MenuAPIVisibility.None)]
		public void MergeIntoGroup(int targetTitanId)
		{
            // Adds the context selection's fixture ids to the target group, then moves the menu on
            // to the next free number and clears the pending name.
            TitanGroups.AddFixturesToGroup(Session.CreateToken(), targetTitanId, selectionController.ContextSelection.GetSelectedFixtureIds());
			CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(CurrentGroupUserNumber, true);
			CurrentGroupName = "";
			SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);
		}

		private GroupHandle CreateCurrentGroup(AcwTransactionToken token, string group, int page, int index, AcwUserNumber userNumber)
		{
            // A handle is claimed at the requested slot only when a group was actually stored;
            // otherwise null is returned.
            var groupId = this.CreateGroup(token, userNumber, Programmers.CurrentProgrammerIds);
            if (IsGroupIdValid(groupId))
                return this.ClaimHandle(groupId, new HandleReference(group, page, index), token);
			
			return null;
		}

		[MenuAction("StoreGroup", "Record Group {0}", false, MenuAPIVisibility.None)]
		public void StoreGroup(AcwUserNumber userNumber)
		{
			ActionScript.AnnotateContextDescription(userNumber);
            CreateGroup(Session.CreateScriptToken(null, false), userNumber, Programmers.CurrentProgrammerIds);
		}

	    /// <summary>
	    /// Stores the group with the pending name and then advances the menu: next free number from
	    /// the one used, pending name cleared, and a new selection started. These follow-up steps
	    /// also run when nothing was stored and the id is -1.
	    /// </summary>
	    private int CreateGroup(AcwTransactionToken token, AcwUserNumber userNumber, AcwProgrammerIdPair programmerIdPair)
	    {
            var storedId = this.CreateGroup(token, userNumber, CurrentGroupName, programmerIdPair);
            CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(userNumber, true);
            CurrentGroupName = "";
            SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);
            selectionController.ContextSelection.StartNewSelection = true;
	        return storedId;
	    }

        public int CreateGroup(AcwTransactionToken token, AcwUserNumber userId, string name, AcwProgrammerIdPair programmerIdPair)
        {
            // A user number that already exists yields -1 and stores nothing.
            if (!TitanGroups.DoesUserNumberExist(userId))
            {
                // Each fixture's position, scale and angle are taken from the pattern-filtered
                // selection order, so the group keeps the layout the selection had.
                var selectedFixtureIds =
                    selectionController.ContextSelection.PatternFilteredSelection.GetHandleOrder()
                        .Select(order => new AcwFixtureLocation()
                        {
                            Id = order.Handle.FixtureId,
                            XPosition = order.OrderX,
                            YPosition = order.OrderY,
                            SubLocationScale = order.Scale,
                            Angle = order.Angle
                        })
                        .ToList();
                var storedId = TitanGroups.StoreGroup(token, name, selectedFixtureIds);
                // The group is stored first and numbered second, both under the same token.
                TitanGroups.SetGroupUserNumber(token, storedId, userId);

                return storedId;
            }
            return -1;
        }

		private delegate void CreateAutoGroupHandler(string targetGroup, HandleReferenceList handles, string name);
		[MenuAction("CreateAutoGroup", "Create Auto-Group", false, MenuAPIVisibility.None)]
		public void CreateAutoGroup(string targetGroup, HandleReferenceList handles, string name)
		{
		    // Only fixture handles contribute ids; other handle types are skipped.
		    var ids = new List<int>();
		    foreach (HandleReference pair in handles) {
		        var fh = handleController.GetHandle(pair) as FixtureHandle;
		        if (fh!= null)
		            ids.Add(fh.FixtureId);
		    }
			// The size check counts the handles passed in, not the fixture ids found. The name
			// embeds the fixture count, e.g. three fixtures named "Spot" give "[3x Spot]".
			if (handles.Count > 1)
			{
				var token = Session.CreateScriptToken(null, false);
                var groupId = TitanGroups.StoreAutoGroup(token, $"[{ids.Count}x {name}]", ids);


                if (IsGroupIdValid(groupId))
                {
                    // The auto-group's handle goes to the next free slot of the target handle
                    // group.
                    HandleReference handle = handleController.Group(targetGroup).NextFreeHandle();
                    ClaimHandle(groupId, handle, token);	
                }
            }
		}

		private delegate void AssignTypeGroupForFixturesHandler(string targetHandleGroup, IEnumerable<HandleReference> handles, bool hasMixedTypes);
		[MenuAction("AssignTypeGroupForFixtures", "Assign Type-Group", false, MenuAPIVisibility.None)]
		public void AssignTypeGroupForFixtures(string targetHandleGroup, IEnumerable<HandleReference> handles, 
			bool hasMixedFixtureTypes)
		{
			// Resolves the references to handles and uses a fresh script token.
			AssignTypeGroupForFixtures(Session.CreateScriptToken(null, false), targetHandleGroup, handleController.GetHandles(handles), hasMixedFixtureTypes);
		}

		[MenuAction("AssignTypeGroupForFixture", "Assign Type-Group", false, MenuAPIVisibility.None)]
		public void AssignTypeGroupForFixture(string targetHandleGroup, Handle fixtureHandle)
		{
			// A single fixture is never treated as mixed.
			AssignTypeGroupForFixtures(Session.CreateScriptToken(null, false), targetHandleGroup, fixtureHandle.ToEnumerable(), false);
		}

		/// <summary>
		/// For each fixture model among the handles, asks Titan for that model's type group and
		/// moves its handle out of "Unassigned" into the next free slot of the target group.
		/// Without mixed types only the first handle is examined, so one type group is assigned.
		/// </summary>
		void AssignTypeGroupForFixtures(AcwTransactionToken token, string targetHandleGroup, 
			IEnumerable<Handle> handles, bool hasMixedFixtureTypes)
		{
			// If the fixtures aren't mixed, just get unique group for the first fixture
			if (!hasMixedFixtureTypes)
				handles = handles.Take(1);

			// Enumerate over the fixtures
			foreach (var fixtureListings in GroupFixtureListByType(handles))
			{
				// Get the unassigned group
				var groupId = this.TitanGroups.GetTypeGroup(Session.CreateToken(), fixtureListings.Key,
					fixtureListings.FirstOrDefault().SuperId > 0, true);

				var gpHandle = this.GetGroupHandle(groupId);

				// If the grouphandle is unassigned we move it into a new spot
				if (gpHandle.Group == "Unassigned")
				{
					// Handles already placed outside "Unassigned" are left where they are.
					var handle = handleController.Group(targetHandleGroup).NextFreeHandle();
					handleController.Move(token, gpHandle, handle.Group, handle.Page, handle.Index, false);
				}
			}
		}

		/// <summary>
		/// Groups the fixtures' information by fixture model id. Handles that are not fixture
		/// handles, or whose information cannot be loaded, are skipped.
		/// </summary>
		private IEnumerable<IGrouping<int, FixtureInformation>> GroupFixtureListByType(
			IEnumerable<Handle> handles)
		{
			var fixinfolist = new List<FixtureInformation>();

			foreach (var h in handles)
			{
				var fh = h as FixtureHandle;

				if (fh != null)
				{
					// We should be retrieving this with a sync get info first
					var fhInfo = this.fixtureController.GetFixtureInfo(fh.FixtureId,
						GetInfoOptions.ForceSyncUpdateOnStale | GetInfoOptions.IgnoreForceAsyncUpdate);

					if (fhInfo != null && fhInfo.FixtureInfo != null)
						fixinfolist.Add(fhInfo.FixtureInfo);
				}
			}

			var q = from item in fixinfolist
				group item by item.FixtureModelModeId.ModelId;

			return q;
		}


		/// <summary>
		/// Negative ids are rejected without a Titan call; other ids must exist on the server.
		/// </summary>
		private bool IsGroupIdValid(int groupId)
		{
            return (groupId >= 0 && TitanGroups.DoesGroupExist(groupId));
		}

		[MenuAction("SetSource")]
		public void SetSource(string group, int playbackId)
		{
			// Any handle that is missing or not a group handle leaves the selected group handle
			// null.
			SelectedGroupHandle = handleController.GetHandle(group, playbackId) as GroupHandle;
			if (SelectedGroupHandle == null)
			{
				SelectedGroupHandle = null;
			}
		}

		[MenuAction("SetSourceHandle", typeof(ItemHandleHandler))]
		public void SetSourceHandle(Handle source)
		{
			SelectedGroupHandle = source as GroupHandle;
		}

		/// <summary>
		/// Returns the mapped handle for a Titan id. A valid group with no handle yet gets one in
		/// "Unassigned" at page 0, index 0, so every existing group can be reached through a
		/// handle. Unknown ids return null.
		/// </summary>
		public GroupHandle GetGroupHandle(int titanId)
		{
			lock (TitanIdMap)
			{
				GroupHandle handle = null;
				if (TitanIdMap.TryGetValue(titanId, out handle))
					return handle;
				if (IsGroupIdValid(titanId))
					handle = ClaimHandle(titanId, new HandleReference("Unassigned", 0, 0), null);
				return handle;
			}
		}

		/// <summary>
		/// Puts a group's handle at the target slot. An existing handle is moved only when it is in
		/// "Unassigned" or the target is; moving between two assigned slots throws. With no
		/// existing handle a new one is created at the target and claimed.
		/// </summary>
		private GroupHandle ClaimHandle(int groupId, HandleReference targetHandle, AcwTransactionToken token)
		{
			lock (TitanIdMap)
			{
				GroupHandle handle = null;
				if (TitanIdMap.TryGetValue(groupId, out handle))
				{
					if (handle.Group == "Unassigned" || targetHandle.Group == "Unassigned")
						handleController.Move(token, handle, targetHandle.Group, targetHandle.Page, targetHandle.Index, false);
					else throw new InvalidOperationException("Attempt to claim an already claimed handle");
				}
				else
				{
					handle = new GroupHandle(targetHandle.Group, targetHandle.Page, targetHandle.Index, groupId);
					handleController.ClaimHandle(token, handle);
				}
				return handle;
			}
		}

		[MenuAction("DeleteGroup", "Delete Group", false, MenuAPIVisibility.None)]
		public void DeleteGroup(int titanId)
		{
			// Deletes the group through its handle, creating one first if the group had none.
			Delete(this.Session.CreateToken(), GetGroupHandle(titanId).ToEnumerable());
		}

		[MenuAction("RecallGroupNumeric", "Select Group", true, MenuAPIVisibility.None)]
		public void RecallGroup(float userId)
		{
			// The numeric entry is truncated toward zero, so 3.7 recalls user number 3.
			this.RecallGroup((int) userId);
		}

		private void RecallGroup(int userId)
		{
			// Numbers with no group are ignored; otherwise the group is applied with the default
			// toggle behaviour.
			if(TitanGroups.DoesUserNumberExist(userId))
            {
				var group = TitanGroups.GetGroupFromUserNumber(userId);
				ApplyGroup(group.Id);
			}
		}

		[MenuAction("RecallGroup", "Select Group {0}", false, MenuAPIVisibility.None)]
		public void RecallGroup(Handle handle)
		{
			var groupHandle = handle as GroupHandle;
			if(groupHandle != null)
				ApplyGroup(groupHandle.GroupId);
		}

		[MenuAction("RecallGroups", "Select Groups", false, MenuAPIVisibility.None)]
		public void RecallGroups(IEnumerable<Handle> handles)
		{
			// The fixture locations of all the groups are collected into one list and added to the
			// selection in a single call. Only groups that have fixtures are marked user-selected.
			var acwFixtureLocations = new List<AcwFixtureLocation>();

			foreach (var groupHandle in handles.Where(item => item is GroupHandle).Cast<GroupHandle>())
			{
				var info = GetGroupInfoFromTitanId(groupHandle.TitanId);
				if (info == null || info.GroupInfo == null)
					continue;
                if(info.GroupInfo.FixtureIds.Any())
				    info.UserSelected = true;
                acwFixtureLocations.AddRange(info.GroupInfo.FixtureLocations.Values);
			}

            if(acwFixtureLocations.Count >0)
			    selectionController.ContextSelection.AddSelectFixturesWithTitanIds(acwFixtureLocations, new SelectionPattern());
		}

		[MenuAction("RecallGroupById", "Select Group {0}", true, MenuAPIVisibility.None)]
		public void ApplyGroup(int groupId)
		{
			ApplyGroup(groupId, new SelectionPattern());
		}

		public void ApplyGroup(int groupId, SelectionPattern pattern)
		{
			// The public overloads default to toggling.
			ApplyGroup(groupId, AddRemoveOptions.Toggle, pattern);
		}

		enum AddRemoveOptions { AddOnly, RemoveOnly, Toggle };
		/// <summary>
		/// RemoveOnly clears the user flag and deselects the group's fixtures. Otherwise, toggling
		/// a group whose handle is already selected while the selection is not restarting goes
		/// through SelectFixturesWithTitanIds; every other case adds the group's fixtures and marks
		/// it user-selected, provided it has any.
		/// </summary>
		private void ApplyGroup(int groupId, AddRemoveOptions addRemoveOption, SelectionPattern pattern)
		{
			var info = GetGroupInfoFromTitanId(groupId);
			if (info != null && info.GroupInfo != null)
			{
				// The word "Group" is trimmed from the front of the description, so "Group 5
				// 'Wash'" is annotated without it.
				ActionScript.AnnotateContextDescription(GetDescription(info, true).TrimStart("Group"));
				if (addRemoveOption == AddRemoveOptions.RemoveOnly)
				{
					info.UserSelected = false;
					selectionController.ContextSelection.DeSelectFixturesWithTitanIds(info.GroupInfo.FixtureIds, pattern);
				}
				else
				{
					var groupHandle = GetGroupHandle(groupId);
					if (addRemoveOption == AddRemoveOptions.Toggle && groupHandle.Selected && !selectionController.ContextSelection.StartNewSelection)
					{
						selectionController.ContextSelection.SelectFixturesWithTitanIds(info.GroupInfo.FixtureLocations.Values, pattern);
					}
					else
					{
                        if (info.GroupInfo.FixtureIds.Count() > 0)
						{
							info.UserSelected = true;
							selectionController.ContextSelection.AddSelectFixturesWithTitanIds(info.GroupInfo.FixtureLocations.Values, pattern);
						}
					}
				}
			}
		}

		public void AddSelectGroup(int groupId, SelectionPattern pattern)
		{
			ApplyGroup(groupId, AddRemoveOptions.AddOnly, pattern);
		}

        /// <summary>
        /// Shared generator for AddGroupInRandomOrder.
        /// </summary>
        Random random = new Random();
		[MenuAction("AddGroupInRandomOrder", typeof(VoidHandler))]
        public void AddGroupInRandomOrder()
        {
            var info = GetGroupInfoFromTitanId(CurrentGroupId);
            if (info != null)
            {
                var groupHandle = GetGroupHandle(CurrentGroupId);
                // Same toggle rule as ApplyGroup, applied to the current group.
                if (groupHandle.Selected && !selectionController.ContextSelection.StartNewSelection)
                {
                    selectionController.ContextSelection.SelectFixturesWithTitanIds(info.GroupInfo.FixtureLocations.Values, new SelectionPattern());
                }
                else
                {
                    if (info.GroupInfo.FixtureIds.Count() > 0)
                    {
                        // Shuffles positions among fixtures: each fixture id draws a random
                        // remaining position, which is then removed, so every stored position is
                        // used once. Only the X and Y of each position are copied to the new
                        // locations.
                        var newLocations = info.GroupInfo.FixtureLocations.Values.ToList();
                        var newList = new List<AcwFixtureLocation>();
                        foreach (var key in info.GroupInfo.FixtureLocations.Keys)
                        {
                            var ran = random.Next(newLocations.Count);
                            var loc = new AcwFixtureLocation(key, newLocations[ran].XPosition, newLocations[ran].YPosition);
                            newLocations.RemoveAt(ran);
                            newList.Add(loc);
                        }
                        info.UserSelected = true;
                        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(newList, new SelectionPattern());
                    }
                }
            }
        }



        /// <summary>
        /// Deselects the group's fixtures and clears its user-selected flag.
        /// </summary>
        public void DeSelectGroup(int groupId, SelectionPattern pattern)
		{
			ApplyGroup(groupId, AddRemoveOptions.RemoveOnly, pattern);
		}

		[MenuAction("RenumberGroup", "Set Group User Number", false, MenuAPIVisibility.None)]
		public void RenumberGroup(int titanId, AcwUserNumber newUserNumber)
		{
            if (IsGroupIdValid(titanId))
            {
                // The new number must be unused or 0; any other number already taken leaves the
                // group unchanged.
                if(!TitanGroups.DoesUserNumberExist(newUserNumber) || newUserNumber == 0)
                    TitanGroups.SetGroupUserNumber(Session.CreateToken(), titanId, newUserNumber);
            }
		}

		[MenuAction("SwapGroupNumbers", "Swap Group User Numbers", false, MenuAPIVisibility.None)]
		public void SwapGroupNumbers(int srcGroupId, int targetGroupId)
		{
			if(IsGroupIdValid(srcGroupId) && IsGroupIdValid(targetGroupId))
			{
				var token = Session.CreateScriptToken(null, false);
				var srcUserNumber = TitanGroups.GetGroup(srcGroupId).UserNumber;
				var destUserNumber = TitanGroups.GetGroup(targetGroupId).UserNumber;

				// The target is emptied first so the source can take its number without two groups
				// sharing it. Example: source 5 and target 9 become target empty, then source 9,
				// then target 5.
				TitanGroups.SetGroupUserNumber(token, targetGroupId, AcwUserNumber.Empty);
				TitanGroups.SetGroupUserNumber(token, srcGroupId, destUserNumber);
				TitanGroups.SetGroupUserNumber(token, targetGroupId, srcUserNumber);
			}
		}
        
        [MenuAction("Rename", "Rename Group", false, MenuAPIVisibility.None)]
        public void RenameGroup(int groupId, string groupName)
        {
            // The preview name updates only after a valid rename is sent.
            if (IsGroupIdValid(groupId))
            {
                TitanGroups.RenameGroup(Session.CreateToken(), groupId, groupName);
                PreviewGroupName = groupName;
            }
        }
        
		private delegate void SetFixtureOrderHandler(int groupId, int fixtureId, float x, float y, float angle);
        [MenuAction("SetFixtureOrder", "Set Group Fixture Order", false, MenuAPIVisibility.None)]
        public void SetFixtureOrder(int groupId, int fixtureId, float x, float y, float angle)
        {
            // Sends a one-item list holding the single fixture's position and angle.
            var locations = Enumerable.Repeat<AcwFixtureLocation>(new AcwFixtureLocation(){Id = fixtureId, XPosition = x, YPosition = y, Angle = angle}, 1).ToList();
            TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), groupId, locations);
        }

        private delegate void SetGroupFixtureOrderHandler(int groupId, IEnumerable<AcwFixtureLocation> orders);
        [MenuAction("SetGroupFixtureOrder", "Set Group Fixture Order", false, MenuAPIVisibility.None)]
        public void SetGroupFixtureOrder(int groupId, IEnumerable<AcwFixtureLocation> orders)
        {
            // A null sequence sends nothing.
            if(orders != null) TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), groupId, orders.ToList());
        }

		private delegate void SetGroupSizeHandler(int groupId, int width, int height);
		[MenuAction("SetGroupSize", "Set Group Size", false, MenuAPIVisibility.None)]
		public void SetGroupSize(int groupId, int width, int height)
		{
			// Width and height are sent as two calls under one script token.
			var token = Session.CreateScriptToken(null, false);
			TitanGroups.SetWidth(token, groupId, width);
			TitanGroups.SetHeight(token, groupId, height);
		}

		[MenuAction("SetGroupSizeToResolution", "Set Group Size", false, MenuAPIVisibility.None)]
		public void SetGroupSizeToResolution(GroupHandle group, Size resolution, 
			bool maintainAspectRatio, int overrideWidth, int overrideHeight)
		{
			// Requires a group handle and a positive resolution. Positive overrides replace the
			// resolution values; with the aspect ratio kept, the overridden side drives the other,
			// width first. Example: 1920x1080 with width override 960 gives 960 x (int)(960 *
			// 0.5625) = 540.
			if (group != null && resolution.Width > 0 && resolution.Height > 0)
			{
				var token = Session.CreateScriptToken(null, false);
				var widthNumeric = (overrideWidth > 0) ? overrideWidth : resolution.Width;
				var heightNumeric = (overrideHeight > 0) ? overrideHeight : resolution.Height;
				if (maintainAspectRatio)
				{
					if (overrideWidth > 0)
					{
						var ratio = (double) resolution.Height / resolution.Width;
						heightNumeric = (int) (widthNumeric * ratio);
					}
					else if (overrideHeight > 0)
					{
						var ratio = (double) resolution.Width / resolution.Height;
						widthNumeric = (int) (heightNumeric * ratio);
					}
				}
				TitanGroups.SetWidth(token, group.TitanId, widthNumeric);
				TitanGroups.SetHeight(token, group.TitanId, heightNumeric);
			}
		}

		public delegate void GetGroupSizeHandler(Handle handle, string value1, string value2);
		[MenuAction("GetGroupSize", typeof(GetGroupSizeHandler), null, false, MenuAPIVisibility.None)]
		public void GetGroupSize(Handle handle, string widthProperty, string heightProperty)
		{
			// Each size value is written only when its property name is given, with system
			// credentials.
			var groupHandle = handle as GroupHandle;
			if (groupHandle != null)
			{
				if (!string.IsNullOrEmpty(widthProperty))
				{
					Provider.SetProperty(widthProperty, groupHandle.Info.GroupInfo.Width,
						MenuPropertyAuthorCredentials.System);
				}
				if (!string.IsNullOrEmpty(heightProperty))
				{
					Provider.SetProperty(heightProperty, groupHandle.Info.GroupInfo.Height,
						MenuPropertyAuthorCredentials.System);
				}
			}
		}

		[MenuAction("ResizeGroupToFixtures", "Resize Group", false, MenuAPIVisibility.None)]
		public void ResizeGroupToFixtures(Handle handle)
		{
			var groupHandle = handle as GroupHandle;
			// Non-group handles are ignored.
			if(groupHandle != null)
				TitanGroups.ResizeGroupToFixtures(this.Session.CreateToken(), groupHandle.TitanId, true, true);
		}

		public override string XmlNodeName { get { return "groupController"; } }
		/// <summary>
		/// Loads a groupController XML node. Old groups with a valid id get their stored user
		/// number; old-style group handles are then linked to Titan groups; typeGroups entries are
		/// migrated. titanUpdated reports whether any Titan call that changed data was made.
		/// </summary>
		public override void Load(XmlNode node, out bool titanUpdated)
		{
			titanUpdated = false;
			// Any node other than a groupController node is rejected with an exception.
			if (node == null || node.Name != XmlNodeName)
				throw new ApplicationException("Attempt to load a GroupController from a node that isn't a groupController");

			// All migration calls share this script token.
			var token = Session.CreateScriptToken("Import old groups", false);

			foreach (var childNode in node.SelectNodes(FixtureGroup.XmlName))
			{
				var fixtureGroup = new FixtureGroup((XmlNode) childNode);
			    if (IsGroupIdValid(fixtureGroup.TitanId))
			    {
			        RenumberGroup(fixtureGroup.TitanId, fixtureGroup.UserId);
			        titanUpdated = true;
			    }
			}

            // Runs after the number loop, because it finds groups by the user numbers just
            // applied.
            CheckForOldStyleGroupHandles();

            //We need this to update the gui, must be called after loading in the handles
            RefreshProperties();

			// old files did not have (any) support for typegroups
			var shouldCreateMightBeMissing = false;

			// Type-group entries need both an id and a fixture type attribute; a server fault on
			// one entry is logged and the rest continue.
			foreach (XmlNode typeGroupNode in node.SelectNodes("typeGroups/group"))
			{
				shouldCreateMightBeMissing = true;
				var idAttribute = typeGroupNode.SelectSingleNode("@id");
				var fixtureTypeAttribute = typeGroupNode.SelectSingleNode("@fixtureType");

				if (idAttribute != null && fixtureTypeAttribute != null)
				{
					try
					{
						this.TitanGroups.MigrateGroupToTypeGroup(token, int.Parse(idAttribute.Value));
						titanUpdated = true;
					}
					catch (FaultException ex)
					{
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
				}
			}

			// Missing type groups are generated only when the file contained at least one
			// type-group entry.
			if (shouldCreateMightBeMissing)
				this.TitanGroups.GenerateMissingTypeGroups(token);
		}

		/// <summary>
		/// Clears the handle map and menu properties before the base resets its own state.
		/// </summary>
		public override void Reset()
		{
			TitanIdMap.Clear();
			RefreshProperties();
			base.Reset();
		}

		/// <summary>
		/// The map is refreshed before syncing so handles loaded with the show are known before
		/// Titan groups are matched to them. The fixture index is rebuilt from those handles, and
		/// the map is refreshed once more after it.
		/// </summary>
		public override void InitialiseShow()
        {
            base.InitialiseShow();
			TitanIdMap.Refresh();
			SynchroniseHandlesWithTitan(null);
			
			RefreshFixtureToGroupsMap();
			TitanIdMap.Refresh();
		}

        /// <summary>
        /// Only the "PresetFlashes" handle group is scanned; handles loaded from the old format are
        /// linked to the group that now carries their old user number, when one exists.
        /// </summary>
        private void CheckForOldStyleGroupHandles()
        {
            foreach (var h in handleController["PresetFlashes"].AllHandles())
            {
                var groupHandle = h as GroupHandle;
                if (groupHandle != null && groupHandle.LoadedFromOldFile && TitanGroups.DoesUserNumberExist(groupHandle.OldFileFormatUserId))
                {
                    AcwUserNumber userNumber = groupHandle.OldFileFormatUserId;
                    var group = TitanGroups.GetGroupFromUserNumber(userNumber);
                    groupHandle.PatchUpOldStyleHandle(group.Id);
                }
            }
        }

        /// <summary>
        /// Moves the Connected and Disconnected subscriptions to the new session and passes the
        /// session on to child controllers that are Titan controllers, so they share it.
        /// </summary>
        public ITitanSession Session
	    {
            get { return session; }
            set {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;                    
                    session.Disconnected -= OnSessionDisconnected;
                }
                session = value;
                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                foreach (var controller in childControllers)
                    if (controller is ITitanController)
                        ((ITitanController) controller).Session = value;
	        }
	    }

        /// <summary>
        /// Null until the session connects; callers that do not check this assume a connected
        /// session.
        /// </summary>
        public virtual IGroups TitanGroups {
            get
            {
                return groupsClient?.Client;
            }
	    }

	    protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            groupsClient = this.Session.GetClient<IGroups>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            groupsClient = null;
        }

	    private bool disposed = false;
        
        /// <summary>
        /// The map is disposed only once, on the first disposing call; disposed is set and the base
        /// is called in the finally block even if releasing the map throws.
        /// </summary>
        public override void Dispose(bool disposing)
		{
		    try
		    {
		        if (disposing && !disposed)
		        {
		            TitanIdMap = null;
		        }
		    }
		    finally
		    {
                disposed = true;
		        base.Dispose(disposing);
            }
		}

        /// <summary>
        /// The cast throws for any handle that is not a group handle.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
		{
			var group = (GroupHandle)handle;
            return GetDescription(GetGroupInfo(group), shortDescription);
		}
        
        /// <summary>
        /// Example: user number 5 with name "Wash" gives "Wash" as the short form and "Group 5
        /// 'Wash'" as the long one; with no name both give "Group 5"; with no group information
        /// both give "Group".
        /// </summary>
        private static string GetDescription(GroupStateInfo info, bool shortDescription)
        {
            //Handle difference between full and progress descriptions
            if (info != null && info.GroupInfo != null)
            {
                if (!string.IsNullOrEmpty(info.GroupInfo.Name))
                {
                    if (shortDescription)
                        return info.GroupInfo.Name;
                    return string.Format("Group {0} '{1}'", info.GroupInfo.UserNumber, info.GroupInfo.Name);
                }
                return "Group " + info.GroupInfo.UserNumber;
            }
            return "Group";
        }

        /// <summary>
        /// Deletes each group handle's Titan group. When Titan reports the group cannot be deleted,
        /// the handle moves to "Unassigned" and an exception is thrown, which stops any remaining
        /// handles. A server fault is logged and the handle is released as if the delete had
        /// succeeded.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			foreach (var abstractHandle in handles)
			{
				var handle = 
					(abstractHandle as GroupHandle);
				if (handle != null)
				{
                    var unassignedHandle = false;
                    try
                    {
                        if (this.TitanGroups.DoesGroupExist(handle.TitanId))
                        {
                            unassignedHandle =
                                !this.TitanGroups.DeleteGroup(token, handle.TitanId);
                        }
                    }
                    catch (FaultException ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }

                    if (unassignedHandle)
                    {
                        // Move handle to unassigned rather than releasing it
                        this.handleController.MoveHandle(token, abstractHandle, "Unassigned", 0);
                    }
                    else
                    {
                        this.handleController.ReleaseHandle(token, abstractHandle);
                        RemoveInfoItem(handle.TitanId);
                        InfoItemDeleted(handle.TitanId);
                        // The index is rebuilt after the state item is removed, so the deleted
                        // group no longer appears for any fixture.
                        RefreshFixtureToGroupsMap();
                    }

                    SelectedGroupHandle = null;

                    if (unassignedHandle)
                    {
                        throw new ObvolinMenuUpRootReportException(
                            string.Format("{0} couldn't be deleted. This is because it is a type group or it is referenced by a pixel effect. The handle has been unassigned.", abstractHandle.Description));
                    }
				}
			}
		}
		
		/// <summary>
		/// Copies each group on the server, clears the copy's legend unless asked to keep it, and
		/// claims a new handle at the destination before copying the source handle's properties.
		/// Server faults are reported as a menu error.
		/// </summary>
		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			//Duplicate the handles
			foreach (var source in srcHandles)
			{
				var handle = source.Handle as GroupHandle;
				if (handle != null)
				{
				    try
				    {
				        int newTitanId;
                        newTitanId = this.TitanGroups.CopyGroup(token, handle.GroupId);
                        if (!copyLegend)
                            this.TitanGroups.RenameGroup(token, newTitanId, string.Empty);

                        lock (TitanIdMap)
                        {
                            var newHandle = new GroupHandle(destGroup, destPage, source.DestinationIndex, newTitanId);
                            //Add the new Handle to the list
                            handleController.ClaimHandle(token, newHandle);
                            //Duplicate the handle properties
                            newHandle.CopyProperties(handle);
                        }
				    }
				    catch (FaultException<TitanException> e)
				    {
				        throw new ObvolinMenuErrorReportException("Unable to copy Group.", e);
				    }
				}
			}
		}

		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			//Not supported
		}

		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
            // A group with no user number gets the next free one, starting from the current
            // number, before its handle moves.
            if(GetUserNumber(srcHandle) == AcwUserNumber.Empty)
		        SetUserNumber(token, srcHandle, GetNextFreeUserNumber(srcHandle, CurrentGroupUserNumber));
			handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
		}

		/// <summary>
		/// Comma-style list read from the "Global.GroupHandleGroups" property; a handle group is
		/// allowed when its name appears in that list.
		/// </summary>
		string AllowedHandleGroups { get { return Provider.GetPropertyString("Global.GroupHandleGroups"); } }
		public bool IsAllowedGroup(Handle handle, string group)
		{
			return ActionParameter.SplitStringList(AllowedHandleGroups, true).Contains(group);
		}

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
		}
		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			// The cast throws for non-group handles; the name is sent straight to Titan, and the
			// local info is refreshed later by the group-changed event.
			var grouphandle = (GroupHandle) handle;
            TitanGroups.RenameGroup(token, grouphandle.GroupId, newLegend);
		}

		public string GetLegend(Handle handle)
		{
			var grouphandle = (GroupHandle)handle;
			var info = this.GetGroupInfoFromTitanId(grouphandle.GroupId);
			if (info != null && info.GroupInfo != null)
				return info.GroupInfo.Name;
			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			var grouphandle = (GroupHandle) handle;
			TitanGroups.SetGroupIcon(token, grouphandle.GroupId, iconId);
		}

       

        public int GetIconId(Handle handle)
		{
			var grouphandle = (GroupHandle)handle;
			var info = this.GetGroupInfoFromTitanId(grouphandle.GroupId);
			if (info != null && info.GroupInfo != null)
				return info.GroupInfo.IconId;
			return 0;
		}

		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			var grouphandle = (GroupHandle)handle;

			if (grouphandle != null) {
                this.TitanGroups.SetGroupHalo(token, grouphandle.GroupId, newHalo);
			}
		}
		/// <summary>
		/// Falls back to AcwColour.Empty for both the stored halo and the result when no group
		/// information is loaded.
		/// </summary>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			var info = (GetInfo(handle)) as GroupStateInfo;
			if (info != null && info.GroupInfo != null)
				return haloView.GetDisplayHalo(info.GroupInfo.Halo, AcwColour.Empty);
			return AcwColour.Empty;
		}

		public StateInfo GetInfo(Handle handle)
		{
			var grouphandle = (GroupHandle)handle;
            
		    return this.GetGroupInfoFromTitanId(grouphandle.GroupId);
		}

		public GroupStateInfo GetGroupInfo(GroupHandle handle)
		{
			return (GroupStateInfo) GetInfo(handle);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
            //Not supported
		}
		public void DeRegisterInfoClient(object client, Handle handle)
		{
            //Not supported
        }

		/// <summary>
		/// Any handle that is not a group handle, or whose group has not loaded, reports user
		/// number 0.
		/// </summary>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			var grouphandle = handle as GroupHandle;
			GroupStateInfo info = null;
			if (grouphandle != null)
			{
				info = GetGroupInfoFromTitanId(grouphandle.GroupId);
			}
			if (info != null && info.GroupInfo != null)
			{
				return info.GroupInfo.UserNumber;
			}
			return 0;
		}

		/// <summary>
		/// A number is free when no group uses it or when it is this handle's own current number;
		/// with no Titan connection nothing counts as free.
		/// </summary>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
            if(this.TitanGroups != null)
            {
                var grouphandle = handle as GroupHandle;
                if(grouphandle != null)
                {
                    var info = grouphandle.Info;
                    if(info != null && info.GroupInfo != null && info.GroupInfo.UserNumber == userNumber)
                        return true;
                }

                return !this.TitanGroups.DoesUserNumberExist(userNumber);
            }

		    return false;
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
		    return this.TitanGroups.GetNextFreeGroupUserNumber(start, true);
		}

        public bool CanSetUserNumber
        {
            get { return true; }
        }

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			var grouphandle = (GroupHandle)handle;
			RenumberGroup(grouphandle.GroupId, userNumber);
		}
        
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            TitanGroups.SetGroupUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// Maps group ids to their current user numbers; handles without loaded information are
        /// skipped, and a duplicate id keeps its last value.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
		    var mapping = new Dictionary<int, AcwUserNumber>();
		    foreach (var info in handles.Select(h => (GroupStateInfo) GetInfo(h)))
                if (info != null && info.GroupInfo != null)
		        {
		            mapping[info.GroupInfo.Id] = info.GroupInfo.UserNumber;
                }
		    return mapping;
		}

		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(
			IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, 
			ref AcwUserNumber start, bool first)
		{
			// Every handle passed in must be a group handle, or the cast throws once the sequence
			// is enumerated.
			var ids = handles.Select(h => ((GroupHandle) h).GroupId);
			var idsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((GroupHandle) h).GroupId));
		    return TitanGroups.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
		}

		/// <summary>
		/// Returns nothing while disconnected. The type argument is not used to filter; a handle is
		/// included when it is non-null and either assigned or includeUnassignedHandles is true.
		/// </summary>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			var handles = new List<Handle>();
            if (TitanGroups != null)
            {
                foreach (var handle in TitanIdMap.AllHandles)
                {
                    if (handle != null && handle.Group != "Unassigned" | includeUnassignedHandles)
                        handles.Add(handle);
                }
            }
			return handles;
		}

		[MenuAction("GetAllGroupHandles")]
		public IEnumerable<GroupHandle> GetAllGroupHandles()
		{
			return TitanIdMap.AllHandles;
		}

		/// <summary>
		/// Returns null when no group has the number or its state item is missing.
		/// </summary>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			var info = GetInfoFromUserNumber(userNumber);
			if (info != null)
			{
				return GetGroupHandle(info.GroupInfo.Id);
			}
			return null;
		}

		public Handle GetHandleFromId(int id)
		{
		    return GetGroupHandle(id);
		}

		/// <summary>
		/// Unknown ids are dropped; the remaining handles are ordered by user number before the
		/// handle controller quick-assigns them.
		/// </summary>
		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
		{
			var handles = new List<Handle>();
			if (titanIds == null || !titanIds.Any())
				return handles;

			foreach (var titanId in titanIds)
			{
				var handle = GetGroupHandle(titanId);
				if (handle != null)
				{
					handles.Add(handle);
				}
			}

			if (handles.Any())
			{
				handles = handles.OrderBy(x => x.UserNumber).ToList();
				handleController.QuickAssign(handles, unassigned);
			}
			return handles;
		}
        
        /// <summary>
        /// Lookups go through the mapping lock so they do not run while an update is rewriting the
        /// info and the fixture index.
        /// </summary>
        public GroupStateInfo GetGroupInfoFromTitanId(int titanId)
        { 
            lock (fixtureGroupMappingLock)
		    {
		        return GetInfoItem(titanId);
            }
        }
        
		protected override GroupStateInfo CreateInfoItem()
		{
			return new GroupStateInfo();
		}

		/// <summary>
		/// Locks the mapping first and the info object second; keeping that order across callers
		/// keeps this update and the selection handlers from waiting on each other in opposite
		/// orders.
		/// </summary>
		protected override void UpdateInfoItem(int id, GroupStateInfo infoObject)
		{
			lock (fixtureGroupMappingLock)
			{
				lock (infoObject)
				{
					UpdateInfoItemMarshalled(id, infoObject);
				}
			}
		}

		protected override void UpdateInfoItemMarshalled(int id, GroupStateInfo info)
		{
			// Skipped while disconnected or when the id is invalid. A not-found fault marks the
			// item deleted; other communication failures are logged and the stale information is
			// kept.
			if (TitanGroups != null && IsGroupIdValid(id))
			{
				try
				{
				    var newInformation = TitanGroups.GetGroup(id);
					UpdateInfoItem(info, newInformation);
				}
				catch (FaultException<TitanNotFoundException> ex)
				{
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                    InfoItemDeleted(id);
				}
				catch (CommunicationException ex)
				{
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
			}
		}

		/// <summary>
		/// Replaces a group's information and propagates the change. A change of master level on
		/// the current output stream, or of scale, clears the handle's level match so the fader has
		/// to match again. On a first update the previous list is empty, so every fixture is added
		/// to the index.
		/// </summary>
		private void UpdateInfoItem(GroupStateInfo groupInfo, GroupInformation newGroupInformation)
		{
            var previousFixtureIds = groupInfo?.GroupInfo?.FixtureIds ?? new List<int>();
            if (groupInfo.GroupInfo != null)
            {
                if (groupInfo.GroupInfo.MasterInfo.Levels[this.CurrentOutputStream].Level !=
                        newGroupInformation.MasterInfo.Levels[this.CurrentOutputStream].Level ||
                    groupInfo.GroupInfo.MasterInfo.Scale != newGroupInformation.MasterInfo.Scale)
                {
                    this.GetGroupHandle(groupInfo.GroupInfo.Id).IsMatched = false;
                }
            }
			groupInfo.GroupInfo = newGroupInformation;
            // Must come after the new information is assigned, because the selection refresh it
            // may trigger reads the new fixture list.
            UpdateFixtureToGroupMap(groupInfo, previousFixtureIds, groupInfo.GroupInfo.FixtureIds);
			groupInfo.OnUpdated();
		    // Missing levels report an empty client id to the fader listeners.
		    var leveledClientId = groupInfo.GroupInfo.MasterInfo.Levels?[this.CurrentOutputStream].LevelSetByClientId ?? AcwClientId.Empty;
            groupInfo.OnFaderUpdated(leveledClientId);
		}

		/// <summary>
		/// Queues an asynchronous refresh of the group's info and makes sure a handle exists,
		/// creating one in "Unassigned" for a new group.
		/// </summary>
		private void fixtures_GroupChanged(object sender, EventArgs<GroupInformation> e)
		{
			UpdateInfoItemAsync(e.Data.Id);
            GetHandleFromId(e.Data.Id);
		}

		/// <summary>
		/// Null when no group has the number; otherwise the state item for that group, which may
		/// itself be null if it has not been created.
		/// </summary>
		public GroupStateInfo GetInfoFromUserNumber(AcwUserNumber userNumber)
		{
            GroupStateInfo info = null;
            if (this.TitanGroups.DoesUserNumberExist(userNumber))
		    {
			    var fInfo = TitanGroups.GetGroupFromUserNumber(userNumber);
			    info = GetGroupInfoFromTitanId(fInfo.Id);
		    }
		    return info;
		}

		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
            throw new NotSupportedException();
		}
	    
	    /// <summary>
	    /// Flash and swop calls forward the group's Titan id and this client's id; non-group
	    /// handles are ignored.
	    /// </summary>
	    [MenuAction("Flash", null, false, MenuAPIVisibility.None)]
		public void Flash(Handle handle, bool enable)
		{
            var groupHandle = handle as GroupHandle;
            if (groupHandle != null)
                TitanGroups.Flash(groupHandle.TitanId, enable, this.Session.ClientId);
		}
		
	    [MenuAction("FlashTimed", null, false, MenuAPIVisibility.None)]
		public void FlashTimed(Handle handle, bool enable)
		{
            var groupHandle = handle as GroupHandle;
            if (groupHandle != null)
                TitanGroups.FlashTimed(groupHandle.TitanId, enable, this.Session.ClientId);
		}

		[MenuAction("Swop", null, false, MenuAPIVisibility.None)]
		public void Swop(Handle handle, bool enable)
		{
			var groupHandle = handle as GroupHandle;
			if (groupHandle != null)
				TitanGroups.Swop(groupHandle.TitanId, enable, this.Session.ClientId);
		}

		/// <summary>
		/// Fader flashes also send the current programmers and output stream, under a labelled
		/// token.
		/// </summary>
		[MenuAction("FlashFader", null, false, MenuAPIVisibility.None)]
		public void FlashFader(Handle handle, bool enable)
		{
			var groupHandle = handle as GroupHandle;
			if (groupHandle != null)
				TitanGroups.FlashFader(this.Session.CreateToken("Flash Fader"), groupHandle.TitanId, 
					enable, this.Session.ClientId, Programmers.CurrentProgrammerIds, 
                    CurrentOutputStream);
		}

		[MenuAction("FlashFaderTimed", null, false, MenuAPIVisibility.None)]
		public void FlashFaderTimed(Handle handle, bool enable)
		{
			var groupHandle = handle as GroupHandle;
			if (groupHandle != null)
				TitanGroups.FlashFaderTimed(this.Session.CreateToken("Flash Fader Timed"), groupHandle.TitanId, 
					enable, this.Session.ClientId, Programmers.CurrentProgrammerIds, 
                    CurrentOutputStream);
		}

        
		/// <summary>
		/// Keeps only selected fixtures that belong to the given groups. Each group contributes its
		/// fixture ids and the ids of those fixtures' cells; every other selected id is deselected.
		/// Example: groups hold fixtures {1,2} and the selection is {1,3} gives 3 deselected.
		/// </summary>
		[MenuAction("MaskSelectionByGroup", "Mask Selection", false, MenuAPIVisibility.None)]
		public void MaskSelectionByGroup(IEnumerable<Handle> handles)
		{
			var maskedSelection = new List<int>();
            //Get all selected GroupInfoItem
            foreach (var handle in handles)
            {
                var groupHandle = handle as GroupHandle;
                if (groupHandle != null)
                {
	                var groupHandleFixtures = this.fixtureController.GetFixtureHandles(
		                groupHandle.Info.GroupInfo.FixtureIds);

	                foreach (var fixtureHandle in groupHandleFixtures)
                    {
                        maskedSelection.Add(fixtureHandle.FixtureId);
                        maskedSelection.AddRange(fixtureHandle.Info.FixtureInfo.Cells.Select(item => item.Key));
                    }
                }
            }
            //itterate all fixtures in the selection and check if the fixture is in the list of the masking groups 
            var except = this.selectionController.ContextSelection.GetAllSelectedFixtureIds().Except(maskedSelection);
            this.selectionController.ContextSelection.DeSelectFixturesWithTitanIds(except, new SelectionPattern());
        }
    }
}
