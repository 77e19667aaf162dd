/*
 * Declares a session-based service contract for licensing, extending IAcwServiceKeepAlive. Clients
 * read the computer key, activate or remove a license, switch to offline mode and write a token
 * file to a directory. Every operation declares TitanException as its fault.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Acw.Titan {
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface ISecurity : Weltezo.Acw.IAcwServiceKeepAlive
	{
		/// <summary>
		/// Only the getter is an operation, so clients can read the key but never set it through
		/// the service.
		/// </summary>
		string ComputerKey {
			[System.ServiceModel.OperationContractAttribute ()]
			[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
			get;
		}
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void ActivateLicense (string activationCode);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		uint RemoveLicense ();
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetOfflineMode ();
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool WriteTokenFile (string outputDirectory);
	}
}
