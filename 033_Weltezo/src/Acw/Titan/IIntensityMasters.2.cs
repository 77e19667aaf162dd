namespace Weltezo.Acw.Titan
{
    using System;
    using System.ServiceModel;

    using Weltezo.Menus.Maths;

    /// <summary>
    /// Intensity master management interface
    /// This provides much of the low level control for the intensity masters on the control surface. 
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IIntensityMasters : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Get the information for an intensity master
        /// </summary>
        /// <param name="titanId">Titan id</param>
        /// <returns>Intensity master information</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		MasterInformation GetMaster(int titanId);

        /// <summary>
        /// Get the current level of the master
        /// </summary>
        /// <param name="masterId">Mater id</param>
        /// <returns>Level</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		float GetMasterLevel(int masterId);

        /// <summary>
        /// Set the level of a particular intensity master
        /// </summary>
        /// <param name="clientId">Name of control surface</param>
        /// <param name="masterId">Master id</param>
        /// <param name="level">Adjustment to make to level</param>
        /// <returns>Is off or which end of fade</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		bool SetMasterLevel(AcwClientId clientId, int masterId, LevelAdjust level);

        /// <summary>
        /// Flash a master in/out
        /// </summary>
        /// <param name="titanId">Titan id</param>
        /// <param name="flashIn">flash direction</param>
        /// <param name="active">Active (userlock) state</param>
        /// <param name="clientId">Client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void FlashMaster(int titanId, bool flashIn, bool active, AcwClientId clientId);

        /// <summary>
        /// Set the legend on a master
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master Id</param>
        /// <param name="newLegend">New legend to assign</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetMasterLegend(AcwTransactionToken token, int masterId, string newLegend);

		/// <summary>
		/// Get the legend for a master
		/// </summary>
		/// <param name="masterId">Master Id</param>
		/// <returns>Legend</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		string GetMasterLegend(int masterId);


        /// <summary>
        /// Set the halo on an intensity master
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master Id</param>
        /// <param name="halo">Halo</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetMasterHalo(AcwTransactionToken token, int masterId, AcwColour halo);

        /// <summary>
        /// Reset a master legend back to default
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master Id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetMasterLegend(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Reset a masters level back to default
        /// </summary>
        /// <param name="token">Transaction Token</param>
        /// <param name="masterId">Master Id</param>
       [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetMasterLevel(AcwTransactionToken token, int masterId);

       /// <summary>
       /// Get the ID for a master 
       /// </summary>
       /// <param name="masterType">Type of master</param>
       /// <param name="index">Index of master</param>
       /// <returns>master id</returns>
       [OperationContract]
		[FaultContract(typeof(TitanException))]
		int GetMasterId(AcwMasterType masterType, int index);


        /// <summary>
        /// Set the level of a rate master in BPM
        /// </summary>
        /// <param name="clientId">Title of control surface</param>
        /// <param name="masterId">master id</param>
        /// <param name="level">Adjustment to make</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetRateMasterBPM(AcwClientId clientId, int masterId, LevelAdjust level);

        /// <summary>
        /// Set the speed multiplier of a master
        /// </summary>
        /// <param name="masterId">Master Id</param>
        /// <param name="level">Level to set</param>
        /// <param name="clientId">Title of control surface</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetSpeedMultiplier(int masterId, LevelAdjust level, AcwClientId clientId);

        /// <summary>
        /// Set the scale of a master which in turn effects the speed multiplier
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master id</param>
        /// <param name="scale">Value of scale</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetSpeedMultiplierScale(AcwTransactionToken token, int masterId, double scale);

        /// <summary>
        /// Set whether or not to view the speed master on the fader
        /// </summary>
        /// <param name="token">Transaciton token</param>
        /// <param name="masterId">Id of mster</param>
        /// <param name="onFader">True if view on the fader</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetSpeedMultiplierOnFader(AcwTransactionToken token, int masterId, bool onFader);

        /// <summary>
        /// Release a speed master property that has been set as required by the console, there is no corresponding accessor
        /// </summary>
        /// <param name="clientId">Client id</param>
        /// <param name="masterId">Master Id</param>
        /// <param name="propertyId">String id of property to release</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ReleaseSpeedMasterProperty(AcwClientId clientId, int masterId, string propertyId);

        /// <summary>
        /// Assign a master to the programmer
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Id of master</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void AssignMaster(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Reset a speed master to it's default state
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetMaster(AcwTransactionToken token, int masterId);


        /// <summary>
        /// Reset All master to their default state - this will not kill off any existing playbacks
        /// </summary>
        /// <param name="token">token</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetAllMasters(AcwTransactionToken token);


        /// <summary>
        /// Set a property of a master without direct control
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="masterId">Master Id</param>
        /// <param name="value">Property value</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetIntensityMasterPropertyValue(AcwTransactionToken token, int masterId, TitanProperty<IntensityMasterProperties> value);


        /// <summary>
        /// Set the rate over time
        /// </summary>
        /// <param name="clientId">Client destination</param>
        /// <param name="masterId">Master id</param>
        /// <param name="bpm">rate in BPM</param>
        /// <param name="dateTime">Date Time pulse of happened</param>
        /// <param name="compensateForScale">Should the rate be scaled first using the masters current scale</param>
        /// <param name="resetSpeedMultiplier">Should the speed multipler be reset to 1x first</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetAndSyncMaster(AcwClientId clientId, int masterId, double bpm, DateTime dateTime, bool compensateForScale, bool resetSpeedMultiplier);

		/// <summary>
		/// Adjusts the edge time of the master based on the a supplied time (positive or negative) compared to the measured edge time
		/// </summary>
		/// <param name="clientId">Client just passed to actual call but not used at the moment</param>
		/// <param name="masterId">Master Id</param>
		/// <param name="timeDelta">Time delta</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void AdjustMasterEdgeTime(AcwClientId clientId, int masterId, float timeDelta);

        /// <summary>
        /// Invert any level set on the selected master
        /// </summary>
        /// <param name="clientId">The client host launching the result</param>
        /// <param name="masterId">Master Id</param>
        /// <returns>Error (Off or At Max)</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		bool InvertMaster(AcwClientId clientId, int masterId);
    }
}
