namespace Weltezo.Acw.Titan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Drawing;

    using Weltezo.Menus.Property;
    using Weltezo.Acw.Events;
    using Weltezo.Menus.Maths;

    /// <summary>
    /// Groups management interface
    /// Groups are a collection of fixtures that have persistent attributes associated with them such as legends
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IGroups : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Retrieve all the stored groups
        /// </summary>
		List<GroupInformation> Groups
        {
            // The getter itself carries the OperationContract, so WCF exposes it as a get_Groups
            // operation that clients call like any method. It returns every stored group in one
            // message, and the message grows with the number of groups. Requesting a single group
            // through GetGroup keeps the message small when only one group is needed. Because the
            // interface requires sessions, calls go through the session that IAcwServiceKeepAlive
            // keeps open. Attribute changes here alter the operation name on the wire, so both
            // ends must be rebuilt together or the contract will no longer match and the call will
            // fault. A TitanException fault is the declared failure path; any other server-side
            // exception reaches the client only as a general fault without typed detail.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Retrieve information about a specific group
        /// </summary>
        /// <param name="groupId">Titan ID for the group</param>
        /// <returns>Group info</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		GroupInformation GetGroup(int groupId);


        /// <summary>
        /// Store a group of fixtures
        /// </summary>
        /// <param name="token">transaction token</param>
        /// <param name="name">Name to assign (should not already exist)</param>
        /// <param name="fixtureIds">Fixture IDs to add, Null can be specified to add the fixtures from the programmer</param>
        /// <param name="programmerIdPair">Programmer ids</param>
        /// <returns>The titan ID of the group</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		int StoreGroup(AcwTransactionToken token, string name, List<int> fixtureIds, AcwProgrammerIdPair programmerIdPair);

		/// <summary>
		/// Store a group of fixtures  generated in an ordering by an automation engine e.g. An SCDMX install environment
		/// </summary>
		/// <param name="token">transaction token</param>
		/// <param name="name">Name to assign (should not already exist)</param>
		/// <param name="fixtureIds">Fixture IDs to add, Null can be specified to add the fixtures from the programmer</param>
		/// <returns>The titan ID of the group</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int StoreAutoGroup(AcwTransactionToken token, string name, List<int> fixtureIds);

        /// <summary>
        /// Copy a group including all it's attributes
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="sourceGroupId">Id of group to be copied</param>
        /// <returns>Id of new group</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		int CopyGroup(AcwTransactionToken token, int sourceGroupId);

		/// <summary>
		/// Delete a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">Id of group to be deleted</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void DeleteGroup(AcwTransactionToken token, int groupId);

		/// <summary>
		/// Rename a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">Id of group to be renamed</param>
		/// <param name="newName">New name for the group</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RenameGroup(AcwTransactionToken token, int groupId, string newName);

		/// <summary>
		/// Update (or set) the level of the group master based on the current contents of the programmer (the Group master is where it has control over Group Dimming)
		/// </summary>
		/// <param name="clientId">The client Id. Should be just the name of the control surface</param>
		/// <param name="programmerIds">IDs of programmers</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="level">Level to update it to</param>
		/// <param name="presetOnly">In the programmer</param>
		/// <param name="zeroedSinceClear">Zeroing Flags in the programmer</param>
		/// <param name="bBlind">On Blind</param>
		/// <returns>Error list. Will only contain remote interface specific errors. Use Command.IsError(x) to understand these.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<SetLevelReturn> UpdateGroupMaster(AcwClientId clientId, AcwProgrammerIdPair programmerIds, int groupId, LevelAdjust level, bool presetOnly, List<bool> zeroedSinceClear, bool bBlind);
		
		/// <summary>
		/// Check if the level of the group has been matched by an external source
		/// </summary>
		/// <param name="groupId">Id of group to check</param>
		/// <param name="level">Level to match against</param>
		/// <param name="accuracy">Accuracy of comparison(take from settings)</param>
		/// <returns>Is matched</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool IsGroupLevelMatched(int groupId, LevelAdjust level, float accuracy);

		/// <summary>
		/// Set the group master type of a given group
		/// </summary>
		/// <param name="token">transaction token</param>
		/// <param name="groupId">Id of group</param>
		/// <param name="groupMasterType">Type to set</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupMasterType(AcwTransactionToken token, int groupId, AcwGroupMasterType groupMasterType);

		/// <summary>
		/// Sets the group master scale. Basically a LevelAdjust
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupid">The group id</param>
		/// <param name="scale">Scale</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupMasterScale(AcwTransactionToken token, int groupid, float scale);

		/// <summary>
		/// Remove a group master from a specified group
		/// </summary>
		/// <param name="token">Transaciotn token</param>
		/// <param name="groupId">Id of group</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveGroupMaster(AcwTransactionToken token, int groupId);

		/// <summary>
		/// Get the level information for the group master
		/// </summary>
		/// <param name="groupId">Id of group</param>
		/// <returns>Group level information</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		GroupMasterInfo GetGroupMasterInfo(int groupId);

		/// <summary>
		/// Reset all group masters
		/// </summary>
		/// <param name="token">transaction token</param>
		/// <param name="programmerIds">Ids of programmers</param>
		/// <param name="presetOnly">Preset only flag taken from programmer state</param>
		/// <param name="blindActive">Blind state</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetGroupMasters(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, bool presetOnly, bool blindActive);

		/// <summary>
		/// Reset the group master for a specific group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">Id of group</param>
		/// <param name="programmerIds">Ids of programmer</param>
		/// <param name="presetOnly">Preset only flag taken from programmer state</param>
		/// <param name="blindOnly">Blind state</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetGroupMaster(AcwTransactionToken token, int groupId, AcwProgrammerIdPair programmerIds, bool presetOnly, bool blindOnly);

        /// <summary>
        /// Set the icon (scribble) id on a group
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="groupId">ID of group</param>
        /// <param name="iconId">Icon id (not scribble it self)</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupIcon(AcwTransactionToken token, int groupId, int iconId);

		/// <summary>
		/// Set the group halo colour
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="halo">Halo colour</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupHalo(AcwTransactionToken token, int groupId, AcwColour halo);

		/// <summary>
		/// Add one or more fixtures to a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="fixtureIds">Fixture Ids</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void AddFixturesToGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds);


		/// <summary>
		/// Remove fixtures from a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="fixtureIds">Fixture Ids</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveFixturesFromGroup(AcwTransactionToken token, int groupId, List<int> fixtureIds);

		/// <summary>
		/// Removes fixtures from all groups regardless of whether they are in the group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="fixtureIds">Fixture Ids</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveFixturesFromAllGroups(AcwTransactionToken token, IEnumerable<int> fixtureIds);

		/// <summary>
		/// Set the user number for a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="userNumber">User number, set to -1 to remove any existing user number</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupUserNumber(AcwTransactionToken token, int groupId, AcwUserNumber userNumber);

		/// <summary>
		/// Set the user number for a group - varient to set multiple in the 1 transactions
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="idToUserNumber">Lookup for id to user number</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);

		/// <summary>
		/// Get the user number for a numeric set of group ids
		/// </summary>
		/// <param name="ids">Ids to get the numbers for</param>
		/// <param name="idsToIgnore">Ids to ignore (already processed)</param>
		/// <param name="start">First number to try from</param>
		/// <param name="first">First pass</param>
		/// <returns>Mapping table</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

		/// <summary>
		/// Get the next free user number
		/// </summary>
		/// <param name="start">Start number to search from</param>
		/// <param name="searchup">Search upwards</param>
		/// <returns>First free number</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwUserNumber GetNextFreeGroupUserNumber(AcwUserNumber start, bool searchup);

		/// <summary>
		/// Get a group from a user number
		/// </summary>
		/// <param name="userNumber">User number, setting a number of value -1 will always return null</param>
		/// <returns>Group or null or number is -1</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		GroupInformation GetGroupFromUserNumber(AcwUserNumber userNumber);

		/// <summary>
		/// Check if a user number exists
		/// </summary>
		/// <param name="userNumber">Number to check</param>
		/// <returns>Does number exist</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesUserNumberExist(AcwUserNumber userNumber);

		/// <summary>
		/// Check if a group exists
		/// </summary>
		/// <param name="groupId">Id af group</param>
		/// <returns>Does group exist</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesGroupExist(int groupId);

		/// <summary>
		/// Set the internal order of fixtures in a group
		/// </summary>
		/// <param name="token">Transaction token</param>
		/// <param name="groupId">ID of group</param>
		/// <param name="locations">List of fixture locations</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetGroupFixtureOrder(AcwTransactionToken token, int groupId, List<FixtureLocation> locations);

        /// <summary>
        /// Set the width of a group
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="groupId">Group id</param>
        /// <param name="width">Width</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetWidth(AcwTransactionToken token, int groupId, int width);

        /// <summary>
        /// Set the height of a group
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="groupId">Group</param>
        /// <param name="height">Height</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetHeight(AcwTransactionToken token, int groupId, int height);

        /// <summary>
        /// Resize a group to fit the fixtures
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="groupId">Group to resize</param>
        /// <param name="shrinkToFixtures">Allow the group to be made smaller</param>
        /// <param name="alignFixturesToOrigin">Move all fixtures in the group to top left</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResizeGroupToFixtures(AcwTransactionToken token, int groupId, bool shrinkToFixtures, bool alignFixturesToOrigin);

		/// <summary>
		/// Migrates a legend group to a type group
		/// </summary>
		/// <param name="token">Transaciton token</param>
		/// <param name="groupId">Group Id to migrate</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void MigrateGroupToTypeGroup(AcwTransactionToken token, int groupId);

		/// <summary>
		/// Gets the type group for the specificed fixture type.
		/// </summary>
		/// <param name="token">Transaciton token</param>
		/// <param name="fixtureTypeId">Fixture type id</param>
		/// <param name="isCell">Is this particular group for a parameter cell</param>
		/// <param name="createIfRequired">Create new type group if missing</param>
		/// <returns>Group id (0 if it wasn't found and we aren't creating one)</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int GetTypeGroup(AcwTransactionToken token, int fixtureTypeId, bool isCell, bool createIfRequired);

		/// <summary>
		/// Find groups that a fixture is in
		/// </summary>
		/// <param name="fixtureId">FixtureId</param>
		/// <returns>Groups containing fixture</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		IEnumerable<GroupInformation> FindGroupsContainingFixture(int fixtureId);
    }
}
