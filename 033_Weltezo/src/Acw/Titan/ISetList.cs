/*
 * Declares the session-based service contract for set lists and their tracks. It covers creating,
 * reading, renaming, recolouring and deleting set lists; adding, copying, moving, parking and
 * deleting tracks; and attaching notes, macros, workspaces and snapshots to tracks. Every call
 * that changes data takes an AcwTransactionToken, while queries take only ids. Change notices come
 * back through the ISetListStatus callback, and the client registers and unregisters a
 * notification id for set list notifications. Every operation declares TitanException as its
 * fault.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Acw.Titan {
	/// <summary>
	/// The one-way ISetListStatus calls travel back over the session the client opens, so the
	/// binding used for this contract must support sessions.
	/// </summary>
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required, CallbackContract=typeof(ISetListStatus))]
	public interface ISetList
	{
				
				/// <summary>
				/// Create returns the whole AcwSetListInformation for the new set list, so the
				/// caller gets its id and initial state without a follow-up GetSetList call.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.Titan.AcwSetListInformation Create (Weltezo.Acw.AcwTransactionToken token, string setListName);
				
				/// <summary>
				/// SetListExists and GetSetList both key on the set list id, and neither takes a
				/// transaction token, like every query in this contract.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool SetListExists (int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.Titan.AcwSetListInformation GetSetList (int setListId);
				
				/// <summary>
				/// Deleting, renaming and setting the halo colour of a set list each need a
				/// transaction token and return nothing, so a failure reaches the caller only as a
				/// TitanException fault.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DeleteSetList (Weltezo.Acw.AcwTransactionToken token, int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetSetListName (Weltezo.Acw.AcwTransactionToken token, int setListId, string legend);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetSetListHalo (Weltezo.Acw.AcwTransactionToken token, int setListId, Weltezo.Acw.AcwColour halo);
				
				/// <summary>
				/// Returns ids only; the details for each come from GetSetList.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<int> GetSetListIds ();
				
				/// <summary>
				/// TrackExists and GetTrack take a bare track id with no set list id, whereas
				/// GetTrackFromSetList takes both.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool TrackExists (int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.Titan.AcwTrackInformation GetTrack (int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int AddTrack (Weltezo.Acw.AcwTransactionToken token, int setListId, string trackName, int page);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool DeleteTrack (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				/// <summary>
				/// Copies a list of source tracks from one set list into a destination set list at
				/// a destination track id, with an AcwSetListMoveOptions value passed along with
				/// them.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool CopyTrack (Weltezo.Acw.AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, Weltezo.Acw.Titan.AcwSetListMoveOptions option);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.Titan.AcwTrackInformation GetTrackFromSetList (int setListId, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<Weltezo.Acw.Titan.AcwTrackInformation> GetTracks (int setListId);
				
				/// <summary>
				/// Takes the same arguments as CopyTrack, so a caller can switch between copying
				/// and moving without reshaping the request.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool MoveTrack (Weltezo.Acw.AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, Weltezo.Acw.Titan.AcwSetListMoveOptions option);
				
				/// <summary>
				/// AddNote adds a single string per call, while RemoveNotes takes no note argument
				/// and so cannot single one out; GetNotes returns the track's notes as a list.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddNote (Weltezo.Acw.AcwTransactionToken token, int trackId, string strNote);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveNotes (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<string> GetNotes (int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UpdateTrackName (Weltezo.Acw.AcwTransactionToken token, int trackId, string strTrackName);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UpdateTrackHalo (Weltezo.Acw.AcwTransactionToken token, int trackId, Weltezo.Acw.AcwColour halo);
				
				/// <summary>
				/// Records a snapshot into a track from a workspace id, a page id and a list of
				/// macro ids, all under one transaction token.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RecordSnapshot (Weltezo.Acw.AcwTransactionToken token, int trackId, int workspaceId, int pageId, System.Collections.Generic.List<int> macroIds);
				
				/// <summary>
				/// AddMacros and RemoveMacros take lists, so several macros change in one call and
				/// one transaction.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddMacros (Weltezo.Acw.AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveMacros (Weltezo.Acw.AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds);
				
				/// <summary>
				/// AddWorkspace takes a single workspace id, while RemoveWorkspace takes no
				/// workspace argument, only the track id.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddWorkspace (Weltezo.Acw.AcwTransactionToken token, int trackId, int workspace);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveWorkspace (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				/// <summary>
				/// Moves the properties listed by id from the source track to the destination
				/// track.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool MoveTrackProperty (Weltezo.Acw.AcwTransactionToken token, int sourceTrackId, int destinationTrackId, System.Collections.Generic.List<int> propertyId);
				
				/// <summary>
				/// ParkTrack needs the set list id as well as the track id, but UnParkTrack needs
				/// only the track id.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool ParkTrack (Weltezo.Acw.AcwTransactionToken token, int setListId, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UnParkTrack (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				/// <summary>
				/// Default macros belong to a set list rather than a track; both calls take lists
				/// and return nothing.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void AddDefaultMacros (Weltezo.Acw.AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RemoveDefaultMacros (Weltezo.Acw.AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds);
				
				/// <summary>
				/// Takes a string id rather than a set list id, so registration is not tied to any
				/// one set list.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RegisterSetListNotification (string notificationId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void UnRegisterSetListNotification (string notificationId);
	}
}
