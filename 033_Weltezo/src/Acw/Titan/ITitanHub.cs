using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	///		The interface for Titan server
	/// </summary>
	[ServiceContract(SessionMode=SessionMode.Required,CallbackContract=typeof(ITitanHubClientNotify))]
	public interface ITitanHub
	{
		/// <summary>
		///		Get the servers information to display for discovery clients
		/// </summary>
		AcwTitanNetServerInformation DeviceInfo
		{
			// Read-only over the contract and exposed under its getter's name. The hub requires a
			// session and names ITitanHubClientNotify as its callback. Ping, TerminateConnection
			// and NewMaster are not one-way, so a server making these callbacks waits for the
			// client's reply or for the call to time out.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}
		
		/// <summary>
		///		Sets the legend string for this server
		/// </summary>
		/// <param name="legend"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetDeviceLegend(string legend);

		/// <summary>
		///		Sets the id colour on discovery screens for this server
		/// </summary>
		/// <param name="colour"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetDeviceIdColour(AcwColour colour);


		/// <summary>
		///		Register a new client to the server
		/// </summary>
		/// <param name="clientId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwTitanNetServerInformation))]
		void RegisterClient(AcwClientId clientId, AcwTitanNetDeviceInformation deviceInfo);
	
		/// <summary>
		///		Connects after registration is completed
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="role"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		AcwConnectionState Connect(AcwClientId clientId, AcwDeviceMode role);
		

		/// <summary>
		///		Disconnects from client
		/// </summary>
		/// <param name="clientId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void Disconnect(AcwClientId clientId);
		

		/// <summary>
		///		Get information about clients in the network
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AcwTitanNetDeviceInformation> GetClients();


        /// <summary>
        ///     Terminate all clients connected to server.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void TerminateAllClients();
		
		
		/// <summary>
		///		Allow or deny backup clients to connect to this server (master) instance.
		///		This is used for fast switching backup/master roles.
		/// </summary>
		bool BlockNewBackupConnections
		{
			// The getter and setter are separate operations. Reading the flag and then setting it
			// takes two round trips, and another client may change it in between.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
			// Setting true is meant to stop backup clients from connecting to this master;
			// connections already made are not addressed by this property.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			set;
		}
		

		/// <summary>
		///		Tell the server to request its show data from a master server
		/// </summary>
		/// <param name="masterServerUrl"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanAccessDeniedException))]
		System.Threading.Tasks.Task ConnectAsBackup(string masterServerUrl, AcwClientId clientId, string showSectionId, bool remoteMode);
	
		
		/// <summary>
		///		Function to request restoration of normal master mode
		/// </summary>
		/// <param name="masterServerUrl"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanAccessDeniedException))]
		void RestoreFromBackup(string masterServerUrl);
		
		
		/// <summary>
		///		Promote a backup to master and change to master mode
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void TakeOverFromMaster();
		
		
		/// <summary>
		///		Leave from slave or backup mode
		/// </summary>
		/// <param name="clearShow"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void LeaveBackup(bool clearShow);
		
		
		/// <summary>
		///		Trigger the show to sync from the master server to 
		///		save bandwidth when many backup clients sync at the same time
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SyncNow(AcwClientId clientId);


		/// <summary>
		///		Function to request a takeover - only called by backup servers
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void BackupTakeover();
		
		
		/// <summary>
		///		Set safe mode on/off
		///		<para>Has to be done from UI and not remotely</para>
		/// </summary>
		/// <param name="safeMode"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetSafeMode(bool safeMode);


		/// <summary>
		///		Command a backup server to switch to slave mode
		///		<para>Only called by master</para>
		/// </summary>
		/// <param name="slaveMode">true to switch to slave mode, else false</param>
		/// <param name="masterDeviceId">device id of the master</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetSlaveMode(bool slaveMode, string masterDeviceId);

		/// <summary>
		/// Reports the fade engine of the server answering the call. GetFadeEngineStatus below
		/// takes a device id instead.
		/// </summary>
		FadeEngineInformation FadeEngineStatus { [OperationContract]
		[FaultContract(typeof(TitanException))]
		get;
		}

		/// <summary>
		/// The device id selects which device's fade engine is reported.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		FadeEngineInformation GetFadeEngineStatus(string deviceId);

		/// <summary>
		/// Besides the general fault, this declares TitanFixtureNotFoundException, so callers
		/// should handle both fault types.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		string GetLibraryPath(AcwLibrary library);

		/// <summary>
		///		set the server back to completely default mode
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetServerModeToDefault();
	}

	/// <summary>
	///		Callback interface from <seealso cref="ITitanHub" /> to Client.
	/// </summary>
	public interface ITitanHubClientNotify
	{
		/// <summary>
		///		Callback from the server to test that the client is still alive.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void Ping();

		/// <summary>
		///		Tell the client that the server is about to be shut down and that 
		///		it should close its connection.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(AcwConnectionState))]
		void TerminateConnection(AcwConnectionState reason);

		/// <summary>
		///		Tell the client that there is a new master device in the network
		/// </summary>
		/// <param name="masterDeviceId"></param>
		/// <param name="endpointUrl"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void NewMaster(string masterDeviceId, string endpointUrl);
	}
}
