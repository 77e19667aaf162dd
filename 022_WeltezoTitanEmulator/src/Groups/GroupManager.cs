/*
 * Keeps the emulator's groups in memory and answers group service calls from two maps, one keyed
 * by Id and one by user number, which every change has to keep in step. Groups arrive through Load
 * from XML or through the Store methods, and both paths register them with CreateGroup. Each group
 * call that does its work here first waits through EmulatorHub.CommunicationDelay, so callers see
 * a response delay. Lookups index the maps directly, so an unknown Id or user number throws
 * KeyNotFoundException rather than returning null.
 */
#region >>> UsingDirectives

using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus.Maths;

#endregion

namespace Weltezo.TitanEmulator.Groups
{
    public class GroupManager : IManager, IGroups, IAcwServiceKeepAlive
    {

        #region >>> Fields

        /// <summary>
        /// Primary store with one entry per group Id; Groups and the setters read from here.
        /// </summary>
        private Dictionary<int, Group> idToGroupMap = new Dictionary<int, Group>();
        /// <summary>
        /// Reverse index by user number. It holds at most one group per number, so a group whose
        /// number was taken over by another group is missing here while still present in
        /// idToGroupMap.
        /// </summary>
        private Dictionary<AcwUserNumber, Group> usernumberToGroupMap = new Dictionary<AcwUserNumber, Group>();

        #endregion

        #region >>> Properties

        /// <summary>
        /// Must be set before Load or either Store method runs, because they call ClaimReservedId
        /// and GetId on it.
        /// </summary>
        internal IdManager IdManager { get; set; }

        /// <summary>
        /// Empties both maps but leaves IdManager untouched.
        /// </summary>
        public void Reset()
        {
            idToGroupMap.Clear();
            usernumberToGroupMap.Clear();
        }

        #endregion

        #region >>> Methods

        public void Load(XPathNavigator node)
        {

            // Each AcwGroupInformation child becomes a group. Its Id from the XML goes to
            // ClaimReservedId before the group is registered, while the Store methods take their
            // Id from GetId instead.
            foreach (XPathNavigator typeNode in node.Select("AcwGroupInformation"))
            {
                var group = new Group();
                group.Load(typeNode);
                IdManager.ClaimReservedId(group.Id);
                CreateGroup(group);

            }
        }

        private void CreateGroup(Group group)
        {
            // Both maps are written with indexers, so a group with an existing Id or user number
            // replaces the earlier entry instead of throwing. The displaced group keeps its own
            // UserNumber value.
            idToGroupMap[group.Id] = group;
            usernumberToGroupMap[group.UserNumber] = group;
        }

        #endregion

        #region >>> IManager

        public string XmlNodeName
        {
            get { return "Groups" ; }
        }

        #endregion


        #region >>> IGroups

        public void AddFixturesToGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public int CopyGroup(AcwTransactionToken token, int sourceGroupId)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public bool DeleteGroup(AcwTransactionToken token, int groupId)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public bool DoesGroupExist(int groupId)
        {
            EmulatorHub.CommunicationDelay();
            // Checks only the Id map, so a group counts as existing even if another group has
            // taken its user number.
            return idToGroupMap.ContainsKey(groupId);
        }

        public bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            return usernumberToGroupMap.ContainsKey(userNumber);
        }

        public GroupInformation GetGroup(int groupId)
        {
            EmulatorHub.CommunicationDelay();
            // Throws KeyNotFoundException for an unknown Id; call DoesGroupExist first when the Id
            // may be absent.
            return idToGroupMap[groupId].GetInformation();
        }

        public GroupInformation GetGroupFromUserNumber(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            // Same rule as GetGroup: an unmapped number throws, so check DoesUserNumberExist
            // first.
            return usernumberToGroupMap[userNumber].GetInformation();
        }

        public AcwUserNumber GetNextFreeGroupUserNumber(AcwUserNumber start, bool searchup)
        {
            EmulatorHub.CommunicationDelay();
            // Steps one number at a time up or down from start until a number with no group is
            // found, building each candidate as a new AcwUserNumber from start[0] plus or minus
            // one. If start itself is free, it is returned as is. Each probe goes through
            // DoesUserNumberExist and so waits through another CommunicationDelay. Example: with
            // groups on 3 and 4, start 3 searching up checks 3 and 4, then returns 5.
            while (DoesUserNumberExist(start))
            {
                start = new AcwUserNumber(start[0]+ (searchup ? 1: -1));
            }
            return start;
        }

        public List<GroupInformation> Groups
        {
            get
            {
                EmulatorHub.CommunicationDelay();
                // Builds a fresh list on each read, so callers may change the list, but its items
                // are the live group objects.
                return new List<GroupInformation>(idToGroupMap.Values.Select(g => g.GetInformation()));
            }
        }

        public void RemoveFixturesFromGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void RenameGroup(AcwTransactionToken token, int groupId, string newName)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void ResizeGroupToFixtures(AcwTransactionToken token, int groupId, bool shrinkToFixtures, bool alignFixturesToOrigin)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void SetGroupFixtureOrder(AcwTransactionToken token, int groupId, List<AcwFixtureLocation> locations)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void SetGroupIcon(AcwTransactionToken token, int groupId, int iconId)
        {
            EmulatorHub.CommunicationDelay();
            // An unknown Id throws KeyNotFoundException. The change lands on the stored group, so
            // results already returned by GetGroup see it at once.
            idToGroupMap[groupId].IconId = iconId;
        }

        public void SetGroupHalo(AcwTransactionToken token, int groupId, AcwColour halo)
        {
            EmulatorHub.CommunicationDelay();
            // Same direct lookup rule as SetGroupIcon.
            idToGroupMap[groupId].Halo = halo;
        }

        public void SetGroupUserNumber(AcwTransactionToken token, int groupId, AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            var group = idToGroupMap[groupId];

            // The old number has to be unmapped before the field changes, because UnmapUserNumber
            // finds it through group.UserNumber. If userNumber already belongs to another group,
            // that group loses its map entry but keeps the number in its own field.
            UnmapUserNumber(group);
            group.UserNumber = userNumber;
            usernumberToGroupMap[userNumber] = group;

        }

        public void SetGroupUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            EmulatorHub.CommunicationDelay();
            // Entries are applied one at a time; an old number leaves the map only while it still
            // points at that group, so numbers swapped between groups find both of them.
            foreach (var kvp in idToUserNumber)
            {
                // Worked swap: A is on 1 and B is on 2, with input {A: 2, B: 1}. A unmaps 1, takes
                // 2 and replaces B under 2. B then finds 2 pointing at A, leaves it, and takes 1,
                // ending with 1 mapped to B and 2 mapped to A.
                var group = idToGroupMap[kvp.Key];
                UnmapUserNumber(group);
                group.UserNumber = kvp.Value;
                usernumberToGroupMap[kvp.Value] = group;
            }
        }

        /// <summary>
        /// Removes the group's number from the map only while it still points at that group.
        /// </summary>
        void UnmapUserNumber(Group group)
        {
            Group existing;
            // The identity check matters when another group has since been mapped under the same
            // number; removing the entry then would drop that other group.
            if (usernumberToGroupMap.TryGetValue(group.UserNumber, out existing) && existing == group)
                usernumberToGroupMap.Remove(group.UserNumber);
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void SetHeight(AcwTransactionToken token, int groupId, int height)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void SetWidth(AcwTransactionToken token, int groupId, int width)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public int StoreGroup(AcwTransactionToken token, string name, List<AcwFixtureLocation> fixtures)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public int StoreAutoGroup(AcwTransactionToken token, string name, List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            // The new group keeps whatever UserNumber a fresh GroupInformation has, and
            // CreateGroup maps that value as it is.
            var group = new Group()
            {
                Id= IdManager.GetId()
            };
            group.Name = name;
            // Fixtures are laid out in a row by SetFixtures, with no positions taken from XML.
            group.SetFixtures(fixtureIds);
            CreateGroup(group);
            return group.Id;
        }

        public int StoreGroup(AcwTransactionToken token, string name, List<int> fixtureIds, AcwProgrammerIdPair programmerIdPair)
        {
            EmulatorHub.CommunicationDelay();
            // Follows the same steps as StoreAutoGroup and returns the new Id from
            // IdManager.GetId.
            var group = new Group()
            {
                Id = IdManager.GetId()
            };
            group.Name = name;
            group.SetFixtures(fixtureIds);
            CreateGroup(group);
            return group.Id;
        }

        public bool IsGroupLevelMatched(int groupId, LevelAdjust level, float accuracy, AcwOutputStream stream)
        {
            throw new System.NotImplementedException();
        }

        public void SetGroupMasterType(AcwTransactionToken token, int groupId, AcwGroupMasterType groupMasterType)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void RemoveGroupMaster(AcwTransactionToken token, int groupId)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public List<SetLevelReturn> UpdateGroupMaster(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int groupId, LevelAdjust level, bool presetOnly, List<bool> zeroedSinceClear, bool bBlind)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public int GetTypeGroup(AcwTransactionToken token, int typeId, bool isCell, bool createIfRequired)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void MigrateGroupToTypeGroup(AcwTransactionToken token, int groupId)
        {
            EmulatorHub.CommunicationDelay();
            throw new System.NotImplementedException();
        }

        public void SetGroupMasterScale(AcwTransactionToken token, int groupid, float scale)
        {
            throw new System.NotImplementedException();
        }

        public GroupMasterInfo GetGroupMasterInfo(int groupId)
        {
            throw new System.NotImplementedException();
        }

        public void ResetGroupMasters(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, AcwOutputStream stream, bool presetOnly, bool blindActive)
        {
            throw new System.NotImplementedException();
        }

        public void ResetGroupMaster(AcwTransactionToken token, int groupId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream, bool presetOnly, bool blindOnly)
        {
            throw new System.NotImplementedException();
        }

        public List<SetLevelReturn> UpdateGroupMaster(AcwClientId clientId, AcwProgrammerIdPair programmerIds, int groupId, LevelAdjust level, bool presetOnly, List<bool> zeroedSinceClear, bool bBlind, AcwOutputStream stream)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns true at once, without the CommunicationDelay that the group calls apply.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        public void RemoveFixturesFromAllGroups(AcwTransactionToken token, IEnumerable<int> fixtureIds)
        {
            throw new System.NotImplementedException();
        }

        public IEnumerable<GroupInformation> FindGroupsContainingFixture(int fixtureId)
        {
            throw new System.NotImplementedException();
        }

        public void Flash(int groupId, bool enable, AcwClientId clientId)
        {
            throw new System.NotImplementedException();
        }

        public void FlashTimed(int groupId, bool enable, AcwClientId clientId)
        {
            throw new System.NotImplementedException();
        }

        public void FlashFader(AcwTransactionToken token, int groupId, bool enable, AcwClientId clientId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream)
        {
            throw new System.NotImplementedException();
        }

        public void FlashFaderTimed(AcwTransactionToken token, int groupId, bool enable, AcwClientId clientId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream)
        {
            throw new System.NotImplementedException();
        }

        public void Swop(int groupId, bool enable, AcwClientId clientId)
        {
            throw new System.NotImplementedException();
        }

        public void SetFadeIn(AcwTransactionToken token, int groupId, AcwTimeSpan time)
        {
            throw new System.NotImplementedException();
        }

        public void SetFadeOut(AcwTransactionToken token, int groupId, AcwTimeSpan time)
        {
            throw new System.NotImplementedException();
        }

        public void GenerateMissingTypeGroups(AcwTransactionToken token)
        {
            throw new System.NotImplementedException();
        }

        public bool IsGroupInUseByShapes(int groupId)
        {
            throw new System.NotImplementedException();
        }

        public void UpdateFixturesInGroup(AcwTransactionToken token, int groupId, IEnumerable<int> fixturesToAdd, IEnumerable<int> fixturesToRemove)
        {
            throw new System.NotImplementedException();
        }
        #endregion


    }
}
