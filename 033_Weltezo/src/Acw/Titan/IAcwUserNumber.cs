/*
 * Declares a session-based WCF contract that maps between Titan ids and user numbers, sets them
 * one at a time or in bulk under a transaction token, and checks for or searches out free user
 * numbers.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface IAcwUserNumber
	{
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int GetTitanIdFromUserNumber(AcwUserNumber userNumber);

		/// <summary>
		/// Only this operation declares TitanPlaybackNotFoundException alongside TitanException.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);

		/// <summary>
		/// start is passed by ref, so the caller receives the service's updated value of it along
		/// with the returned id-to-user-number mapping.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesUserNumberExist(AcwUserNumber userNumber);

		/// <summary>
		/// searchup picks the direction of the search from start.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup);
	}
}
