using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	///		The interface for the show sections
	/// </summary>
	[ServiceContract]
	public interface IShowSections
	{
		/// <summary>
		///		Creates a new show section
		/// </summary>
		/// <param name="showSectionId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool CreateShowSection(AcwTransactionToken token, string showSectionId);
	
		/// <summary>
		///		Copy from one show section to another. 
		/// </summary>
		/// <param name="sourceShowSectionId">show section to copy from</param>
		/// <param name="newShowSectionId">show section to copy to</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId clientId);
	
		/// <summary>
		///		Does the show section exist
		/// </summary>
		/// <param name="showSectionId"></param>
		/// <returns></returns>
		[OperationContract]
		bool DoesShowSectionExist(string showSectionId);

		/// <summary>
		///		Listen for events on the show
		/// </summary>
		/// <param name="showSectionId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool SubscribeToShowSection(string showSectionId, AcwClientId clientId);
	
		/// <summary>
		///		Stop listening for events on the show
		/// </summary>
		/// <param name="showSectionId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId);
		 
		/// <summary>
		///		Get the unique identifiers of all showsections
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<string> GetShowSectionIds();
	}
}
