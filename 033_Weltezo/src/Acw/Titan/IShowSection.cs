using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Streaming;
using System;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Notifications for one show section, plus two save calls. Every member marked IsOneWay
	/// returns void and sends no reply. The sender therefore never learns whether a notification
	/// was handled, or whether handling it failed. Only SaveShowSection and SaveCaptureShow wait
	/// for an answer, and only SaveShowSection declares a fault. Load, save and new-show failures
	/// reach the receiver as exception objects passed as ordinary parameters, not as faults. Each
	/// ServiceKnownType list names the derived types the serializer will accept in that operation's
	/// parameters. A subtype sent without being listed, or otherwise known, fails to deserialize,
	/// so a new subtype has to be added to the list of every operation that may carry it. The
	/// obsolete progress members are still operations of this contract, and deleting them removes
	/// them for every client built against it.
	/// </summary>
	public interface IShowSection 
	{
		/// <summary>
		///		Occurs just before a new show is made
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OnBeforeNew();

		/// <summary>
		///		Occurs when a new show is made
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OnNew(NewShowInformation info);

		/// <summary>
		///		Occurs when a new show is made
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OnAfterNew(NewShowInformation info);

		/// <summary>
		///		Occurs when a new show operation has to report an error
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void OnNewError(TitanNewShowException ex);

		/// <summary>
		///		Saves the show section to an ACW-Titan show editor.
		/// </summary>
        /// <exception cref="TitanSaveShowException">Unable to save show section.</exception>
		[OperationContract]
		[FaultContract(typeof(TitanSaveShowException))]
		SectionClientData SaveShowSection();

		/// <summary>
		///		Function to save a capture file
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		bool SaveCaptureShow();
		
		/// <summary>
		///		Client calls this when a load of a show on the server starts.
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void OnLoadStarted();

		/// <summary>
		///		Client calls this after a successful load of a show on the server.
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void OnLoad();

		/// <summary>
		///		Client calls this after a successful load of a show on the server.
		/// </summary>
		/// <param name="showFullPath"></param>
		/// <param name="loadType"></param>
		[OperationContract(IsOneWay=true)]
		void OnLoadFinished(string showFullPath, string showName, AcwClientId clientId, AcwTitanShowFileType loadType);

		/// <summary>
		///		Client calls this with load progress from the server.
		/// </summary>
		/// <param name="status"></param>
		/// <param name="progress"></param>
		[OperationContract(IsOneWay = true)]
		[Obsolete("Please use OnLoadSaveShowProgress Instead, obsolete")]
		void OnLoadProgress(string status, float progress);

		/// <summary>
		///		Client calls this with load progress from the server.
		/// </summary>
		/// <param name="info"></param>
		[OperationContract(IsOneWay = true)]
		[ServiceKnownType(typeof(LoadShowProgressInformation))]
		[ServiceKnownType(typeof(LoadShowStatusInformation))]
		[ServiceKnownType(typeof(LoadShowProgressTypeState))]
		void OnLoadShowProgress(LoadShowInformationNotification info);
		
		/// <summary>
		///		Client calls this after there is a failure on the server.
		/// </summary>
		/// <param name="ex"></param>
		[OperationContract(IsOneWay=true)]
		[ServiceKnownType(typeof(TitanException))]
		[ServiceKnownType(typeof(TitanLoadFileVersionException))]
		[ServiceKnownType(typeof(TitanLoadShowNodeUnavailableException))]
		void OnLoadError(TitanLoadShowException ex);

		/// <summary>
		///		Client calls this after there is a warning on the server.
		/// </summary>
		/// <param name="ex"></param>
		[OperationContract(IsOneWay = true)]
		[ServiceKnownType(typeof(TitanException))]
		[ServiceKnownType(typeof(TitanLoadShowLoadXmlException))]
		[ServiceKnownType(typeof(AcwTraceEventType))]
		void OnLoadWarning(TitanLoadShowLoadXmlException ex);

		/// <summary>
		///		Client is notified when a save starts.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OnSaveStarted();

		/// <summary>
		///		Client is notified when a title is saved.
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void OnSaveFinished(string showFullPath, string showName, AcwClientId clientId, AcwTitanShowFileType saveType, SaveShowProgressInformation progressReport);

		/// <summary>
		///		Client is notified of save progress.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		[Obsolete("Function obsolete")]
		void OnSaveProgress(string status, float progress);

		/// <summary>
		///		Client is notified if there is a save error.
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void OnSaveError(TitanSaveShowException ex);

		/// <summary>
		///		Notification that the stream save has finished
		/// </summary>
		/// <param name="status">if true the save is successful</param>
		/// <param name="serverFilePath">the save file path</param>
		/// <param name="clientFilePath">the file path on the client</param>
		[OperationContract(IsOneWay=true)]
		void OnClientStreamSaveFinished(bool status, string serverFilePath, string clientFilePath, AcwClientId clientId);

		
		/// <summary>
		///		Notification of a show load failure at startup
		/// </summary>
		/// <param name="state">the last state reached</param>
		[OperationContract(IsOneWay = true)]
		void OnStartupShowFailed(LoadStates state);

		/// <summary>
		/// Notification of a streaming action that has happened on the server
		/// </summary>
		/// <param name="streamingData">the event data</param>
		[OperationContract(IsOneWay = true)]
		[ServiceKnownType(typeof(StreamingEventData))]
		[ServiceKnownType(typeof(AcwClientId))]
		[ServiceKnownType(typeof(AcwStreamingAction))]
		[ServiceKnownType(typeof(AcwStreamingFileType))]
		void OnStreamingEvent(StreamingEventData streamingData);
	}
}
