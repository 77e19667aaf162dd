using System;
using Weltezo.Acw.Titan.Exceptions;
using Weltezo.Menus.Maths;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
    /// The Intensity Masters service shared by multiple devices.
    /// </summary>
    /// <ver>12.0.008</ver>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IIntensityMasters : IAcwServiceKeepAlive
    {
        #region Functions

        /// <summary>
        /// Get the master information for the requested master id
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(TitanNotFoundException))]
        MasterInformation GetMaster(int titanId);

        /// <summary>
        /// Returns the master level
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        float GetMasterLevel(int masterId);

        /// <summary>
        /// Updates a master with a new absolute LevelAdjust as an output
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool SetMasterLevel(AcwClientId clientId, int masterId, LevelAdjust level);

        /// <summary>
        /// Flash or release a master
        /// </summary>
        /// <param name="titanId">TitanID of the master (Grand, Bin1, unassigned etc)</param>
        /// <param name="flashIn">True to flash the master at full, false to release</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        void FlashMaster(int titanId, bool flashIn, bool active, AcwClientId clientId);

        /// <summary>
        /// Sets the master legend
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetMasterLegend(AcwTransactionToken token, int masterId, string newLegend);

        /// <summary>
        /// Gets the legend of the passed master as a string
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        string GetMasterLegend(int masterId);

        /// <summary>
        /// Sets the master halo
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetMasterHalo(AcwTransactionToken token, int masterId, AcwColour halo);

        /// <summary>
        /// Resets the legend of the passed master
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetMasterLegend(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Resets the level of the passed master
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetMasterLevel(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Returns the titan ID for the top master of the specified type
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int GetMasterId(AcwMasterType masterType, int index);

        /// <summary>
        /// Sets the master level from a rate parameter in BPM and adjusts the direction of the master
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetRateMasterBPM(AcwClientId clientId, int masterId, LevelAdjust level);

        /// <summary>
        /// Sets the specified master's speed multiplier.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetSpeedMultiplier(int masterId, LevelAdjust level, AcwClientId clientId);
        #endregion Functions

        #region Data Property

        /// <summary>
        /// Sets the specified master's speed multiplier scale.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetSpeedMultiplierScale(AcwTransactionToken token, int masterId, double scale);

        /// <summary>
        /// This follows the pattern used throughout this file. Calls that store a master setting
        /// take a transaction token, while calls that move a live level, such as
        /// SetSpeedMultiplier, take a client ID.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetSpeedMultiplierOnFader(AcwTransactionToken token, int masterId, bool onFader);

        /// <summary>
        /// Stores the flag behind a transaction token. SetAndSyncMaster receives a separate
        /// resetSpeedMultiplierOverride on each call, so the stored flag is not the only input that
        /// controls that behaviour.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetResetSpeedMultiplierOnSync(AcwTransactionToken token, int masterId, bool reset);

        /// <summary>
        /// Applies the release of the specified master property
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ReleaseSpeedMasterProperty(AcwClientId clientId, int masterId, string propertyId);

        /// <summary>
        /// Trigger a mastergroup to be added to a new physical master
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void AssignMaster(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Removes the specific group from the master. Don't call for programmer masters.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetMaster(AcwTransactionToken token, int masterId);

        /// <summary>
        /// Takes no master ID and covers every master in a single call, rather than one ResetMaster
        /// call per ID. Like ResetMaster, it requires a transaction token.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void ResetAllMasters(AcwTransactionToken token);

        /// <summary>
        /// A single generic setter that handles any IntensityMasterProperties entry. The property
        /// and its value both travel inside the TitanProperty.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetIntensityMasterPropertyValue(AcwTransactionToken token, int masterId, TitanProperty<IntensityMasterProperties> value);

        /// <summary>
        /// Pass a DateTime with its Kind set. The serializer keeps the Kind and converts Local
        /// values between time zones, but it sends Unspecified values unchanged, so a console and a
        /// client on different clocks can read the same instant differently. Unlike the other level
        /// calls, bpm is a plain double here rather than a LevelAdjust.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetAndSyncMaster(AcwClientId clientId, int masterId, double bpm, DateTime dateTime, bool compensateForScale, AcwOverride resetSpeedMultiplierOverride);

        /// <summary>
        /// Adjusts the Edge time of the master by the amount specified
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void AdjustMasterEdgeTime(AcwClientId clientId, int masterId, float timeDelta);

        /// <summary>
        /// Returns true if the master is in an inverted state
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool InvertMaster(AcwClientId clientId, int masterId);
        #endregion Data Property
    }
}
