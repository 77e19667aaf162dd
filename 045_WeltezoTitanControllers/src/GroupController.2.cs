/*
 * Keeps a local cache of groups held by the remote IGroups service, places each group on a
 * GroupHandle, and exposes menu actions to store, recall, merge, replace, renumber, rename, delete
 * and level groups. Remote changes reach UpdateInfoItem through the GroupChanged event and the
 * info base class, which update FixtureToGroupMapping; selection events then use that map to
 * update each group's SelectedFixtureIds, and RefreshGroupSelectionState turns the result into the
 * handle's Selected flag. FixtureToGroupMapping is guarded by fixtureGroupMappingLock, and
 * TitanIdMap is locked on itself. The menu properties carry the pending user number, name and
 * source group between the store, edit and renumber menus. TitanGroups stays null until the
 * session connects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Registers itself with the handle controller as the actions provider for GroupHandle, so
	/// copy, move, delete, legend, icon, halo and user number requests on group handles land in the
	/// IHandleFunctionProvider members below.
	/// </summary>
	[MenuProvider("Group")]
	public class GroupController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
	{
		#region Private Fields

		#region Handles

		/// <summary>
		/// The HandleController for this controller
		/// </summary>
		protected HandleController handleController;

		/// <summary>
		/// The fixture controller used by this controller
		/// </summary>
		protected FixtureController fixtureController;

		/// <summary>
		/// Controller for fixture selections
		/// </summary>
		protected FixtureSelectionController selectionController;

		/// <summary>
		/// Private Titan ID to Handle map
		/// </summary>
		private TitanToHandleMap<GroupHandle> titanIdMap;

		/// <summary>
		/// Gets or sets the titan id map
		/// </summary>
		/// <value>The titan id map</value>
		private TitanToHandleMap<GroupHandle> TitanIdMap
		{
			// Reads the map without locking; callers that need a consistent view lock on the
			// returned map, as GetGroupHandle and ClaimHandle do.
			get { return titanIdMap; }
			set
			{
				// The previous map is disposed before it is replaced, so assigning null (as
				// Dispose does) releases the current map, and assigning a new map never leaves the
				// old one alive.
				if (titanIdMap != null)
				{
					titanIdMap.Dispose();
				}

				titanIdMap = value;
			}
		}

		/// <summary>
		/// Gets or sets the group edit fixture selection.
		/// </summary>
		/// <value>The group edit fixture selection.</value>
		protected FixtureSelectionEditor GroupEditSelection { get; set; }

		#endregion

		#region Menu Properties

		/// <summary>
		/// Exposed to the menu system by the attribute so menus can convert between displayed and
		/// stored user numbers.
		/// </summary>
		[MenuPropertyConverter("UserNumberConverter")]
		private readonly UserNumberConverter userNumberConverter = new UserNumberConverter();

		///  <summary>
		///  Users who add in fixtures at the same time as a background thread is creating a fixture to group list spec out.
		///  This Mutex prevents such exceptions.
		///  </summary>
		private object fixtureGroupMappingLock = new object();

		#region Store

		/// <summary>
		/// The 'id' of the selected groups
		/// </summary>
		[MenuProperty("CurrentGroupId", false)]
		private readonly MenuProperty<int> currentGroupId = new MenuProperty<int>(0);

		/// <summary>
		/// Whether a group with the <see cref="CurrentGroupId"/> exists.
		/// </summary>
		[MenuProperty("CurrentGroupExists", false)]
		private readonly MenuProperty<bool> currentGroupExists = new MenuProperty<bool>(false);

		/// <summary>
		/// The user number of the target local group
		/// </summary>
		[MenuProperty("CurrentGroupUserNumber", false)]
		private readonly MenuProperty<AcwUserNumber> currentGroupUserNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(1));

		/// <summary>
		/// Published to menus as "Numeric.IsValid"; RefreshProperties resets it to false.
		/// </summary>
		[MenuProperty("Numeric.IsValid", false)]
		private readonly MenuProperty<bool> numericIsValid = new MenuProperty<bool>(false);

		/// <summary>
		/// The current group name
		/// </summary>
		[MenuProperty("CurrentGroupName", false)]
		private readonly MenuProperty<string> currentGroupName = new MenuProperty<string>(string.Empty);

		/// <summary>
		/// The preview group name
		/// </summary>
		[MenuProperty("PreviewGroupName", false)]
		private readonly MenuProperty<string> previewGroupName = new MenuProperty<string>(string.Empty);

		#endregion

		#region Edit, Renumber and Delete

		/// <summary>
		/// The id of the source group
		/// </summary>
		[MenuProperty("SourceId", false)]
		private readonly MenuProperty<int> sourceGroupId = new MenuProperty<int>(0);

		/// <summary>
		/// The user number of the source group
		/// </summary>
		[MenuProperty("SourceGroupUserNumber", false)]
		private readonly MenuProperty<AcwUserNumber> sourceGroupUserNumber = new MenuProperty<AcwUserNumber>((AcwUserNumber)1);

		#endregion

		#region Recall

		/// <summary>
		/// The currently selected group in the recall menu.
		/// </summary>
		[MenuProperty("SelectedGroupHandle", false)]
		private readonly MenuProperty<GroupHandle> selectedGroupHandle = new MenuProperty<GroupHandle>(null);


		#endregion

		#endregion

		#region Misc fields

		/// <summary>
		/// One instance is kept for the controller so AddGroupInRandomOrder draws from a single
		/// sequence across calls.
		/// </summary>
		private Random random = new Random();

		#endregion

		#endregion Private Fields

		#region Constructor

		/// <summary>
		/// Wiring order matters: Session comes from the fixture controller before any remote call,
		/// TitanIdMap must exist before Reset clears it, and the event subscriptions keep
		/// SelectedFixtureIds current from the first selection change onward.
		/// </summary>
		public GroupController(HandleController handles, FixtureController fixtures, FixtureSelectionController selectionController) : base(true)
		{
			handleController = handles;

			fixtureController = fixtures;
			// Assigning Session hooks its Connected and Disconnected events, which create and drop
			// the IGroups client behind TitanGroups.
			Session = fixtures.Session;
			TitanIdMap = new TitanToHandleMap<GroupHandle>(handleController);
			// Constructed without duplicate values, so adding the same fixture and group pair
			// twice keeps a single entry.
			FixtureToGroupMapping = new MultiDictionary<int, GroupStateInfo>(false);

			this.selectionController = selectionController;
			fixtures.GroupChanged += fixtures_GroupChanged;

			// Incremental selection changes are applied per fixture; a change of context selection
			// triggers a full rebuild through the second handler.
			selectionController.ContextSelection.SelectionChanged += Selection_FixtureSelectionChanged;
			selectionController.ContextSelection.ContextSelectionChanged += SelectionManager_ContextSelectionChanged;

			// From here on the handle controller routes GroupHandle operations to this controller.
			handleController.RegisterHandleActionsController(typeof (GroupHandle), this);

			// A separate named selection used by the edit menu to show a group's fixtures without
			// touching the context selection; it shares the selection controller's history.
			GroupEditSelection = new FixtureSelectionEditor("GroupEditSelection", handles, fixtures, selectionController.History);
			selectionController.RegisterSelection("GroupEditSelection", GroupEditSelection);

			RegisterInterfaces();
			// Clears the handle map and resets all menu properties, then lets the base class reset
			// its info items.
			Reset();
		}

		/// <summary>
		/// Private constructor used when deserialising from the controller model
		/// </summary>
		protected GroupController() : base(false)
		{
		}

		#endregion

		#region Registration

		/// <summary>
		/// Publishes the controller under "Group.Controller", registers its MenuAction methods, and
		/// declares the "Group.GroupSelected" event that SetCurrentGroup fires.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Group.Controller", this);
			Provider.RegisterProvider(this);

			Provider.RegisterEvent("Group.GroupSelected");
		}

		/// <summary>
		/// Passes through to the fixture controller; the current programmer ids and blind flag sent
		/// with master and store calls come from here.
		/// </summary>
		public ProgrammerController Programmers
		{
			get { return fixtureController.Programmers; }
		}

		#endregion

		#region Reset / Clear

		/// <summary>
		/// Reset properties
		/// </summary>
		protected override void RefreshProperties()
		{
			// CurrentGroupId -1 marks "no group"; IsGroupIdValid rejects negative ids without a
			// remote call.
			CurrentGroupUserNumber = (AcwUserNumber)1;
			CurrentGroupId = -1;
			CurrentGroupExists = false;
			CurrentGroupName = "";
			PreviewGroupName = "";
			NumericIsValid = false;

			SelectedGroupHandle = null;
		}

		/// <summary>
		/// Does nothing while TitanGroups is null. For each remote group it makes sure a handle
		/// exists (GetGroupHandle claims one in "Unassigned" when missing), then ensures and fills
		/// the info item. The handleType argument isn't read.
		/// </summary>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			if (TitanGroups != null)
			{
				bool mismatch, sync;
				StateInfo info;

				foreach (GroupInformation group in TitanGroups.Groups)
				{
					GetGroupHandle(group.Id);

					EnsureItemExists(group.Id, GetInfoOptions.None, out mismatch, out sync, out info);
					try
					{
						UpdateInfoItem(info, group);
					}
					finally
					{
						if (info != null)
						{
							// Runs in finally so the info item is marked initialised even when
							// UpdateInfoItem throws.
							info.SignalInitialised();
						}
					}
				}
			}
		}

		#endregion

		#region Titan Interaction

		/// <summary>
		/// A MultiDictionary mapping the fixture ids to the group informations that require them
		/// </summary>
		protected MultiDictionary<int, GroupStateInfo> FixtureToGroupMapping { get; set; }

		/// <summary>
		/// Updates the fixture to groups map completely.
		/// </summary>
		private void RefreshFixtureToGroupsMap()
		{
			// Full rebuild under the mapping lock, including unassigned handles; groups whose info
			// or GroupInfo is still null contribute nothing. InitialiseShow and Delete call it.
			lock (fixtureGroupMappingLock)
			{
				FixtureToGroupMapping.Clear();

				foreach (GroupHandle handle in GetAllHandles(typeof (GroupHandle), true))
				{
					var info = handle.Info;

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
		/// Updates the fixture to groups map for a single group
		/// </summary>
		/// <param name="groupInfo">The group info to update.</param>
		/// <param name="oldFixtureIds">The original list of fixtures.</param>
		/// <param name="newFixtureIds">The new list of fixtures.</param>
		private void UpdateFixtureToGroupMap(GroupStateInfo groupInfo, IEnumerable<int> oldFixtureIds, IEnumerable<int> newFixtureIds)
		{
			// A null old list skips the whole update. UpdateInfoItem passes an empty list for a
			// group seen for the first time, so all its fixtures count as added.
			if (oldFixtureIds != null)
			{
				// Tracks whether the group's selected set actually changed; Set.Remove and Set.Add
				// return false when nothing changed, so an unchanged group is not refreshed.
				bool fireChange = false;

				lock (fixtureGroupMappingLock)
				{
					// Example:
					//		old		= 1,2,3
					//		new		= 2,3,5
					// removed		= 1
					// added		= 5
					//
					// Remove information for 1

					foreach (var removedFixtureId in oldFixtureIds.SetDifference(newFixtureIds))
					{
						FixtureToGroupMapping.Remove(removedFixtureId, groupInfo);
						// The non-short-circuit | evaluates Remove even after fireChange is
						// already true; with || the later removals would be skipped.
						fireChange = fireChange | groupInfo.SelectedFixtureIds.Remove(removedFixtureId);
					}

					// Add information for 5 (2,3 will be ignored as the same)
					foreach (var addedFixtureId in newFixtureIds.SetDifference(oldFixtureIds))
					{
						FixtureToGroupMapping.Add(addedFixtureId, groupInfo);

						// An added fixture counts as selected for this group only when it is
						// already in the context selection.
						if (selectionController.ContextSelection.Contains(addedFixtureId))
						{
							fireChange = fireChange | groupInfo.SelectedFixtureIds.Add(addedFixtureId);
						}
					}
				}

				// The refresh runs after the lock is released, so handle updates happen outside
				// fixtureGroupMappingLock.
				if (fireChange)
				{
					RefreshGroupSelectionState(groupInfo);
				}
			}
		}

		/// <summary>
		/// Handles when the fixture selection changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Selection_FixtureSelectionChanged(object sender, EventArgs e)
		{
			// Applies only the fixtures that left and joined the full selection instead of
			// rebuilding everything. Groups are gathered into a set so each affected group is
			// refreshed once, after the lock is released.
			FixtureSelectionChangedEventArgs eventArgs = e as FixtureSelectionChangedEventArgs;

			Set<GroupStateInfo> sourcesUpdated = new Set<GroupStateInfo>();

			lock (fixtureGroupMappingLock)
			{
				// First lets find all of the removed fixtures/groups
				var removedFixturesIds = eventArgs.FullSelectionRemovedFixtures.Select(item => item.Handle);

				// Removals are applied before additions, so a fixture reported in both lists ends
				// up selected. A fixture that belongs to no group yields no entries from the
				// multi-map.
				foreach (FixtureHandle fixture in removedFixturesIds)
				{
					// The fixture has been removed, so take it out of the selected fixtures of its groups
					foreach (GroupStateInfo group in FixtureToGroupMapping[fixture.FixtureId])
					{
						group.SelectedFixtureIds.Remove(fixture.FixtureId);
						sourcesUpdated.Add(group);
					}
				}

				// Now, find the groups/fixtures that have been added
				var addedFixtureIds = eventArgs.FullSelectionAddedFixtures.Select(item => item.Handle);

				foreach (FixtureHandle fixture in addedFixtureIds)
				{
					// The fixture has been added, so put it into the selected fixtures of its groups
					foreach (GroupStateInfo group in FixtureToGroupMapping[fixture.FixtureId])
					{
						group.SelectedFixtureIds.Add(fixture.FixtureId);
						sourcesUpdated.Add(group);
					}
				}
			}

			// Update the groups that have been affected
			foreach (GroupStateInfo info in sourcesUpdated)
			{
				RefreshGroupSelectionState(info);
			}
		}

		/// <summary>
		/// Handles the ContextSelectionChanged event of the SelectionManager control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void SelectionManager_ContextSelectionChanged(object sender, EventArgs e)
		{
			// A change of context selection can replace the whole selection, so every group's list
			// is rebuilt rather than patched.
			RefreshAllGroupSelectedFixtureLists();
		}

		/// <summary>
		/// Rebuilds the selected fixture lists of all groups
		/// </summary>
		private void RefreshAllGroupSelectedFixtureLists()
		{
			// Groups that had selected fixtures are cleared and recorded first, so a group that
			// loses all its selection is still refreshed. Example: group A had {1,2}, the new
			// selection is {5}, and 5 belongs to group B: A ends empty and B holds {5}, and both
			// are refreshed.
			Set<GroupStateInfo> infos = new Set<GroupStateInfo>();
			lock (fixtureGroupMappingLock)
			{
				foreach (GroupStateInfo info in infoMap.Values)
				{
					if (info.SelectedFixtureIds.Count > 0)
					{
						info.SelectedFixtureIds.Clear();
						infos.Add(info);
					}
				}

				foreach (FixtureHandle fixture in selectionController.ContextSelection.AllSelectedFixtures)
				{
					foreach (GroupStateInfo info in FixtureToGroupMapping[fixture.FixtureId])
					{
						info.SelectedFixtureIds.Add(fixture.FixtureId);
						infos.Add(info);
					}
				}
			}

			foreach (GroupStateInfo info in infos)
			{
				RefreshGroupSelectionState(info);
			}
		}

		/// <summary>
		/// A handle shows as selected only when every fixture of the group is selected (state
		/// Full); a partly selected group shows as not selected. GetGroupHandle may claim an
		/// "Unassigned" handle if none is mapped yet.
		/// </summary>
		private void RefreshGroupSelectionState(GroupStateInfo info)
		{
			info.RefreshSelectionState();

			GroupHandle handle = GetGroupHandle(info.GroupInfo.Id);
			if (handle != null)
			{
				handle.Selected = info.SelectionState == GroupStateInfo.SelectionStates.Full;
			}
		}

		#endregion

		#region Group master / Recall Menu Interactions

		#region Query

		/// <summary>
		/// Query whether any user groups are recalled
		/// </summary>
		/// <returns></returns>
		[MenuAction("HasUserSelectedGroups", typeof (TestHandler))]
		public bool HasUserSelectedGroups()
		{
			// Read under the base class's itemMapLock. UserSelected is set by the recall paths
			// (ApplyGroup, RecallGroups, PreviewGroup) and cleared by RemoveOnly.
			lock (itemMapLock)
			{
				return infoMap.Values.Cast<GroupStateInfo>().Any(info => info != null && info.UserSelected);
			}
		}

		/// <summary>
		/// Returns the remote ids of user-selected groups, the form RestoreUserSelectedGroups
		/// accepts back.
		/// </summary>
		public List<int> GetUserSelectedGroups()
		{
			lock (itemMapLock)
			{
				return infoMap.Values.Cast<GroupStateInfo>().Where(info => info != null && info.GroupInfo != null && info.UserSelected).Select(info => info.GroupInfo.Id).ToList();
			}
		}

		/// <summary>
		/// Ids with no cached info are skipped. Only UserSelected and the selection state are
		/// restored; handle Selected flags are not touched here.
		/// </summary>
		internal void RestoreUserSelectedGroups(List<int> groupIds)
		{
			foreach (int titanId in groupIds)
			{
				GroupStateInfo info = GetGroupInfoFromTitanId(titanId);

				if (info != null)
				{
					info.UserSelected = true;
					info.RefreshSelectionState();
				}
			}
		}

		/// <summary>
		/// Gets the currently selected groups as handles
		/// </summary>
		/// <returns></returns>
		public IEnumerable<GroupHandle> GetSelectedGroupHandles(bool userSelected, bool sorted)
		{
			// With userSelected the test is the UserSelected flag; otherwise a group qualifies
			// only when fully selected. Handles without cached info are left out.
			List<GroupHandle> handles = new List<GroupHandle>();

			foreach (GroupHandle groupHandle in TitanIdMap.AllHandles)
			{
				var info = GetGroupInfoFromTitanId(groupHandle.TitanId);

				if (info != null)
				{
					if (userSelected)
					{
						if (info.UserSelected) 
						{ 
							handles.Add(groupHandle);
						}
					}
					else if (info.SelectionState == GroupStateInfo.SelectionStates.Full)
					{
						handles.Add(groupHandle);
					}
				}
			}

			if (sorted)
			{
				// Sorting puts user-selected groups first, then groups with more selected
				// fixtures.
				handles.Sort(StatusOrder);
			}
			return handles;
		}

		/// <summary>
		/// Returns 0 when either group has no info, so such groups keep no defined place. Example:
		/// A user-selected with 2 selected fixtures versus B not user-selected with 10 gives -1 (A
		/// first); two unselected groups with 3 and 7 gives 1, putting the 7 first because the
		/// comparison is reversed (B against A).
		/// </summary>
		private int StatusOrder(GroupHandle a, GroupHandle b)
		{
			GroupStateInfo infoA = GetGroupInfoFromTitanId(a.TitanId);
			if (infoA == null)
			{
				return 0;
			}
			GroupStateInfo infoB = GetGroupInfoFromTitanId(b.TitanId);
			if (infoB == null)
			{
				return 0;
			}
			if (infoA.UserSelected && !infoB.UserSelected)
			{
				return -1;
			}
			else if (infoB.UserSelected && !infoA.UserSelected)
			{
				return 1;
			}

			return infoB.SelectedFixtureIds.Count.CompareTo(infoA.SelectedFixtureIds.Count);
		}

		#endregion

		#region Persistent Recall Menu Interactions

		/// <summary>
		/// The 'id' of the selected groups
		/// </summary>
		public int CurrentGroupId
		{
			// These wrappers read and write the MenuProperty fields, so every change is also
			// visible to the menu system under the property names declared above.
			get { return currentGroupId.Value; }
			set { currentGroupId.Value = value; }
		}

		/// <summary>
		/// Whether a group with the <see cref="CurrentGroupId"/> exists.
		/// </summary>
		public bool CurrentGroupExists
		{
			get { return currentGroupExists.Value; }
			set { currentGroupExists.Value = value; }
		}

		/// <summary>
		/// The user number of the target local group
		/// </summary>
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
		/// The current group name
		/// </summary>
		private string CurrentGroupName
		{
			get { return currentGroupName.Value; }
			set { currentGroupName.Value = value; }
		}

		/// <summary>
		/// The preview group name
		/// </summary>
		private string PreviewGroupName
		{
			get { return previewGroupName.Value; }
			set { previewGroupName.Value = value; }
		}

		/// <summary>
		/// The id of the source group
		/// </summary>
		public int SourceGroupId
		{
			get { return sourceGroupId.Value; }
			set { sourceGroupId.Value = value; }
		}

		/// <summary>
		/// The user number of the source group
		/// </summary>
		public AcwUserNumber SourceGroupUserNumber
		{
			get { return sourceGroupUserNumber.Value; }
			set { sourceGroupUserNumber.Value = value; }
		}

		/// <summary>
		/// The currently selected group in the recall menu.
		/// </summary>
		private GroupHandle SelectedGroupHandle
		{
			get { return selectedGroupHandle.Value; }
			set { selectedGroupHandle.Value = value; }
		}

		/// <summary>
		/// The handle is addressed by handle group and index; a non-group or empty position does
		/// nothing. Active is cleared locally before the remote master is removed, and the recall
		/// selection is cleared.
		/// </summary>
		[MenuAction("KillGroupMaster", "Release Group Master", false)]
		public void KillGroupMaster(string group, int index)
		{
			GroupHandle handle = handleController.GetHandle(group, index) as GroupHandle;

			if (handle == null)
			{
				return;
			}

			handle.Active = false;

			TitanGroups.RemoveGroupMaster(Session.CreateToken(), handle.GroupId);
			SelectedGroupHandle = null;
		}

		[MenuAction("ResetAllMasters", "Release all Group Masters", false)]
		public void ResetAllMasters()
		{
			// Resets every group master for the current programmers, passing the blind flag so
			// only the active output context is reset.
			TitanGroups.ResetGroupMasters(Session.CreateToken(), fixtureController.Programmers.CurrentProgrammerIds, false, fixtureController.Programmers.BlindActive);
		}

		/// <summary>
		/// Non-group handles are ignored.
		/// </summary>
		[MenuAction("ResetMaster", "Reset Master", false)]
		public void ResetMaster(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				TitanGroups.ResetGroupMaster(Session.CreateToken(), grouphandle.GroupId, fixtureController.Programmers.CurrentProgrammerIds, false, fixtureController.Programmers.BlindActive);
			}
		}

		/// <summary>
		/// Pick-up behaviour for absolute fader moves: a SetFader value is only applied once the
		/// physical fader has been matched to the group's level, as judged remotely with the given
		/// accuracy. Relative adjustments pass straight through. UpdateInfoItem clears IsMatched
		/// when the level or scale changes elsewhere, which forces a new pick-up.
		/// </summary>
		[MenuAction("SetGroupFaderLevel", "Change Group Level", false)]
		public void SetGroupFaderLevel(string group, int index, LevelAdjust value, float accuracy)
		{
			GroupHandle handle = handleController.GetHandle(group, index) as GroupHandle;
			if (handle == null)
			{
				return;
			}

			if (value.Adjustment == AdjustmentType.SetFader && !handle.IsMatched)
			{
				handle.IsMatched = TitanGroups.IsGroupLevelMatched(handle.GroupId, value, accuracy);
			}

			if (value.Adjustment != AdjustmentType.SetFader || handle.IsMatched)
			{
				AdjustGroupFaderLevel(handle, value);
			}
		}

		/// <summary>
		/// Returns quietly when the group has no cached info. The wasZeroed list is built in the
		/// group's fixture order, so the remote call can pair each flag with the fixture at the
		/// same position.
		/// </summary>
		public void AdjustGroupFaderLevel(GroupHandle handle, LevelAdjust level)
		{
			GroupStateInfo current = GetGroupInfo(handle);
			if (current == null || current.GroupInfo == null)
			{
				return;
			}

			AcwGroupMasterType oldLevelType = current.GroupInfo.MasterInfo.Type;

			IEnumerable<int> fixtureIds = current.GroupInfo.FixtureIds;
			List<bool> wasZeroed = new List<bool>();

			foreach (var fixtureId in fixtureIds)
			{
				FixtureHandle fixtureHandle = fixtureController.GetFixtureHandle(fixtureId);

				wasZeroed.Add(fixtureHandle.ZeroedSinceClear);
			}

			// A Solo master is not adjusted: the master is released instead so its fixtures fall
			// out.
			if (oldLevelType == AcwGroupMasterType.Solo)
			{
				// Kill the master to get everything to fall out.
				KillGroupMaster(handle.Group, handle.Index);
				return;
			}

			// The remote call returns a result per fixture, and the ZeroedSinceClear flag is
			// written back to each fixture's handle so the next adjustment sends current values.
			List<SetLevelReturn> results = TitanGroups.UpdateGroupMaster(Session.ClientId, fixtureController.Programmers.CurrentProgrammerIds, handle.GroupId, level, false, wasZeroed, fixtureController.Programmers.BlindActive);

			foreach (SetLevelReturn fixtureResults in results)
			{
				FixtureHandle fixtureHandle = fixtureController.GetFixtureHandle(fixtureResults.FixtureId);
				fixtureHandle.ZeroedSinceClear = fixtureResults.HasBeenZeroed;
			}
		}

		/// <summary>
		/// Scale above 1 splits the fader: the lower half maps 0..1 and the upper half maps
		/// 1..scale, meeting at 0.5. With scale 2: 0.25 gives 0.5, 0.5 gives 1.0, 0.75 gives
		/// 1*(0.25*2)+1 = 1.5, and 1.0 gives 2.0. Scale below 1 scales linearly (scale 0.5, fader
		/// 0.8 gives 0.4); scale exactly 1 returns the input.
		/// </summary>
		public float GetMasterLevelFromFader(float faderLevel, float scale)
		{
			if (scale > 1.0f)
			{
				if (faderLevel <= 0.5)
				{
					faderLevel = faderLevel*2.0f;
				}
				else
				{
					faderLevel = (scale - 1)*((faderLevel - 0.5f)*2.0f) + 1.0f;
				}
			}
			else if (scale < 1.0f)
			{
				faderLevel = faderLevel*scale;
			}

			return faderLevel;
		}

		/// <summary>
		/// Tests whether the group's current master level lies between the fader's start and end
		/// positions. Their order doesn't matter, and the accuracy widens only the upper bound.
		/// Example: start 0.6, end 0.4, accuracy 0.05 gives [0.4, 0.65]; level 0.62 matches and
		/// 0.38 doesn't. Without cached info the level counts as 0.
		/// </summary>
		public bool IsLevelMatched(GroupHandle master, float fStartLevel, float fEndLevel, float fAccuracy)
		{
			float levelGoneThrough = 0.0f;
			if (master != null && master.Info != null && master.Info.GroupInfo != null)
			{
				levelGoneThrough = master.Info.GroupInfo.MasterInfo.Level;
			}

			// Convert to local scale
			float max = 0.0f;
			float min = 0.0f;

			if (fStartLevel > fEndLevel)
			{
				min = fEndLevel;
				max = fStartLevel;
			}
			else
			{
				min = fStartLevel;
				max = fEndLevel;
			}

			max = max + fAccuracy;

			return levelGoneThrough >= min && 
				   levelGoneThrough <= max;
		}

		#endregion

		#region Numeric Entry handling

		#region Recall and Quicky Recall Numeric Entry

		/// <summary>
		/// Keeps the typed number in CurrentGroupUserNumber even when no group holds it, and passes
		/// false so SetCurrentGroupId doesn't overwrite what was typed.
		/// </summary>
		[MenuAction("SetCurrentGroupFromUserNumber", typeof(UserNumberHandler))]
		public void SetCurrentGroupFromUserNumber(AcwUserNumber userNumber)
		{
			CurrentGroupUserNumber = userNumber;

			if (!TitanGroups.DoesUserNumberExist(userNumber))
			{
				SetCurrentGroupId(-1, false);
				return;
			}

			GroupInformation info = TitanGroups.GetGroupFromUserNumber(userNumber);

			SetCurrentGroupId(info.Id, false);
		}

		/// <summary>
		/// On a valid id it fills the exists flag and preview name from the remote group, and
		/// optionally copies the group's user number. Otherwise it resets to "no group" with id -1
		/// and an empty preview name.
		/// </summary>
		private void SetCurrentGroupId(int groupId, bool updateUserNumber)
		{
			if (IsGroupIdValid(groupId))
			{
				GroupInformation info = TitanGroups.GetGroup(groupId);

				CurrentGroupExists = true;
				PreviewGroupName = info.Name;
				if (updateUserNumber)
				{
					 CurrentGroupUserNumber = info.UserNumber;
				}
				CurrentGroupId = groupId;
			}
			else
			{
				CurrentGroupExists = false;
				PreviewGroupName = "";

				CurrentGroupId = -1;
			}
		}

		/// <summary>
		/// Selecting from a handle copies the group's user number into the menu state, unlike
		/// numeric entry, then fires the event declared in RegisterInterfaces.
		/// </summary>
		[MenuAction("SetCurrentGroup", typeof(ItemHandleHandler))]
		public void SetCurrentGroup(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				SelectedGroupHandle = grouphandle;
				SetCurrentGroupId(grouphandle.GroupId, true);

				Provider.FireEvent("Group.GroupSelected");
			}
		}

		[MenuAction("FindFreeUserNumber")]
		public void FindFreeUserNumber()
		{
			// Advances the pending number to the next free group user number, searching from the
			// current value.
			CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(CurrentGroupUserNumber, true);
		}

		[MenuAction("ClearPendingGroupName")]
		public void ClearPendingGroupName()
		{
			CurrentGroupName = string.Empty;
		}

		#endregion

		#region Store Menu Numeric Entry

		/// <summary>
		/// Toggles the number item between "view" and "edit". In both directions the legend item is
		/// reset to "create" or "view" depending on whether a pending name exists. A menu without
		/// "groupLegend" throws.
		/// </summary>
		[MenuAction("StoreMenu.Action.GroupNumber")]
		public void StoreMenuGroupNumberSelected(IMenu menu, MenuItem menuItem)
		{
			MenuItem legendItem;

			if (!menu.LookupItem("groupLegend", out legendItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			if (menuItem.Page == "view")
			{
				menuItem.Page = "edit";
				StoreMenuSetGroupLegendPageNoEdit(legendItem);
			}
			else
			{
				menuItem.Page = "view";
				StoreMenuSetGroupLegendPageNoEdit(legendItem);
			}
		}

		/// <summary>
		/// Entering name editing from "view" or "create" also forces the number item back to
		/// "view", so only one field edits at a time; leaving edit picks the legend page from the
		/// pending name.
		/// </summary>
		[MenuAction("StoreMenu.Action.GroupName")]
		public void StoreMenuGroupNameSelected(IMenu menu, MenuItem nameItem)
		{
			MenuItem numberItem;
			if (!menu.LookupItem("groupNumber", out numberItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			if (nameItem.Page == "view" || nameItem.Page == "create")
			{
				nameItem.Page = "edit";
				numberItem.Page = "view";
			}
			else
			{
				StoreMenuSetGroupLegendPageNoEdit(nameItem);
				numberItem.Page = "view";
			}
		}

		/// <summary>
		/// An empty pending name shows the "create" page; any other name shows "view".
		/// </summary>
		private void StoreMenuSetGroupLegendPageNoEdit(MenuItem legendItem)
		{
			if (CurrentGroupName == "")
			{
				legendItem.Page = "create";
			}
			else
			{
				legendItem.Page = "view";
			}
		}

		/// <summary>
		/// A legend item already on "create" stays there, even if a name has since been set; other
		/// pages are recomputed.
		/// </summary>
		[MenuAction("StoreMenu.SetLegendPage")]
		public void StoreMenuSetGroupLegendPage(MenuItem legendItem)
		{
			if (legendItem.Page != "create")
			{
				StoreMenuSetGroupLegendPageNoEdit(legendItem);
			}
		}

		/// <summary>
		/// The legend falls back to the context fixture's description, and the requested user
		/// number is moved to the next free one.
		/// </summary>
		[MenuAction("QuickCreateGroup", "Quick Record Group {0}")]
		public void QuickCreateGroup(Handle handle, AcwUserNumber userNumber, string legend, int iconId)
		{
			// CurrentGroupName must be set before CreateCurrentGroup, because the private
			// CreateGroup reads it as the new group's name and then clears it.
			CurrentGroupName = GetQuickRecordLegend(legend);
			userNumber = GetNextFreeUserNumber(null, userNumber);

			ActionScript.AnnotateContextDescription(CurrentGroupName);

			AcwTransactionToken token = Session.CreateScriptToken();

			// Creation, handle claim and icon share one script token; the icon is set only when a
			// group and handle were created.
			GroupHandle created = CreateCurrentGroup(token, handle.Group, handle.Page, handle.Index, userNumber);
			if (created != null)
			{
				SetIconId(token, created, iconId);
			}
		}

		/// <summary>
		/// The fallback applies only when the legend is null or empty and a context fixture exists;
		/// otherwise the given legend is returned unchanged, even if empty.
		/// </summary>
		private string GetQuickRecordLegend(string legend)
		{
			if (string.IsNullOrEmpty(legend))
			{
				if (selectionController.ContextSelection.ContextFixtureHandle != null)
				{
					return selectionController.ContextSelection.ContextFixtureHandle.GetDescription(true);
				}
			}

			return legend;
		}

		/// <summary>
		/// Branches: a used user number returns at once; a vacant slot in an allowed handle group
		/// gets a new, fully locked group; a slot holding a group either throws "in use" or, with
		/// the auto merge/replace setting, merges the selection into it; a slot holding something
		/// else throws. A vacant slot outside the allowed handle groups does nothing.
		/// </summary>
		[MenuAction( "StoreMenu.StoreOnButton","Record Group")]
		public void StoreGroupOnPresetButton(string group, int index, AcwUserNumber userNumber)
		{
            AcwTransactionToken token = Session.CreateScriptToken();
			if (TitanGroups.DoesUserNumberExist(userNumber))
			{
				return;
			}

			if (handleController.Vacant(@group, index))
			{
				if (IsAllowedGroup(null, group))
				{
					// The page passed is the current page of the target handle group.
					GroupHandle grpHandle = CreateCurrentGroup(token, group, handleController[group].Page, index, userNumber);
					handleController.SetLockState(grpHandle, HandleGroup.LockStates.FullyLocked);

					Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"),
						new ActionParameter("group", "Presets"), new ActionParameter("index", index));

					Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
			}
			else
			{
				GroupHandle handle = handleController.GetHandle(@group, index) as GroupHandle;
				if (handle != null)
				{
					SelectedGroupHandle = handle;
					// Any setting other than AutoMergeReplace throws, leaving SelectedGroupHandle
					// set to the occupied handle for the prompt that follows.
					if ((MergeReplaceSettings)Provider.GetPropertyValue("UserSettings.PromptForReplace") != MergeReplaceSettings.AutoMergeReplace)
					{
						throw new ObvolinGroupHandleInUseException();
					}
					else
					{
						MergeGroupOnHandle(handle);
						handleController.SetLockState(handle, HandleGroup.LockStates.FullyLocked);
					}

					Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"),
					   new ActionParameter("group", "Presets"), new ActionParameter("index", index));

					Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
				else
				{
					SelectedGroupHandle = null;
					throw new ObvolinGroupHandleInUseException();
				}
			}
		}

		/// <summary>
		/// Gets called when the user presses store/enter in the store group menu.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("StoreMenu.EnterPressed", "Record Group")]
		public void StoreMenuEnterPressed(IMenu menu)
		{
			MenuItem numberItem;
			MenuItem legendItem;
			MenuItem actionItem;

			if (!menu.LookupItem("groupNumber", out numberItem)
				|| !menu.LookupItem("groupLegend", out legendItem)
				|| !menu.LookupItem("actions", out actionItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			if (legendItem.Page == "edit")
			{
				StoreMenuGroupNameSelected(menu, legendItem);
			}
			else if (numberItem.Page == "edit")
			{
				if (CurrentGroupExists)
				{
					MergeIntoGroup( CurrentGroupId );
				}
				else
				{
					StoreGroup(CurrentGroupUserNumber);
				}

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

		#endregion

		#region Edit Menu Numeric Entry

		/// <summary>
		/// Handles the <see cref="ChangeGroupNumber"/> event of the <see cref="IMenu"/> control.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("EditMenu.GroupNumberChange")]
		public void EditMenuGroupNumberChange(IMenu menu)
		{
			// Switches the main prompt, then sets the legend item from whether the target group
			// exists and has a name.
			menu.Prompt("main").Page = "setGroupNumber";

			MenuItem legendItem;
			if (!menu.LookupItem("groupLegend", out legendItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			EditMenuSetLegendPageNoEdit(legendItem);
		}

		/// <summary>
		/// While a group exists, an item in "edit" is left alone and other pages are recomputed;
		/// without a group the legend is hidden.
		/// </summary>
		private void EditMenuSetLegendPage(MenuItem legendItem)
		{
			if (CurrentGroupExists)
			{
				if (legendItem.Page != "edit")
				{
					EditMenuSetLegendPageNoEdit(legendItem);
				}
			}
			else
			{
				legendItem.Page = "hide";
			}
		}

		/// <summary>
		/// Three outcomes: "hide" with no group, "create" for an unnamed group, "view" for a named
		/// one.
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

		/// <summary>
		/// Handles the GroupNameSelected event of the <see cref="IMenu"/> control.
		/// </summary>
		/// <param name="menu"></param>
		/// <param name="menuItem"></param>
		[MenuAction("EditMenu.Action.GroupName")]
		public void EditMenuGroupNameSelected(IMenu menu, MenuItem menuItem)
		{
			// Entering edit copies the existing name into the pending CurrentGroupName, so editing
			// starts from it, and switches the prompt. Leaving edit picks "create" or "view" from
			// the pending name and restores the number prompt. Other pages do nothing.
			if (menuItem.Page == "view" || menuItem.Page == "create")
			{
				menuItem.Page = "edit";

				CurrentGroupName = PreviewGroupName;

				menu.Prompt("main").Page = "editingSomethingElse";
			}
			else
			{
				if (menuItem.Page == "edit")
				{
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
		}

		/// <summary>
		/// Gets called when the user presses the enter button in the edit group menu.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("EditMenu.EnterPressed")]
		public void EditMenuEnterPressed(IMenu menu)
		{
			// Enter only acts while the legend is being edited, where it ends name editing; other
			// pages do nothing here.
			MenuItem legendItem;
			if (!menu.LookupItem("groupLegend", out legendItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			if (legendItem.Page == "edit")
			{
				EditMenuGroupNameSelected(menu, legendItem);
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Loads the given handles into the edit selection, then sets the current group's contents
		/// to the context selection without reordering, all under one script token.
		/// </summary>
		[MenuAction("EditMenu.SelectFixtures", "Edit Group Fixtures")]
		public void EditMenuSelectFixtures(string group, List<int> handleIndexList)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			GroupEditSelection.SelectFixtures(group, handleIndexList, token);
			SetGroupContentsToSelection(CurrentGroupId, false, token);
		}

		#region Renumber Menu

		/// <summary>
		/// Handles the RenumberMenuOnLoad event of the <see cref="IMenu"/> control.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("RenumberMenu.EnterMenu")]
		public void RenumberMenuOnLoad(IMenu menu)
		{
			// The group being renumbered is captured as the source before the user types a new
			// number, so later number entries change only the target.
			SourceGroupId = CurrentGroupId;
			SourceGroupUserNumber = CurrentGroupUserNumber;

			RenumberMenuGroupNumberChange(menu);
		}

		/// <summary>
		/// Handles the RenumberMenuGroupNumberChange event of the <see cref="IMenu"/> control.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("RenumberMenu.GroupNumberChange")]
		public void RenumberMenuGroupNumberChange(IMenu menu)
		{
			// Chooses one page name for both the prompt and the action item. Example with source
			// 5: typing 5 gives "equal"; typing 7, held by a named group, gives "exists"; 7 held
			// by an unnamed group gives "existsNoLegend"; an unused 9 gives "vacant".
			string strPromptPage;
			if (CurrentGroupUserNumber == SourceGroupUserNumber)
			{
				strPromptPage = "equal";
			}
			else
			{
				if (CurrentGroupExists)
				{
					if (PreviewGroupName == "")
					{
						strPromptPage = "existsNoLegend";
					}
					else
					{
						strPromptPage = "exists";
					}
				}
				else
				{
					strPromptPage = "vacant";
				}
			}

			menu.Prompt("main").Page = strPromptPage;

			MenuItem actionItem;
			if (!menu.LookupItem("action", out actionItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}

			actionItem.Page = strPromptPage;
		}

		/// <summary>
		/// Handles the RenumberMenuDefaultAction event of the <see cref="IMenu"/> control.
		/// </summary>
		[MenuAction("RenumberMenu.DefaultAction", "Change Group User Number")]
		public void RenumberMenuDefaultAction()
		{
			// The same number does nothing, a free number renumbers the source, and a number held
			// by another group swaps the two groups' numbers.
			if (CurrentGroupUserNumber != SourceGroupUserNumber)
			{
				if (!CurrentGroupExists)
				{
					RenumberGroup(SourceGroupId, CurrentGroupUserNumber);
				}
				else
				{
					SwapGroupNumbers(SourceGroupId, CurrentGroupId);
				}
			}
		}

		#endregion

		#region Delete Menu

		/// <summary>
		/// Handles the DeleteMenuOnLoad event of the <see cref="IMenu"/> control.
		/// </summary>
		/// <param name="menu"></param>
		[MenuAction("DeleteMenu.EnterMenu")]
		public void DeleteMenuOnLoad(IMenu menu)
		{
			// Only named groups switch the prompt and confirm item to their "legend" pages;
			// otherwise the menu keeps its defaults.
			MenuItem confirmItem;
			if (!menu.LookupItem("confirm", out confirmItem))
			{
				throw new ObvolinExpertPanelException("Menu error, confirm item not found in delete confirm menu");
			}

			if (PreviewGroupName != "")
			{
				menu.Prompt("main").Page = "legend";
				confirmItem.Page = "legend";
			}
		}

		#endregion


		/// <summary>
		/// Sets the temporary view of a selected group
		/// </summary>
		/// <param name="groupId">The id of the group.</param>
		[MenuAction("EditMenu.SelectGroup")]
		public void PreviewGroup(int groupId)
		{
			// Highlights and the edit selection are cleared before validation, so an invalid id
			// still leaves the preview empty.
			handleController.ClearAllHighlights();

			GroupEditSelection.Clear();

			if (!IsGroupIdValid(groupId))
			{
				return;
			}

			GroupStateInfo info = GetGroupInfoFromTitanId(groupId);

			// Empty groups are not marked user-selected.
			if (info.GroupInfo.FixtureIds.Count() > 0)
			{
				info.UserSelected = true;
				GroupEditSelection.AddSelectFixturesWithTitanIds(info.GroupInfo.FixtureIds, new SelectionPattern(), false);
			}

			GroupHandle handle = GetGroupHandle(groupId);

			if (handle != null)
			{
				handleController.HighlightHandle(handle);
				SelectedGroupHandle = handle;
			}
		}

		/// <summary>
		/// Returns an empty string when no group holds the number; a group that exists but has no
		/// name also yields an empty string.
		/// </summary>
		private string GetGroupNameFromUserNumber(AcwUserNumber userNumber)
		{
			if (TitanGroups.DoesUserNumberExist(userNumber))
			{
				GroupInformation info = TitanGroups.GetGroupFromUserNumber(userNumber);
				return info.Name;
			}

			return "";
		}

		[MenuAction("CheckIfGroupExists", typeof(FloatValueCheckHandler))]
		public void CheckIfGroupExists(float value, string propertyId)
		{
			bool exists = true;

			if (value % 1 != 0)
			{
				exists = false;
				PreviewGroupName = string.Empty;
			}
			
			if (!TitanGroups.DoesUserNumberExist((AcwUserNumber)(int) value))
			{
				exists = false;
				PreviewGroupName = string.Empty;
			}
			else
			{
				string groupName = GetGroupNameFromUserNumber((AcwUserNumber)(int) value);
				PreviewGroupName = groupName == "" ? ((int) value).ToString() : groupName;
			}
			

			Provider.SetProperty(propertyId, exists);
		}

		#region Auto group

		/// <summary>
		/// Fills the handle list with the fixtures of the given group.
		/// </summary>
		/// <param name="group">The group handle.</param>
		/// <param name="fixtureHandles">The list of fixture handles to fill</param>
		[MenuAction("FillFixtureHandleListFromGroup", typeof(FillFixtureHandleListFromGroupHandler))]
		public void FillFixtureHandleListFromGroup(Handle group, HandleReferenceList fixtureHandles)
		{
			// The list is cleared first, so a non-group handle leaves it empty. Fixtures are added
			// in the group's stored order.
			fixtureHandles.Clear();

			GroupHandle sourceHandle = group as GroupHandle;
			if (sourceHandle != null)
			{
				foreach (var info in fixtureController.GetFixtureHandles(sourceHandle.Info.GroupInfo.FixtureIds))
				{
					fixtureHandles.Add(new HandleReference(info));
				}
			}
		}

		/// <summary>
		/// Replacement passes true, so the group is emptied and refilled in selection order. A
		/// pending name renames the group, and the pending number moves to the next free one.
		/// StartNewSelection makes the next recall begin a fresh selection.
		/// </summary>
		[MenuAction("StoreGroupReplace", "Replace Group")]
		public void StoreGroupReplace(int groupId)
		{
			if (IsGroupIdValid(groupId))
			{
                AcwTransactionToken token = Session.CreateScriptToken();
				SetGroupContentsToSelection(groupId, true, token);

				if (CurrentGroupName != "")
				{
					TitanGroups.RenameGroup(token, groupId, CurrentGroupName);
				}
				CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(CurrentGroupUserNumber, true);
				CurrentGroupName = "";

				SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);

				selectionController.ContextSelection.StartNewSelection = true;
			}
		}

		/// <summary>
		/// With useSelectionOrder every existing fixture is removed and the whole selection
		/// re-added, so the group's order follows the selection; without it only the difference is
		/// sent. Example: group 1,2,3 and selection 3,4,1 gives remove 1,2,3 and add 3,4,1 in the
		/// first case, and remove 2 and add 4 in the second, leaving 1 and 3 in place.
		/// </summary>
		private void SetGroupContentsToSelection(int groupId, bool useSelectionOrder, AcwTransactionToken token)
		{
			if (IsGroupIdValid(groupId))
			{
				GroupInformation info = TitanGroups.GetGroup(groupId);

				List<int> selection = selectionController.ContextSelection.GetSelectedFixtureIds();

				IEnumerable<int> removeFixtures = info.FixtureIds;
				List<int> addFixtures = selection;

				if (!useSelectionOrder)
				{
					// Remove order
					var fixtureIds = new HashSet<int>(selection);
					removeFixtures = info.FixtureIds.Where(id => !fixtureIds.Contains(id)).ToList();

					fixtureIds = new HashSet<int>(info.FixtureIds);
					addFixtures = selection.Where(id => !fixtureIds.Contains(id)).ToList();
				}

				TitanGroups.RemoveFixturesFromGroup(token, groupId, removeFixtures.ToList());
				TitanGroups.AddFixturesToGroup(token, groupId, addFixtures);
			}
		}

		/// <summary>
		/// Non-group handles are ignored.
		/// </summary>
		[MenuAction("ReplaceGroupOnHandle", "Replace Group")]
		public void ReplaceGroupOnHandle(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				StoreGroupReplace(grouphandle.GroupId);
			}

		}

		/// <summary>
		/// Pressing the same handle that was chosen as source merges into it; any other target is
		/// treated as a store on that preset button with the pending user number.
		/// </summary>
		[MenuAction("MergeGroupIfMatchesSourceHandle", "Merge Group")]
		public void MergeGroupOnHandleIfMatched(Handle srcHandle, Handle targetHandle)
		{
			if (srcHandle != null && HandleComparer.HandlesAreEqual(srcHandle, targetHandle))
			{
				MergeGroupOnHandle(targetHandle);
			}
			else
			{
				StoreGroupOnPresetButton(targetHandle.Group, targetHandle.Index, CurrentGroupUserNumber);
			}
		}

		[MenuAction("MergeGroupOnHandle", "Merge Group")]
		public void MergeGroupOnHandle(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				MergeIntoGroup(grouphandle.GroupId);
			}

		}

		/// <summary>
		/// Adds the selected fixtures to the target group, then advances the pending number and
		/// clears the pending name. StartNewSelection is not set here, unlike replace and create.
		/// </summary>
		[MenuAction("MergeGroup", "Merge Group")]
		public void MergeIntoGroup(int targetTitanId)
		{
			TitanGroups.AddFixturesToGroup(Session.CreateToken(), targetTitanId, selectionController.ContextSelection.GetSelectedFixtureIds());
			CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(CurrentGroupUserNumber, true);
			CurrentGroupName = "";

			SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);
		}

		/// <summary>
		/// A failed creation returns -1, which fails IsGroupIdValid, so no handle is claimed and
		/// null is returned.
		/// </summary>
		private GroupHandle CreateCurrentGroup(AcwTransactionToken token, string group, int page, int index, AcwUserNumber userNumber)
		{
			int groupTitanId = CreateGroup(token, userNumber, Programmers.CurrentProgrammerIds);

			if (IsGroupIdValid(groupTitanId))
			{
				HandleReference targetHandle = new HandleReference(@group, page, index);
				return ClaimHandle(groupTitanId, targetHandle, token);
			}

			return null;
		}

		/// <summary>
		/// Stores without placing a handle; the group gets one in "Unassigned" when GetGroupHandle
		/// first sees it.
		/// </summary>
		[MenuAction("StoreGroup", "Record Group {0}")]
		public void StoreGroup(AcwUserNumber userNumber)
		{
			ActionScript.AnnotateContextDescription(userNumber);

			CreateGroup(Session.CreateScriptToken(), userNumber, Programmers.CurrentProgrammerIds);
		}

		/// <summary>
		/// Creates a group from the current selection and returns the new objects titan 'id'
		/// </summary>
		/// <param name="userNumber">User number of the new group.</param>
		/// <returns>titan id of the new group</returns>
		private int CreateGroup(AcwTransactionToken token, AcwUserNumber userNumber, AcwProgrammerIdPair programmerIdPair)
		{
			// The pending state advances whether or not the group was created. The next free
			// number is searched from the requested number, and the preview is refreshed from it.
			int groupTitanId = CreateGroup(token, userNumber, CurrentGroupName, programmerIdPair);

			CurrentGroupUserNumber = TitanGroups.GetNextFreeGroupUserNumber(userNumber, true);
			CurrentGroupName = "";

			SetCurrentGroupFromUserNumber(CurrentGroupUserNumber);

			selectionController.ContextSelection.StartNewSelection = true;

			return groupTitanId;
		}

		/// <summary>
		/// Takes the current selection and stores it as a new group.
		/// </summary>
		/// <returns>the titan id of the new group, or -1 if no group was created</returns>
		public int CreateGroup(AcwTransactionToken token, AcwUserNumber userId, string name, AcwProgrammerIdPair programmerIdPair)
		{
			// Check if the group number is free.
			if (!TitanGroups.DoesUserNumberExist(userId))
			{
				// Create the new Group
				int titanId = TitanGroups.StoreGroup(token, name, selectionController.ContextSelection.GetSelectedFixtureIds(), programmerIdPair);
				TitanGroups.SetGroupUserNumber(token, titanId, userId);

				return titanId;
			}

			return -1;
		}

		/// <summary>
		/// Creates an auto-grouped group from the provided list of handles.
		/// </summary>
		/// <param name="targetGroup">The target group.</param>
		/// <param name="handles">The handle references to auto-group.</param>
		/// <param name="name">The name of the new group.</param>
		[MenuAction("CreateAutoGroup", "Create Auto-Group")]
		public void CreateAutoGroup(string targetGroup, HandleReferenceList handles, string name)
		{
			// Handle references that don't resolve to fixtures are skipped. The count check is on
			// the references, not the resolved fixtures. The name records the resolved count, for
			// example 4 fixtures named "Spot" become "[4x Spot]". The group is placed on the
			// target handle group's next free handle.
			List<int> fixtureIds = new List<int>();

			foreach (HandleReference handle in handles)
			{
			    FixtureHandle fixtureHandle = handleController.GetHandle(handle) as FixtureHandle;
                if (fixtureHandle != null)
                {
                    fixtureIds.Add(fixtureHandle.FixtureId);
                }				
			}

			if (handles.Count > 1)
			{
                AcwTransactionToken token = Session.CreateScriptToken();
				int groupTitanId = TitanGroups.StoreAutoGroup(token, string.Format("[{0}x {1}]", fixtureIds.Count, name), fixtureIds);

				if (IsGroupIdValid(groupTitanId))
				{
					HandleReference target = handleController.Group(targetGroup).NextFreeHandle();

					ClaimHandle(groupTitanId, target, token);
				}
			}
		}

		#endregion

		#region Type-grouping

		/// <summary>
		/// Resolves the references to handles and runs the work under a new script token.
		/// </summary>
		[MenuAction("AssignTypeGroupForFixtures", "Assign Type-Group")]
		public void AssignTypeGroupForFixtures(string targetHandleGroup, IEnumerable<HandleReference> handles, bool hasMixedFixtureTypes)
		{
			AssignTypeGroupForFixtures(Session.CreateScriptToken(), targetHandleGroup, handleController.GetHandles(handles), hasMixedFixtureTypes);
		}

		[MenuAction("AssignTypeGroupForFixture", "Assign Type-Group")]
		public void AssignTypeGroupForFixture(string targetHandleGroup, Handle fixtureHandle)
		{
			AssignTypeGroupForFixtures(Session.CreateScriptToken(), targetHandleGroup, fixtureHandle.ToEnumerable(), false);
		}

		private void AssignTypeGroupForFixtures(AcwTransactionToken token, string targetHandleGroup, IEnumerable<Handle> handles, bool hasMixedFixtureTypes)
		{
			// When the handles share one fixture type, only the first is examined, since it yields
			// the same type group as the rest.
			if (!hasMixedFixtureTypes)
			{
				handles = handles.Take(1);
			}

			// One type group per fixture model. The remote call returns the group's id, creating
			// it when needed. Only type groups still in "Unassigned" are moved, to the next free
			// handle of the target handle group; groups already placed stay put.
			foreach (var typeGrouping in GroupFixtureListByType(handles))
			{
				int titanId = TitanGroups.GetTypeGroup(Session.CreateToken(), typeGrouping.Key, typeGrouping.FirstOrDefault().SuperId > 0, true);
				GroupHandle handle = GetGroupHandle(titanId);

				if (handle.Group == "Unassigned")
				{
					HandleReference target = handleController.Group(targetHandleGroup).NextFreeHandle();
					handleController.Move(token, handle, target.Group, target.Page, target.Index, false);
				}
			}
		}

		/// <summary>
		/// Non-fixture handles and fixtures without info are skipped; stale info is refreshed
		/// synchronously first, so the model id is current before grouping.
		/// </summary>
		private IEnumerable<IGrouping<int, FixtureInformation>> GroupFixtureListByType(IEnumerable<Handle> handles)
		{
			List<FixtureInformation> fixtures = new List<FixtureInformation>();

			foreach (var handle in handles)
			{
				FixtureHandle fixtureHandle = handle as FixtureHandle;

				if (fixtureHandle != null)
				{
					FixtureStateInfo fixtureStateInfo = fixtureController.GetFixtureInfo(fixtureHandle.FixtureId, GetInfoOptions.ForceSyncUpdateOnStale | GetInfoOptions.IgnoreForceAsyncUpdate);

					if (fixtureStateInfo != null && fixtureStateInfo.FixtureInfo != null)
					{
						fixtures.Add(fixtureStateInfo.FixtureInfo);
					}
				}
			}

			return fixtures.GroupBy(item => item.FixtureModelModeId.ModelId);
		}

		#endregion

		/// <summary>
		/// Negative ids short-circuit before the remote call, so -1 from RefreshProperties or
		/// CreateGroup never reaches the service.
		/// </summary>
		private bool IsGroupIdValid(int groupId)
		{
			return groupId >= 0 && TitanGroups.DoesGroupExist(groupId);
		}

		#region Groups & Recall Handles

		/// <summary>
		/// Looks up the item at playbackId in the named handle group; anything that isn't a group
		/// handle leaves the recall selection null.
		/// </summary>
		[MenuAction("SetSource")]
		public void SetSource(string group, int playbackId)
		{
			SelectedGroupHandle = handleController.Group(group).Item(playbackId) as GroupHandle;

			if (SelectedGroupHandle == null)
			{
				SelectedGroupHandle = null;
			}
		}

		/// <summary>
		/// Sets the source.
		/// </summary>
		/// <param name="source">The source.</param>
		[MenuAction("SetSourceHandle", typeof(ItemHandleHandler))]
		public void SetSourceHandle(Handle source)
		{
			SelectedGroupHandle = source as GroupHandle;
		}

		/// <summary>
		/// Gets a handle from the supplied 'id'
		/// </summary>
		/// <param name="titanId">Titan id of the object we want to get a handle from. -1 if no valid 'id'.</param>
		/// <returns></returns>
		public GroupHandle GetGroupHandle(int titanId)
		{
			// Creates handles on demand: a mapped handle is returned; a group that exists but has
			// no handle is claimed at ("Unassigned", 0, 0) with no token; otherwise null.
			// ClaimHandle takes the same lock again, which the reentrant monitor allows.
			lock (TitanIdMap)
			{
				GroupHandle handle;

				if (TitanIdMap.TryGetValue(titanId, out handle))
				{
					return handle;
				}

				if (IsGroupIdValid(titanId))
				{
					return ClaimHandle(titanId, new HandleReference("Unassigned", 0, 0), null);
				}

				return handle;
			}
		}

		/// <summary>
		/// A mapped handle still in "Unassigned" is moved to the target; one already placed
		/// elsewhere is an error. An unmapped group gets a new handle registered through the handle
		/// controller.
		/// </summary>
		private GroupHandle ClaimHandle(int groupId, HandleReference targetHandle, AcwTransactionToken token)
		{
			lock (TitanIdMap)
			{
				GroupHandle groupHandle;

				if (TitanIdMap.TryGetValue(groupId, out groupHandle))
				{
					if (groupHandle.Group == "Unassigned")
					{
						handleController.Move(token, groupHandle, targetHandle.Group, targetHandle.Page, targetHandle.Index, false);
					}
					else
					{
						throw new InvalidOperationException("Attempt to claim an already claimed handle");
					}
				}
				else
				{
					groupHandle = new GroupHandle(targetHandle.Group, targetHandle.Page, targetHandle.Index, groupId);

					handleController.ClaimHandle(token, groupHandle);
				}

				return groupHandle;
			}
		}

		/// <summary>
		/// Deletes a group.
		/// </summary>
		/// <param name="titanId">Id of the group to delete.</param>
		[MenuAction("DeleteGroup", "Delete Group")]
		public void DeleteGroup(int titanId)
		{
			// GetGroupHandle may claim a handle first; Delete then releases it.
			Delete(Session.CreateToken(), GetGroupHandle(titanId));
		}

		[MenuAction("RecallGroupNumeric", "Select Group", true)]
		public void RecallGroup(float userId)
		{
			RecallGroup((int)userId);
		}

		/// <summary>
		/// Numbers with no group do nothing.
		/// </summary>
		private void RecallGroup(int userId)
		{
			if(TitanGroups.DoesUserNumberExist((AcwUserNumber)userId))
			{
				GroupInformation info = TitanGroups.GetGroupFromUserNumber((AcwUserNumber)userId);

				ApplyGroup(info.Id);
			}
		}

		[MenuAction("RecallGroup", "Select Group {0}")]
		public void RecallGroup(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				ApplyGroup(grouphandle.GroupId);
			}
		}

		[MenuAction("RecallGroups", "Select Groups")]
		public void RecallGroups(IEnumerable<Handle> handles)
		{
			List<FixtureLocation> locations = new List<FixtureLocation>();

			// Locations from all the groups go into a single add-select call. Groups without info
			// are skipped, and empty groups are not marked user-selected.
			foreach (var groupHandle in handles.Where(item => item is GroupHandle).Select(item => (GroupHandle)item))
			{
				GroupStateInfo info = GetGroupInfoFromTitanId(groupHandle.TitanId);
				if (info == null || info.GroupInfo == null)
				{
					continue;
				}

				if (info.GroupInfo.FixtureIds.Any())
				{
					info.UserSelected = true;
				}

				locations.AddRange(info.GroupInfo.FixtureLocations.Values);
			}

			if (locations.Count != 0)
			{
				selectionController.ContextSelection.AddSelectFixturesWithTitanIds(locations, new SelectionPattern());
			}
		}

		/// <summary>
		/// Applies the group to the selection (based on the current action flags).
		/// </summary>
		/// <param name="groupId">Titan Id of the group to select (from Group Menu decimal, because this is also called from the group pool.</param>
		[MenuAction("RecallGroupById", "Select Group {0}", true)]
		public void ApplyGroup(int groupId)
		{
			// Defaults to toggle behaviour with a default selection pattern.
			ApplyGroup(groupId, new SelectionPattern());
		}

		public void ApplyGroup(int groupId, SelectionPattern pattern)
		{
			ApplyGroup(groupId, AddRemoveOptions.Toggle, pattern);
		}

		enum AddRemoveOptions
		{
			AddOnly,
			RemoveOnly,
			Toggle,
		}

		/// <summary>
		/// RemoveOnly deselects the group's fixtures and clears UserSelected. Toggle on a fully
		/// selected group, while no new selection is pending, calls SelectFixturesWithTitanIds with
		/// the group's locations. Every other case add-selects the fixtures and marks the group
		/// user-selected when it has any. The script description uses the long description with
		/// "Group" trimmed.
		/// </summary>
		private void ApplyGroup(int groupId, AddRemoveOptions addRemoveOption, SelectionPattern pattern)
		{
			GroupStateInfo info = GetGroupInfoFromTitanId(groupId);

			if (info != null && info.GroupInfo != null)
			{
				ActionScript.AnnotateContextDescription(GetDescription(info, true).TrimStart("Group"));

				if (addRemoveOption == AddRemoveOptions.RemoveOnly)
				{
					info.UserSelected = false;
					selectionController.ContextSelection.DeSelectFixturesWithTitanIds(info.GroupInfo.FixtureIds, pattern);
				}
				else
				{
					GroupHandle handle = GetGroupHandle(groupId);

					if (addRemoveOption == AddRemoveOptions.Toggle && handle.Selected && !selectionController.ContextSelection.StartNewSelection)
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
		/// Same as apply group except the order of appearance of fixtures is random
		/// </summary>
		[MenuAction("AddGroupInRandomOrder", typeof(VoidHandler))]
		public void AddGroupInRandomOrder()
		{
			// Works on CurrentGroupId and mirrors the toggle branch of ApplyGroup. When adding,
			// each fixture id keeps its place in key order but receives a position drawn without
			// replacement from the group's positions. Example with three positions: Next(3) picks
			// one, Next(2) picks from the two left, and the last fixture takes the remainder, so
			// each position is used once.
			GroupStateInfo info = GetGroupInfoFromTitanId(CurrentGroupId);

			if (info != null)
			{
				GroupHandle handle = GetGroupHandle(CurrentGroupId);

				if (handle.Selected && !selectionController.ContextSelection.StartNewSelection)
				{
					selectionController.ContextSelection.SelectFixturesWithTitanIds(info.GroupInfo.FixtureLocations.Values, new SelectionPattern());
				}
				else
				{
					if (info.GroupInfo.FixtureIds.Count() > 0)
					{
						// The user has now selected this group
						List<FixtureLocation> tempLocations = info.GroupInfo.FixtureLocations.Values.ToList();

						List<FixtureLocation> mixedLocations = new List<FixtureLocation>();
						foreach (int fixtureId in info.GroupInfo.FixtureLocations.Keys)
						{
							// Get random location of one we haven't used
							int locationIndex = random.Next(tempLocations.Count);
							FixtureLocation mixedLocation = new FixtureLocation(fixtureId, tempLocations[locationIndex].XPosition, tempLocations[locationIndex].YPosition);

							// Remove it so we don't use it again
							tempLocations.RemoveAt(locationIndex);

							// Add this location to our mixed location list
							mixedLocations.Add(mixedLocation);
						}
						info.UserSelected = true;
						selectionController.ContextSelection.AddSelectFixturesWithTitanIds(mixedLocations, new SelectionPattern());
					}
				}
			}
		}

		/// <summary>
		/// Deselects all fixtures in given group.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		public void DeSelectGroup(int groupId, SelectionPattern pattern)
		{
			// Deselects the group's fixtures and clears its UserSelected flag.
			ApplyGroup(groupId, AddRemoveOptions.RemoveOnly, pattern);
		}
		#endregion

		/// <summary>
		/// Renumbers the group.
		/// </summary>
		/// <param name="titanId">Id of th group to renumber.</param>
		/// <param name="newUserNumber"></param>
		[MenuAction("RenumberGroup", "Set Group User Number")]
		public void RenumberGroup(int titanId, AcwUserNumber newUserNumber)
		{
			// Changes the number only when it is free, or when it is 0, which is accepted even if
			// reported as existing. Any other conflict is ignored without error.
			if (IsGroupIdValid(titanId))
			{
				if (!TitanGroups.DoesUserNumberExist(newUserNumber) || newUserNumber == (AcwUserNumber)0)
				{
					TitanGroups.SetGroupUserNumber(Session.CreateToken(), titanId, newUserNumber);
				}
			}
		}

		/// <summary>
		/// Swaps the group numbers of the two groups.
		/// </summary>
		/// <param name="srcGroupId">Titan Id of the source group.</param>
		/// <param name="targetGroupId">The target group id.</param>
		[MenuAction("SwapGroupNumbers", "Swap Group User Numbers")]
		public void SwapGroupNumbers(int srcGroupId, int targetGroupId)
		{
			// The target is cleared first, so the source can take the target's number without two
			// groups holding it at once. Example: source 5 and target 8 give target Empty, source
			// 8, then target 5, all in one script token.
			if (IsGroupIdValid(srcGroupId) && IsGroupIdValid(targetGroupId))
			{
				AcwTransactionToken token = Session.CreateScriptToken();
			
				var srcUserNumber = TitanGroups.GetGroup(srcGroupId).UserNumber;
				var targetUserNumber = TitanGroups.GetGroup(targetGroupId).UserNumber;

				TitanGroups.SetGroupUserNumber(token, targetGroupId, AcwUserNumber.Empty);
				TitanGroups.SetGroupUserNumber(token, srcGroupId, targetUserNumber);
				TitanGroups.SetGroupUserNumber(token, targetGroupId, srcUserNumber);
			}
		}

		/// <summary>
		/// Renames the given group.
		/// </summary>
		/// <param name="groupId">The Titan Id of the group to rename.</param>
		/// <param name="groupName">The new name.</param>
		[MenuAction("Rename", "Rename Group")]
		public void RenameGroup(int groupId, string groupName)
		{
			// The preview name is updated at once, so menus show the new name before the info
			// refresh arrives.
			if (IsGroupIdValid(groupId))
			{
				TitanGroups.RenameGroup(Session.CreateToken(), groupId, groupName);
				PreviewGroupName = groupName;
			}
		}

		[MenuAction("SetFixtureOrder", "Set Group Fixture Order")]
		public void SetFixtureOrder(int groupId, int fixtureId, float x, float y, float angle)
		{
			// Wraps the single position into a one-element list for the list-based remote call.
			List<FixtureLocation> positions = Enumerable.Repeat(new FixtureLocation()
			{
				Id = fixtureId,
				XPosition = x,
				YPosition = y,
				Angle = angle
			}, 1).ToList();

			TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), groupId, positions);
		}

		[MenuAction("SetGroupFixtureOrder", "Set Group Fixture Order")]
		public void SetGroupFixtureOrder(int groupId, IEnumerable<FixtureLocation> orders)
		{
			// A null sequence is ignored.
			if (orders != null)
			{
				TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), groupId, orders.ToList());
			}
		}

		[MenuAction("SetGroupSize", "Set Group Size")]
		public void SetGroupSize(int groupId, int width, int height)
		{
			// Width and height are sent under one script token.
			AcwTransactionToken token = Session.CreateScriptToken();
			TitanGroups.SetWidth(token, groupId, width);
			TitanGroups.SetHeight(token, groupId, height);
		}

		public delegate void GetGroupSizeHandler(Handle handle, string value1, string value2);

		/// <summary>
		/// Writes the cached width and height into the named menu properties with System
		/// credentials; an empty property name skips that value. Non-group handles do nothing.
		/// </summary>
		[MenuAction("GetGroupSize", typeof(GetGroupSizeHandler))]
		public void GetGroupSize(Handle handle, string widthProperty, string heightProperty)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				if (!string.IsNullOrEmpty(widthProperty))
				{
					Provider.SetProperty(widthProperty, grouphandle.Info.GroupInfo.Width, MenuPropertyAuthorCredentials.System);
				}

				if (!string.IsNullOrEmpty(heightProperty))
				{
					Provider.SetProperty(heightProperty, grouphandle.Info.GroupInfo.Height, MenuPropertyAuthorCredentials.System);
				}
			}
		}

		[MenuAction("ResizeGroupToFixtures", "Resize Group")]
		public void ResizeGroupToFixtures(Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				// The two true flags are passed through to the remote resize unchanged.
				TitanGroups.ResizeGroupToFixtures(Session.CreateToken(), grouphandle.TitanId, true, true);
			}
		}

		#region IController

		/// <summary>
		/// Gets the node name which is used in the model file.
		/// </summary>
		/// <value>The node name.</value>
		public override string XmlNodeName
		{
			// Element name this controller reads in the model file; Load rejects any other node.
			get { return "groupController"; }
		}

		/// <summary>
		/// Load persistent controller information using specified node
		/// </summary>
		/// <param name="node">The node containing the persisted information</param>
		/// <param name="titanUpdated">Flags whether the titan objects were updated in the calls (i.e. whether show needs saving)</param>
		public override void Load(XmlNode node, out bool titanUpdated)
		{
			// Each legacy group node with a valid remote id is renumbered to its stored user
			// number, and titanUpdated is raised so the caller knows the show changed. Then
			// old-style handles are resolved, properties reset, and type-group entries migrated.
			// int.Parse throws if an id attribute isn't numeric.
			titanUpdated = false;

			// Check we have the right kind of a node
			if (node == null || node.Name != XmlNodeName)
			{
				throw new ApplicationException("Attempt to load a GroupController from a node that isn't a groupController");
			}

            // The token is used for type-group migration; RenumberGroup opens its own.
            AcwTransactionToken token = Session.CreateScriptToken("Import old groups");

			foreach (XmlNode groupNode in node.SelectNodes(FixtureGroup.XmlName))
			{
				FixtureGroup fixtureGroupInfo = new FixtureGroup(groupNode);

				// Resolve the group information object
				if (IsGroupIdValid(fixtureGroupInfo.TitanId))
				{
					RenumberGroup(fixtureGroupInfo.TitanId, (AcwUserNumber)fixtureGroupInfo.UserId);

					titanUpdated = true;
				}
			}

			// Runs after renumbering, because old handles are resolved by their stored user
			// number, which only matches once the groups carry those numbers.
			CheckForOldStyleGroupHandles();

			// Reset cached properties
			RefreshProperties();

			foreach (XmlNode typeNode in node.SelectNodes("typeGroups/group"))
			{
				XmlNode typeIdNode = typeNode.SelectSingleNode("@id");
				XmlNode fixtureTypeNode = typeNode.SelectSingleNode("@fixtureType");

				// Entries missing either attribute are skipped.
				if (typeIdNode != null && fixtureTypeNode != null)
				{
					TitanGroups.MigrateGroupToTypeGroup(token, int.Parse(typeIdNode.Value));
					titanUpdated = true;
				}
			}
		}

		/// <summary>
		/// Resets the controller.
		/// </summary>
		public override void Reset()
		{
			// Clears the map before the base reset so no handle keeps pointing at a group from the
			// previous show.
			TitanIdMap.Clear();

			RefreshProperties();

			base.Reset();
		}

		/// <summary>
		/// The map is refreshed before synchronising so existing handles are found instead of
		/// re-claimed. The fixture map is rebuilt once every info item is filled, and the final
		/// refresh runs after synchronisation, which may have claimed new "Unassigned" handles.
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
		/// Used when loading an old .obvolin show file to process the old style group handles and create titan groups partway through the load.
		/// </summary>
		private void CheckForOldStyleGroupHandles()
		{
			// Re-sync the handles
			foreach (Handle handle in handleController["PresetFlashes"].AllHandles())
			{
				GroupHandle grouphandle = handle as GroupHandle;

				if (grouphandle != null && grouphandle.LoadedFromOldFile)
				{
					if (TitanGroups.DoesUserNumberExist((AcwUserNumber)grouphandle.OldFileFormatUserId))
					{
						GroupInformation info = TitanGroups.GetGroupFromUserNumber((AcwUserNumber)grouphandle.OldFileFormatUserId);

						grouphandle.GroupId = info.Id;

						grouphandle.OldFileFormatUserId = 0;
						grouphandle.LoadedFromOldFile = false;
						grouphandle.OnContentChange(false);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the session.
		/// </summary>
		/// <value>The session.</value>
		public ITitanSession Session
		{
			// The old session's handlers are detached before the new ones are attached, so
			// assigning the same session twice doesn't double-subscribe. The value is also passed
			// to child controllers that implement ITitanController.
			get { return session; }
			set
			{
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

				foreach (Controller childController in childControllers)
				{
					if (childController is ITitanController)
					{
						((ITitanController) childController).Session = value;
					}
				}
			}
		}

		private ITitanSession session;

		/// <summary>
		/// Gets the group client.
		/// </summary>
		/// <value>The group client.</value>
		public virtual IGroups TitanGroups
		{
			// Null until OnSessionConnected creates the client and again after disconnect;
			// SynchroniseHandlesWithTitan, GetAllHandles, IsUserNumberFree and
			// UpdateInfoItemMarshalled test for it.
			get
			{
				return groupsClient == null ? null : groupsClient.Client;
			}
		}

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
            // Created on connect; every TitanGroups call after this goes through the new client.
            groupsClient = Session.GetClient<IGroups>();
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			groupsClient = null;
		}

		private TitanClientAdaptor<IGroups, Acw.INullInterface> groupsClient;

		/// <summary>
		/// The map is disposed through the TitanIdMap setter once; disposed is set in finally, so a
		/// second call skips it, and the base dispose runs even if disposal throws.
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

		private bool disposed;

		#endregion

		/// <summary>
		/// The hard cast throws for a handle that isn't a GroupHandle.
		/// </summary>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			GroupHandle grouphandle = (GroupHandle) handle;
			GroupStateInfo info = GetGroupInfo(grouphandle);

			return GetDescription(info, shortDescription);
		}

		/// <summary>
		/// Examples for number 5: with name "Front", short gives "Front" and long gives "Group 5
		/// 'Front'"; without a name both give "Group 5"; without cached info both give "Group".
		/// </summary>
		private static string GetDescription(GroupStateInfo info, bool shortDescription)
		{
			if (info != null && info.GroupInfo != null)
			{
				if (!string.IsNullOrEmpty(info.GroupInfo.Name))
				{
					if (shortDescription)
					{
						return info.GroupInfo.Name;
					}

					return string.Format("Group {0} '{1}'", info.GroupInfo.UserNumber, info.GroupInfo.Name);
				}

				return "Group " + info.GroupInfo.UserNumber;
			}

			return "Group";
		}

		/// <summary>
		/// A service fault during deletion is logged and not rethrown, so the handle release, info
		/// removal and map rebuild still run.
		/// </summary>
		public void Delete(AcwTransactionToken token, Handle handle)
		{
			GroupHandle grouphandle = handle as GroupHandle;

			if (grouphandle != null)
			{
				try
				{
					if (TitanGroups.DoesGroupExist(grouphandle.TitanId))
					{
						TitanGroups.DeleteGroup(token, grouphandle.TitanId);
					}
				}
				catch (FaultException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}

				handleController.ReleaseHandle(token, handle);

				RemoveInfoItem(grouphandle.TitanId);
				InfoItemDeleted(grouphandle.TitanId);

				SelectedGroupHandle = null;

				RefreshFixtureToGroupsMap();
			}
		}

		/// <summary>
		/// The copy gets a new remote id; without copyLegend its name is cleared. The new handle is
		/// claimed at the destination and takes the source handle's properties. Service faults of
		/// type TitanException become a menu error report.
		/// </summary>
		public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
		{
			GroupHandle grouphandle = srcHandle as GroupHandle;

			if (grouphandle != null)
			{
				try
				{
					int newTitanId = TitanGroups.CopyGroup(token, grouphandle.GroupId);

					if (!copyLegend)
					{
						TitanGroups.RenameGroup(token, newTitanId, string.Empty);
					}

					lock (TitanIdMap)
					{
						GroupHandle grouphandleCopy = new GroupHandle(destGroup, destPage, destIndex, newTitanId);

						handleController.ClaimHandle(token, grouphandleCopy);
						grouphandleCopy.CopyProperties(grouphandle);
					}
				}
                catch (FaultException<TitanException> ex)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy Group.", ex);
                }
			}
		}

		/// <summary>
		/// Linking has no meaning for groups, so this is empty.
		/// </summary>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
		}

		/// <summary>
		/// A group without a user number gets the next free one, searched from the pending number,
		/// before the handle moves.
		/// </summary>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			if (GetUserNumber(srcHandle) == AcwUserNumber.Empty)
			{
				SetUserNumber(token, srcHandle, GetNextFreeUserNumber(srcHandle, CurrentGroupUserNumber));
			}

			handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
		}

		private string AllowedHandleGroups
		{
			// Comma-style list, read from the global property, of the handle groups where group
			// handles may be stored.
			get { return Provider.GetPropertyString("Global.GroupHandleGroups"); }
		}

		/// <summary>
		/// The handle argument isn't read; only the handle group name is matched against the
		/// allowed list.
		/// </summary>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			return ActionParameter.SplitStringList(AllowedHandleGroups, true).Contains(group);
		}

		/// <summary>
		/// Groups keep no notes: setting does nothing and reading returns an empty string.
		/// </summary>
		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
		}

		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		/// <summary>
		/// The legend is the remote group name, so setting it renames the group under the caller's
		/// token.
		/// </summary>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			var grouphandle = (GroupHandle) handle;
			TitanGroups.RenameGroup(token, grouphandle.GroupId, newLegend);
		}

		public string GetLegend(Handle handle)
		{
			var grouphandle = (GroupHandle)handle;
			GroupStateInfo info = GetGroupInfoFromTitanId(grouphandle.GroupId);

			if (info != null && info.GroupInfo != null)
			{
				return info.GroupInfo.Name;
			}

			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			var grouphandle = (GroupHandle)handle;
			TitanGroups.SetGroupIcon(token, grouphandle.GroupId, iconId);
		}

		/// <summary>
		/// 0 when the group has no cached info.
		/// </summary>
		public int GetIconId(Handle handle)
		{
			var grouphandle = (GroupHandle)handle;
			GroupStateInfo info = GetGroupInfoFromTitanId(grouphandle.GroupId);

			if (info != null && info.GroupInfo != null)
			{
				return info.GroupInfo.IconId;
			}
			return 0;
		}

		/// <summary>
		/// A null handle casts to null and does nothing; a handle of another type throws on the
		/// cast.
		/// </summary>
		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			GroupHandle grouphandle = (GroupHandle) handle;

			if (grouphandle != null)
			{
				TitanGroups.SetGroupHalo(token, grouphandle.GroupId, newHalo);
			}
		}

		/// <summary>
		/// The halo view decides which colour to display from the group's halo, with Empty as the
		/// fallback.
		/// </summary>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			GroupStateInfo info = GetInfo(handle) as GroupStateInfo;

			if (info != null && info.GroupInfo != null)
			{
				return haloView.GetDisplayHalo(info.GroupInfo.Halo, AcwColour.Empty);
			}
			return AcwColour.Empty;
		}

		/// <summary>
		/// Looks up by the handle's group id, so a handle whose group has no info item yet returns
		/// null.
		/// </summary>
		public StateInfo GetInfo(Handle handle)
		{
			var grouphandle = (GroupHandle) handle;

			return GetGroupInfoFromTitanId(grouphandle.GroupId);
		}

		public GroupStateInfo GetGroupInfo(GroupHandle handle)
		{
			return (GroupStateInfo) GetInfo(handle);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// Returns 0 for non-group handles and groups without cached info.
		/// </summary>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			var grouphandle = handle as GroupHandle;
			GroupStateInfo info = null;

			if(grouphandle != null)
			{
				info = GetGroupInfoFromTitanId(grouphandle.GroupId);
			}

			if (info != null && info.GroupInfo != null)
			{
				return info.GroupInfo.UserNumber;
			}
			return (AcwUserNumber)0;
		}

		/// <summary>
		/// A group's own current number counts as free for it, so re-entering it is allowed.
		/// Without a connection nothing is free.
		/// </summary>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			if (TitanGroups != null)
			{
				GroupHandle grouphandle = handle as GroupHandle;

				if (grouphandle != null)
				{
					GroupStateInfo info = grouphandle.Info;

					if (info != null && info.GroupInfo != null && info.GroupInfo.UserNumber == userNumber)
					{
						return true;
					}
				}

				return !TitanGroups.DoesUserNumberExist(userNumber);
			}
			return false;
		}

		/// <summary>
		/// The handle isn't read; the search starts at start.
		/// </summary>
		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			return TitanGroups.GetNextFreeGroupUserNumber(start, true);
		}

		public bool CanSetUserNumber
		{
			get { return true; }
		}

		/// <summary>
		/// RenumberGroup opens its own token, and its rules apply: taken numbers other than 0 are
		/// ignored.
		/// </summary>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			var grouphandle = (GroupHandle)handle;

			RenumberGroup(grouphandle.GroupId, userNumber);
		}

		public  void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			TitanGroups.SetGroupUserNumbers(token, idToUserNumber);
		}

		/// <summary>
		/// Keyed by remote group id; handles that aren't GroupHandle throw on the cast, and groups
		/// without info are left out.
		/// </summary>
		public Dictionary<int,AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			var map = new Dictionary<int, AcwUserNumber>();

			foreach(GroupStateInfo info in handles.Select(h => (GroupStateInfo) GetInfo((GroupHandle) h)))
			{
				if (info != null && info.GroupInfo != null)
				{
					map[info.GroupInfo.Id] = info.GroupInfo.UserNumber;
				}
			}

			return map;
		}

		/// <summary>
		/// Converts both handle sets to group ids and lets the service assign consecutive numbers,
		/// advancing start through the ref parameter.
		/// </summary>
		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			IEnumerable<int> effectedFixtureIds = handles.Select(h => ((GroupHandle) h).GroupId);
			var fixturesToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((GroupHandle) h).GroupId));

			return TitanGroups.GetSequentialUserNumberMapping(effectedFixtureIds, fixturesToIgnore, ref start, first);
		}

		/// <summary>
		/// Returns an empty list while disconnected. The handleType argument isn't read, and
		/// "Unassigned" handles are included only on request.
		/// </summary>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			var allHandles = new List<Handle>();

			if (TitanGroups != null)
			{
				foreach (var handle in TitanIdMap.AllHandles)
				{
					if (handle != null)
					{
						if (handle.Group != "Unassigned" || includeUnassignedHandles)
						{
							allHandles.Add(handle);
						}
					}
				}
			}
			return allHandles;
		}

        [MenuAction("GetAllGroupHandles")]
        public IEnumerable<GroupHandle> GetAllGroupHandles()
        {
            return TitanIdMap.AllHandles;
        }

		/// <summary>
		/// GetGroupHandle may claim an "Unassigned" handle for a group that has info but no handle
		/// yet.
		/// </summary>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			GroupStateInfo info = GetInfoFromUserNumber(userNumber);

			if(info != null)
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
		/// Read under the mapping lock, so it doesn't interleave with an update that holds the same
		/// lock. Missing ids give null.
		/// </summary>
		public GroupStateInfo GetGroupInfoFromTitanId(int titanId)
		{
			lock (fixtureGroupMappingLock)
			{
				 return GetInfoItem(titanId) as GroupStateInfo;
			}
		}


		/// <summary>
		/// Factory the base class uses for new info items.
		/// </summary>
		protected override StateInfo CreateInfoItem()
		{
			return new GroupStateInfo();
		}

		protected override void UpdateInfoItem(int id, StateInfo infoObject)
		{
			// Always take the mapping lock before the info object lock so that
			// concurrent updates on different threads cannot deadlock.
			lock (fixtureGroupMappingLock)
			{
				lock (infoObject)
				{
					UpdateInfoItemMarshalled(id, infoObject);
				}
			}
		}

		/// <summary>
		/// A group reported as not found is logged at information level and treated as deleted. A
		/// communication failure is logged as a warning and leaves the cached info as it was.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
			if (TitanGroups != null && IsGroupIdValid(id))
			{
				try
				{
					GroupInformation newGroupInformation = TitanGroups.GetGroup(id);
					UpdateInfoItem(info, newGroupInformation);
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
		/// Old fixture ids are captured before GroupInfo is overwritten, so the fixture-to-group
		/// diff can be computed. A change of master level or scale clears IsMatched, forcing fader
		/// pick-up again. The fader notification reports whether this client set the level.
		/// </summary>
		private void UpdateInfoItem(StateInfo info, GroupInformation newGroupInformation)
		{
			GroupStateInfo currentInfo = (GroupStateInfo) info;

			IEnumerable<int> oldFixtureIds = new List<int>();
			if (currentInfo != null && currentInfo.GroupInfo != null)
			{
				oldFixtureIds = currentInfo.GroupInfo.FixtureIds;
			}

			if (currentInfo.GroupInfo != null)
			{
				if (currentInfo.GroupInfo.MasterInfo.Level != newGroupInformation.MasterInfo.Level || currentInfo.GroupInfo.MasterInfo.Scale != newGroupInformation.MasterInfo.Scale)
				{
					GetGroupHandle(currentInfo.GroupInfo.Id).IsMatched = false;
				}
			}
			currentInfo.GroupInfo = newGroupInformation;

			UpdateFixtureToGroupMap(currentInfo, oldFixtureIds, currentInfo.GroupInfo.FixtureIds);

			currentInfo.OnUpdated();
			currentInfo.OnFaderUpdated(newGroupInformation.MasterInfo.LevelSetByClientId == Session.ClientId.ClientId);
		}

		/// <summary>
		/// Refreshes the info item asynchronously and makes sure the group has a handle.
		/// </summary>
		private void fixtures_GroupChanged(object sender, EventArgs<GroupInformation> e)
		{
			UpdateInfoItemAsync(e.Data.Id);
			GetHandleFromId(e.Data.Id);
		}

		/// <summary>
		/// Null when no group holds the number or its info isn't cached.
		/// </summary>
		public GroupStateInfo GetInfoFromUserNumber(AcwUserNumber userNumber)
		{
			GroupStateInfo info = null;

			if(TitanGroups.DoesUserNumberExist(userNumber))
			{
				GroupInformation groupInformation = TitanGroups.GetGroupFromUserNumber(userNumber);
				info = GetGroupInfoFromTitanId(groupInformation.Id);
			}

			return info;
		}

		#region Nested Delegates

		/// <summary>
		/// The delegate type used for handling events that FillFixtureHandleListFromGroup calls.
		/// </summary>
		/// <param name="group">The handle containing the group to fill from.</param>
		/// <param name="fixtureHandles">The fixture handle list.</param>
		private delegate void FillFixtureHandleListFromGroupHandler(Handle group, HandleReferenceList fixtureHandles);

		/// <summary>
		/// The delegate type used for short-circuiting the creation of a store group menu and selecting quick record.
		/// </summary>
		/// <param name="handle">The handle to place the new group in.</param>
		/// <param name="userNumber">The user number for this group.</param>
		private delegate void QuickCreateGroupHandler(Handle handle, AcwUserNumber userNumber, string legend, int iconId);

		/// <summary>
		/// The delegate type used for handling events that CreateAutoGroup calls.
		/// </summary>
		/// <param name="targetGroup">The target group.</param>
		/// <param name="handles">The handle reference list.</param>
		/// <param name="name">The name.</param>
		private delegate void CreateAutoGroupHandler(string targetGroup, HandleReferenceList handles, string name);

		/// <summary>
		/// Matches the public AssignTypeGroupForFixtures signature, with the last argument marking
		/// selections of mixed fixture types.
		/// </summary>
		private delegate void AssignTypeGroupForFixturesHandler(string targetHandleGroup, IEnumerable<HandleReference> handles, bool hasMixedTypes);

		/// <summary>
		/// The delegate type used for handling events that SetFixtureOrder calls.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="angle">The angle.</param>
		private delegate void SetFixtureOrderHandler(int groupId, int fixtureId, float x, float y, float angle);

		/// <summary>
		/// Sets the order of the given group's fixtures.
		/// </summary>
		/// <param name="groupId"></param>
		/// <param name="orders"></param>
		private delegate void SetGroupFixtureOrderHandler(int groupId, IEnumerable<FixtureLocation> orders);

		/// <summary>
		/// The delegate type used for handling events that SetSize calls.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		private delegate void SetGroupSizeHandler(int groupId, int width, int height);

		#endregion

		#endregion
	}
}
