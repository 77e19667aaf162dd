using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.PlaybackGroups;
using Weltezo.Menus.Property;

namespace Weltezo.Acw.Titan
{
    ///<summary>
    ///Required by all services that want to communicate with the master using names to identify entities
    ///</summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
	public interface IPlaybackGroups : IAcwUserNumber
    {
        /// <summary>
        /// Creates a new playback group
        /// </summary>
        /// <param name="token">The token associated with this operation</param>
        /// <param name="userNumber">The user number to assign to the playback group</param>
        /// <param name="legend">The name to give the playback group</param>
        /// <param name="playbackIds">List of playbacks to include in this group</param>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        int CreatePlaybackGroup(AcwTransactionToken token, AcwUserNumber userNumber, string legend, IEnumerable<int> playbackIds);

        /// <summary>
        /// Either merges new playbacks into an existing playback group or clears the playback group and adds all new playbacks into the group
        /// </summary>
        /// <param name="token">The token associated with this operation</param>
        /// <param name="playbackGroupId">The playback group id of the playback group to update</param>
        /// <param name="legend">The new name to give the playback group</param>
        /// <param name="playbackIds">List of playbacks to include in this group</param>
        /// <param name="merge">True to merge the specified playbacks with current playback set, false to clear existing set and add new playbacks to empty playback group.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof (TitanNotFoundException))]
        void MergeOrReplacePlaybackGroup(AcwTransactionToken token, int playbackGroupId, string legend, IEnumerable<int> playbackIds, bool merge);

        /// <summary>
        /// Deletes a playback group
        /// </summary>
        /// <param name="token">The token associated with this operation</param>
        /// <param name="playbackGroupId">The playback group id of the playback group to delete</param>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract(typeof (TitanNotFoundException))]
        void DeletePlaybackGroup(AcwTransactionToken token, int playbackGroupId);

		/// <summary>
		/// Adds the playbacks to playback group if they don't already exits.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="playbackGroupId">The playback group id.</param>
		/// <param name="playbackIds">The playback ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		void AddPlaybacksToGroup(AcwTransactionToken token, int playbackGroupId, IEnumerable<int> playbackIds);

		/// <summary>
		/// Removes the playbacks from playback group if they exist.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="playbackGroupId">The playback group id.</param>
		/// <param name="playbackIds">The playback ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		void RemovePlaybacksFromGroup(AcwTransactionToken token, int playbackGroupId, IEnumerable<int> playbackIds);

		/// <summary>
		/// Clears the playbacks from playback group and adds the new ones
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="playbackGroupId">The playback group id.</param>
		/// <param name="playbackIds">The playback ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		void SetPlaybacksInPlaybackGroup(AcwTransactionToken token, int playbackGroupId, IEnumerable<int> playbackIds);

        /// <summary>
        /// Gets the playback group information with playback group id
        /// </summary>
        /// <param name="playbackGroupId">The playback group id of the playback group to get the information for</param>
        /// <returns>The playback group information</returns>
        [OperationContract]
        [FaultContract(typeof (TitanNotFoundException))]
        [ServiceKnownType(typeof(PlaybackGroupInformation))]
        PlaybackGroupInformation GetPlaybackGroupInformation(int playbackGroupId);

		/// <summary>
		/// Gets information for every playback group
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackGroupInformation))]
		IEnumerable<PlaybackGroupInformation> GetAllPlaybackGroups();

		
        /// <summary>
        /// Checks if a playback group with given id exist
        /// </summary>
        /// <param name="playbackGroupId">The playback group id</param>
        /// <returns>True if the playback group exist; otherwise false.</returns>
        [OperationContract]
        bool DoesPlaybackGroupExist(int playbackGroupId);

		///<summary>
		///Sets the specified property value.
		///</summary>
		///<exception cref="TitanNotFoundException">Thrown when playback group not found.</exception>
		///<param name="token">The token associated with this operation.</param>
		///<param name="playbackGroupId">The id of the playback group to set the property of</param>
		///<param name="value">The property to set</param>
		[OperationContract]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(AcwUserNumber))]
		[ServiceKnownType(typeof(AcwPlaybackGroupKillPoint))]
		[ServiceKnownType(typeof(AcwReleaseOverride))]
		[ServiceKnownType(typeof(AcwRecordMask))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[FaultContract(typeof(TitanNotFoundException))]
		void SetPlaybackGroupPropertyValue(AcwTransactionToken token, int playbackGroupId, TitanProperty<PlaybackGroupProperties> value);

        /// <summary>
        /// Updates the user data properties of playback groups
        /// </summary>
		[OperationContract]
        void UpdateUserReleaseSettings(bool releaseToHome, AcwRecordMask releaseMask, AcwTimeSpan releaseTime, AcwClientId clientId);
    }
}
