using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.PioneerDJ.Events;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Changes to deck bindings and to BPM triggers take a transaction token. The queries and
    /// SetMasterPlayer take none.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPioneerDJ
    {
        /// <summary>
        /// Binds a cdj to a master
        /// </summary>
        /// <param name="deckId">The deck id. With Titan this should be between 1 and 4 (inclusive)</param>
        /// <param name="master">The master to bind the player to</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void BindDJTapToMaster(AcwTransactionToken token, int deckId, AcwMaster master);

        /// <summary>
        /// Unbinds the master from a cdj
        /// </summary>
        /// <param name="deckId">The deck id. With Titan this should be between 1 and 4 (inclusive)</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnBindDJTapFromMaster(AcwTransactionToken token, int deckId);


        /// <summary>
        /// Gets the data for all cdjs that have a waveform and are list on the network
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        IEnumerable<PioneerDJPlayerData> GetAllCDJsWithWaveforms();

        /// <summary>
        /// Gets the data for a specific cdj that has a waveform
        /// </summary>
        /// <param name="id">The player id of the cdj</param>
        /// <exception cref="PlayerNotFoundException">Thrown when cdj was either not found or not available</exception>
        /// <returns>The cdj data and waveforms of the requested cdj</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(PlayerNotFoundException))]
        PioneerDJPlayerData GetCDJWithWaveform(int id);

        /// <summary>
        /// Gets the master information and all the players currently on the network
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        PioneerDJStatusData GetSystemStatus();

        /// <summary>
        /// Sets the player with the given id as master player.
        /// </summary>
        /// <param name="playerId">The player id of the player that should become master</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetMasterPlayer(int playerId);

		/// <summary>
		/// Enables/Disables the pioneer receiver to respond to BPM triggers.
		/// </summary>
		/// <param name="enabled">Whether or not the receiver should respond to BPM triggers</param>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		void SetBPMTriggersEnabled(AcwTransactionToken token, bool enabled);
	}
}
