using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Branolia.Titan
{
    /// <summary>
    /// Provides control of the SetList manager
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ISetListStatus))]
    public interface ISetList
    {
        /// <summary>
        /// Creates a new setlist and return an ID associated with it. SetList is empty at this
        /// point and does not exist in the show xml
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="setListName">Name of the setlist to create</param>
        /// <returns>SetList Information</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        BranoliaSetListInformation Create(BranoliaTransactionToken token, string setListName);

        /// <summary>
        /// Check set list exists
        /// </summary>
        /// <param name="setListId">Set list to check</param>
        /// <returns>True if exists othwerwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool SetListExists(int setListId);

        /// <summary>
        /// Get SetList information for a specified setlist ID
        /// </summary>
        /// <param name="setListId">SetList ID to retrieve information for</param>
        /// <returns>SetList information</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        BranoliaSetListInformation GetSetList(int setListId);

        /// <summary>
        /// Deletes a SetList
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">SetList ID to delete</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteSetList(BranoliaTransactionToken token, int setListId);

        /// <summary>
        /// Set the legend of a SetList
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">Id of the SetList to set the legend for</param>
        /// <param name="legend">The text of the legend</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetSetListName(BranoliaTransactionToken token, int setListId, string legend);

        /// <summary>
        /// Set the halo of a SetList
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">Id of the SetList to set the halo for</param>
        /// <param name="halo">The halo to set</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetSetListHalo(BranoliaTransactionToken token, int setListId, BranoliaColour halo);

        /// <summary>
        /// Gets a list of all setlist Ids
        /// </summary>
        /// <returns>List of setlist Ids</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> GetSetListIds();

        /// <summary>
        /// Check track exists
        /// </summary>
        /// <param name="trackId">Track id to check</param>
        /// <returns>True if exists otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool TrackExists(int trackId);

        /// <summary>
        /// Get track information
        /// </summary>
        /// <param name="trackId">Track id to get</param>
        /// <returns>Track information</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        BranoliaTrackInformation GetTrack(int trackId);

        /// <summary>
        /// Adds a Track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">The SetList ID to add the track to</param>
        /// <param name="trackName">The name of the track</param>
        /// <param name="page">The page to add the track on</param>
        /// <returns>Track ID created</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int AddTrack(BranoliaTransactionToken token, int setListId, string trackName, int page);

        /// <summary>
        /// Delete a Track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">Track ID to delete</param>
        /// <returns>True if the track was deleted</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DeleteTrack(BranoliaTransactionToken token, int trackId);

        /// <summary>
        /// Copy track/s from a SetList to another SetList, if the chosen track exists in the
        /// destination it will be removed and measurements in the tracking remain unchanged
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="sourceSetListId">The SetList id where the source track/s is originally located</param>
        /// <param name="sourceTrackIds">The track/s to be copied</param>
        /// <param name="destinationSetListId">The SetList the track/s will be copied to</param>
        /// <param name="destinationTrackId">The destination track id (can be the same as what the source is for example Track
        /// 1 to Track 1), if track id exists in the destination it will be removed if the move options
        /// allow it</param>
        /// <param name="option">Move options to control emptiness and tracking</param>
        /// <returns>True if the operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool CopyTrack(BranoliaTransactionToken token, int sourceSetListId, List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId,
                       BranoliaSetListMoveOptions option);

        /// <summary>
        /// Gets a track from a setlist
        /// </summary>
        /// <param name="setListId">The SetList id of the track being retrieved</param>
        /// <param name="trackId">The track to retrieve</param>
        /// <returns>Track details for the specified track</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        BranoliaTrackInformation GetTrackFromSetList(int setListId, int trackId);

        /// <summary>
        /// Gets tracks from a setlist - error if setlist does not exist
        /// </summary>
        /// <param name="setListId">The SetList Id from which the tracks will be retrieved</param>
        /// <returns>All tracks from the specified SetList</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<BranoliaTrackInformation> GetTracks(int setListId);

        /// <summary>
        /// Moves track/s from a SetList to another SetList, if the chosen track exists in the
        /// destination it will be removed
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="sourceSetListId">The SetList id where the source track/s is originally located</param>
        /// <param name="sourceTrackIds">The track/s to be moved</param>
        /// <param name="destinationSetListId">The SetList the track/s will be moved to</param>
        /// <param name="destinationTrackId">The destination track id (can be the same as what the source is for example Track
        /// 1 to Track 1), if track id exists in the destination it will be removed if the move option
        /// allows it</param>
        /// <param name="option">Move options to control emptiness and tracking</param>
        /// <returns>True if the operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool MoveTrack(BranoliaTransactionToken token, int sourceSetListId, List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId,
                       BranoliaSetListMoveOptions option);

        /// <summary>
        /// Adding a note to a track / cue
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">Id of the track to add the note on</param>
        /// <param name="strNote">The note to be added</param>
        /// <returns>True if operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool AddNote(BranoliaTransactionToken token, int trackId, string strNote);

        /// <summary>
        /// Remove all notes from a track / cue
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">Id of the track to remove the notes from</param>
        /// <returns>True if operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool RemoveNotes(BranoliaTransactionToken token, int trackId);

        /// <summary>
        /// Gets all notes for a track / cue
        /// </summary>
        /// <param name="trackId">Id of the track to get the notes from</param>
        /// <returns>List of notes</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<string> GetNotes(int trackId);

        /// <summary>
        /// Update a track name
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">Track to update the track name</param>
        /// <param name="strTrackName">The track name used to update</param>
        /// <returns>True if operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool UpdateTrackName(BranoliaTransactionToken token, int trackId, string strTrackName);

        /// <summary>
        /// Update a track halo
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track id to update</param>
        /// <param name="halo">Halo colour to set the track to</param>
        /// <returns>True if operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool UpdateTrackHalo(BranoliaTransactionToken token, int trackId, BranoliaColour halo);

        /// <summary>
        /// Record the workspace, page, macros to the track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track id to record to</param>
        /// <param name="workspaceId">The workspace id to record</param>
        /// <param name="pageId">The page id to record, -1 none</param>
        /// <param name="macroIds">Macros to record to tracks</param>
        /// <returns>True if operation was successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool RecordSnapshot(BranoliaTransactionToken token, int trackId, int workspaceId, int pageId, List<int> macroIds);

        /// <summary>
        /// Add macros to a track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track to update</param>
        /// <param name="macroIds">Macros to add</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool AddMacros(BranoliaTransactionToken token, int trackId, List<int> macroIds);

        /// <summary>
        /// Remove macros from a track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">Track to update</param>
        /// <param name="macroIds">Macro IDs to remove</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool RemoveMacros(BranoliaTransactionToken token, int trackId, List<int> macroIds);

        /// <summary>
        /// Add a workspace to the track - this should only be a root workspace
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track id to add to</param>
        /// <param name="workspace">The workspace to add</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool AddWorkspace(BranoliaTransactionToken token, int trackId, int workspace);

        /// <summary>
        /// Remove the workspace from the track
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track id to remove the workspace from</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool RemoveWorkspace(BranoliaTransactionToken token, int trackId);

        /// <summary>
        /// Move properties from one track to another - this will clear the track target id. The properties
        /// moved must be valid for target track Id modes else nothing will be moved and false will be returned
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="sourceTrackId">The source track</param>
        /// <param name="destinationTrackId">The destination track</param>
        /// <param name="propertyId">The properties to move</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool MoveTrackProperty(BranoliaTransactionToken token, int sourceTrackId, int destinationTrackId, List<int> propertyId);

        /// <summary>
        /// Park a track - track will not automatically fire
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">SetList Id to park on</param>
        /// <param name="trackId">The track to park</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool ParkTrack(BranoliaTransactionToken token, int setListId, int trackId);

        /// <summary>
        /// Unpark a track - track will automatically fire
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="trackId">The track to unpark</param>
        /// <returns>True if successful otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool UnParkTrack(BranoliaTransactionToken token, int trackId);

        /// <summary>
        /// Add macros to the default macros for a setlist
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">Setlist id to add to</param>
        /// <param name="macroIds">Macros to add to the default list</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AddDefaultMacros(BranoliaTransactionToken token, int setListId, List<int> macroIds);

        /// <summary>
        /// Remove macros from the default macros for a setlist
        /// </summary>
        /// <param name="token">Transaction token - obtain a transaction token from
        /// Common Programmer create method</param>
        /// <param name="setListId">Setlist id to remove from</param>
        /// <param name="macroIds">Macros to remove from the default list</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RemoveDefaultMacros(BranoliaTransactionToken token, int setListId, List<int> macroIds);

        /// <summary>
        /// Register for setlist notifications
        /// </summary>
        /// <param name="notificationId">Notification Id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RegisterSetListNotification(string notificationId);

        /// <summary>
        /// Unregister for setlist notifications
        /// </summary>
        /// <param name="notificationId">Notification Id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnRegisterSetListNotification(string notificationId);
    }

    /// <summary>
    /// Initates callbacks to notify registered clients about setlist information changes
    /// </summary>
    public interface ISetListStatus
    {
        /// <summary>
        /// SetList updated
        /// </summary>
        /// <param name="setListId">SetList updated</param>
        /// <param name="changeType">Type of change</param>
        [OperationContract(IsOneWay = true)]
        void SetListUpdated(int setListId, SetListTrackChangeType changeType);

        /// <summary>
        /// Track updated
        /// </summary>
        /// <param name="trackId">Track updated</param>
        /// <param name="changeType">Type of change</param>
        [OperationContract(IsOneWay = true)]
        void TrackUpdated(int trackId, SetListTrackChangeType changeType);
    }
}
