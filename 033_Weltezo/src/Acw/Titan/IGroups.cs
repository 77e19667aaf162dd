using System.Collections.Generic;
using Weltezo.Acw.Ai;
using Weltezo.Menus.Maths;
using Weltezo.Acw.Titan.Exceptions;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The Groups service shared by multiple devices.
    /// </summary>
    /// <ver>12.0.008</ver>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IGroups : IAcwServiceKeepAlive
    {
        #region Data Properties
        /// <summary>
        /// The list of GroupInformation objects that contain information about the current groups
        /// </summary>
        List<GroupInformation> Groups {
            // Only the getter is a remote operation, so clients can read this list but never
            // assign it. Each read is a full round trip that returns every group. Over WCF the
            // caller receives its own deserialized copy, so editing that list changes no group on
            // the console. Use GetGroup when only one group is needed.
            [OperationContract, FaultContract(typeof(TitanException))]get;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Get the group information for a group 
        /// </summary>
        /// <param name="groupId">The group Id to get the information for.</param>
        /// <returns>The GroupInformation object that describes the group</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        GroupInformation GetGroup(int groupId);

        /// <summary>
        /// Creates a new group with the specified name and fixtures - returns the group ID
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int StoreGroup(AcwTransactionToken token, string name, List<AcwFixtureLocation> fixtures);

        /// <summary>
        /// Creates a new group with the name specified and the list of fixture Ids
        /// </summary>
        /// <param name="token"></param>
        /// <param name="name"></param>
        /// <param name="fixtureIds"></param>
        /// <returns>The groupId</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        int StoreAutoGroup(AcwTransactionToken token, string name, List<int> fixtureIds);

        /// <summary>
        /// Copies the specified group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int CopyGroup(AcwTransactionToken token, int sourceGroupId);

        /// <summary>
        /// Deletes a group and all related information
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DeleteGroup(AcwTransactionToken token, int groupId);

        /// <summary>
        /// Rename a group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void RenameGroup(AcwTransactionToken token, int groupId, string newName);

        /// <summary>
        /// Updates all the fixtures within a group master 
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        List<SetLevelReturn> UpdateGroupMaster(AcwClientId clientId, AcwProgrammerIdPair programmerIds, int groupId, LevelAdjust level, bool presetOnly, List<bool> zeroedSinceClear, bool bBlind, AcwOutputStream stream);

        /// <summary>
        /// Returns true if the group master level is accurate.  If accuracy differs then values under that difference do not return false
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool IsGroupLevelMatched(int groupId, LevelAdjust level, float accuracy, AcwOutputStream stream);

        /// <summary>
        /// Sets the group master type
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupMasterType(AcwTransactionToken token, int groupId, AcwGroupMasterType groupMasterType);

        /// <summary>
        /// Sets the group master scale
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupMasterScale(AcwTransactionToken token, int groupid, float scale);
        /// <summary>
        /// Removes any group master on that group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void RemoveGroupMaster(AcwTransactionToken token, int groupId);
               
        /// <summary>
        /// Gets the group master information for the specified group 
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        GroupMasterInfo GetGroupMasterInfo(int groupId);

        /// <summary>
        /// Resets all group masters to zero
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetGroupMasters(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, AcwOutputStream stream, bool presetOnly, bool blindActive);

        /// <summary>
        /// Resets the passed group master to zero
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetGroupMaster(AcwTransactionToken token, int groupId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream, bool presetOnly, bool blindOnly);
        #endregion

        /// <summary>
        /// Sets the icon ID for a group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupIcon(AcwTransactionToken token, int groupId, int iconId);

        /// <summary>
        /// Sets the halo for the entire group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupHalo(AcwTransactionToken token, int groupId, AcwColour halo);

        /// <summary>
        /// Adds the specified list of fixtures to the group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void AddFixturesToGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds);

        /// <summary>
        /// Removes the specified list of fixtures from the group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void RemoveFixturesFromGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds);

        /// <summary>
        /// Updates all the fixtures in a group in one operation - adds the IDs from the first list and then removes the IDs from the second list
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void UpdateFixturesInGroup(AcwTransactionToken token, int groupId,
                                   IEnumerable<int> fixturesToAdd,
                                   IEnumerable<int> fixturesToRemove);
        #region UserNumbers

        /// <summary>
        /// Removes all specified fixture Ids from all groups in which they are a member.
        /// </summary>
        /// <param name="fixtureIds">The ids of the fixtures to remove from all groups</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void RemoveFixturesFromAllGroups(AcwTransactionToken token, IEnumerable<int> fixtureIds);

        /// <summary>
        /// Set user number on group
        /// key pad sequence: Group then Group ID then User Number Key
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(Titan.Exceptions.TitanUserNumberException))]
        void SetGroupUserNumber(AcwTransactionToken token, int groupId, AcwUserNumber userNumber);

        /// <summary>
        /// Sets the user number of the specified group.
        /// </summary>
        /// <param name="token">The owning client's token.</param>
        /// <param name="idToUserNumber">A mapping between the ID of the group as the key and the desired user number as the value.</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);

        /// <summary>
        /// Generates a mapping of user numbers for the specified group IDs, based on the specified start number.
        /// </summary>
        /// <param name="ids">The group IDs to generate the mapping for.</param>
        /// <param name="idsToIgnore">The set of IDs to ignore when generating the mapping.</param>
        /// <param name="start">The start number to base the mapping on. This field is modified to reflect the updated start value, so it may be sent to the client.</param>
        /// <param name="first">If true then it will assign from the beginning and not use the starting number
        /// as a starting base for all group mapping</param>
        /// <returns>A dictionary of group IDs and their corresponding allocated user numbers.</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

        /// <summary>
        /// Returns the next unused user number from the list of groups 
        /// </summary>
        /// <param name="start">The number to start at: Only ever used with search up</param>
        /// <param name="searchup">Determins if the search starts at the high end and searches down
        /// Always uses the start number first and then goes up or down from there</param>
        /// <returns>The next free user number or null if all filled</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserNumber GetNextFreeGroupUserNumber(AcwUserNumber start, bool searchup);

        /// <summary>
        /// Returns the group information from the UserNumber
        /// </summary>
        /// <param name="userNumber"></param>
        /// <returns>The GroupInformation object or null if not found</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        GroupInformation GetGroupFromUserNumber(AcwUserNumber userNumber);
#endregion

        /// <summary>
        /// Returns true if a user number already exists
        /// </summary>
        /// <param name="userNumber"></param>
        /// <returns>True if exists, false if not</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DoesUserNumberExist(AcwUserNumber userNumber);

        /// <summary>
        /// Returns true if a group exists 
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>True if exists, false if not</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DoesGroupExist(int groupId);

        /// <summary>
        /// Moves the fixture locations to the new Positions
        /// </summary>
        /// <param name="token">The Transaction Token</param>
        /// <param name="groupId">The ID of the group to move the fixture locations in.</param>
        /// <param name="locations">The list of AcwFixtureLocation</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetGroupFixtureOrder(AcwTransactionToken token, int groupId, List<AcwFixtureLocation> locations);

        /// <summary>
        /// Sets the width of the group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetWidth(AcwTransactionToken token, int groupId, int width);

        /// <summary>
        /// Sets the height of the group
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetHeight(AcwTransactionToken token, int groupId, int height);

        /// <summary>
        /// Resizes the group to fit the fixtures that are within it.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="groupId"></param>
        /// <param name="shrinkToFixtures"></param>
        /// <param name="alignFixturesToOrigin"></param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResizeGroupToFixtures(AcwTransactionToken token, int groupId, bool shrinkToFixtures, bool alignFixturesToOrigin);

        /// <summary>
        /// Generates a group for each fixture type in the stage where there is not currently one.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void GenerateMissingTypeGroups(AcwTransactionToken token);

        /// <summary>
        /// Migrates an existing group to do a type group, i.e. all fixtures of that type.
        /// </summary>
        /// <param name="token">The Transactio token</param>
        /// <param name="groupId">The ID of the group to migrate.</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void MigrateGroupToTypeGroup(AcwTransactionToken token, int groupId);

        /// <summary>
        /// Gets the ID of the type group for the given fixture type.
        /// </summary>
        /// <param name="token">The Transaction token</param>
        /// <param name="fixtureTypeId">The type ID to obtain the group ID for.</param>
        /// <param name="isCell">Whether to get the group for cells (pixel level control) or not.</param>
        /// <param name="createIfRequired">If true then if group doesn't exist for type it will be created</param>
        /// <returns>The ID of the group.</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        int GetTypeGroup(AcwTransactionToken token, int fixtureTypeId, bool isCell, bool createIfRequired);

        /// <summary>
        /// The return type is IEnumerable, so a deferred query returned here runs while the reply
        /// is being serialized, after the method body has already returned. Any exception it throws
        /// therefore arises outside the method body.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        IEnumerable<GroupInformation> FindGroupsContainingFixture(int fixtureId);

        #region Quick FX
        /// <summary>
        /// Flash, FlashTimed and Swop carry only the client ID. They take no transaction token,
        /// programmer IDs or output stream, unlike FlashFader and FlashFaderTimed. They are
        /// request-reply operations, so the caller waits until the service returns even though
        /// nothing comes back.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void Flash(int groupId, bool enable, AcwClientId clientId);

        /// <summary>
        /// Takes the same arguments as Flash. Switching on and switching off are two separate
        /// calls, differing only in enable, and each one is a full round trip.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void FlashTimed(int groupId, bool enable, AcwClientId clientId);

        /// <summary>
        /// Takes the same arguments as Flash and FlashTimed, with no transaction token.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void Swop(int groupId, bool enable, AcwClientId clientId);

        /// <summary>
        /// Unlike Flash, this needs a transaction token, the programmer ID pair and an output
        /// stream as well as the client ID. A caller without a token cannot use it.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void FlashFader(AcwTransactionToken token, int groupId, bool enable,
            AcwClientId clientId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream);

        /// <summary>
        /// Takes the same arguments as FlashFader.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void FlashFaderTimed(AcwTransactionToken token, int groupId, bool enable,
            AcwClientId clientId, AcwProgrammerIdPair programmerIds, AcwOutputStream stream);

        #endregion Quick FX

        #region Timed Group

        /// <summary>
        /// The Fade In associated with the group timer
        /// </summary>
        /// <param name="token"></param>
        /// <param name="groupId"></param>
        /// <param name="time"></param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetFadeIn(AcwTransactionToken token, int groupId, AcwTimeSpan time);

        /// <summary>
        /// The Fade Out associated with the group timer
        /// </summary>
        /// <param name="token"></param>
        /// <param name="groupId"></param>
        /// <param name="time"></param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetFadeOut(AcwTransactionToken token, int groupId, AcwTimeSpan time);
        #endregion Timed Group

        #region Bin Lookups

        /// <summary>
        /// Returns true if this group is used within any shape
        /// </summary>
        /// <param name="groupId">The Id of the group to check</param>
        /// <returns>True if more shapes use it, false if not</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool IsGroupInUseByShapes(int groupId);
        #endregion
    }
}
