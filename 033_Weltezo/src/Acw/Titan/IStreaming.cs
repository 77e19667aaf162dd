using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Client streaming service interface.
	/// </summary>
	[ServiceContract]
	public interface IStreaming : IAcwServiceKeepAlive
	{
		/// <summary>
		///		Get a file stream of a show file and return it.
		/// </summary>
		/// <param name="showLocation">global path to the file to stream.</param>
		/// <returns>FileStream object to access the show file content's.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Stream GetShow(string showLocation);

		/// <summary>
		///		Get a file stream of a show file without saving it and return it.
		/// </summary>
		/// <param name="clientId">clients id for requested show.</param>
		/// <returns>FileStream object to access the show file content's.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanSaveShowException))]
		Stream GetCurrentShow(AcwClientId clientId);

		/// <summary>
		///		Send/upload a show to be loaded on the server, stream based.
		/// </summary>
		/// <param name="stream">Stream request containing load information.</param>
		/// <returns>Async task for service operation / blocking until done.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SendShowToLoadAsync(LoadShowFileRequest stream);
		
		/// <summary>
		///		Send/upload a show to be imported on the server, stream based.
		/// </summary>
		/// <param name="stream"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SendShowToImport(UploadFileRequest stream);

		/// <summary>
		///		send capture show to server. writes to location on the server
		/// </summary>
		/// <returns>Async task for service operation / blocking until done.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwTransactionToken))]
		Task SendCaptureShowToSaveAsync(UploadCaptureFileRequest stream);

		/// <summary>
		///		Get a file stream of the current capture show and return it.
		/// </summary>
		/// <returns>FileStream object to access the show file content's.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanSaveShowException))]
		Stream GetCurrentCaptureShow();

		/// <summary>
		///		Delete a capture file from the local system. 
		/// </summary>
		/// <param name="token"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanSaveShowException))]
		void DeleteCaptureShow(AcwTransactionToken token);
	}
}
