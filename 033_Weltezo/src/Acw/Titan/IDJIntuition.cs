using System.ServiceModel;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Provides DJ tap functions not available through the normal master parameters
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDJIntuition
    {
        /// <summary>
        /// Assigns the specified deck to operate on a master (or clears the existing assignment)
        /// </summary>
        /// <param name="deckId">Deck number to change the assignment for</param>
        /// <param name="master">Master to link this DJ tap to, or null for no master</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void BindDJTapToMaster(AcwTransactionToken token, int deckId, AcwMaster master);

        /// <summary>
        /// Unbinds the specified DJ tap from any master
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnBindDJTapFromMaster(AcwTransactionToken token, int deckId);
    }
}
