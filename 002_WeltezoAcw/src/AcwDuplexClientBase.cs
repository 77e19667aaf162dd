/*
 * WCF duplex proxy built from an InstanceContext that receives the service's callbacks, with the
 * same close-or-abort disposal as AcwClientBase; it also exposes the inner channel as an
 * ICommunicationObject.
 */
using System;
using System.ServiceModel;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw
{
	public class AcwDuplexClientBase<TChannel> : DuplexClientBase<TChannel>, IDisposable, IAcwClientBase
		where TChannel : class
	{

		public AcwDuplexClientBase(InstanceContext inputContext) : base(inputContext)
		{}

		public AcwDuplexClientBase(InstanceContext inputContext, string endpointConfigurationName,
					   string address) : base(inputContext, endpointConfigurationName, address)
		{}

		public void Dispose()
		{
			try
			{
				if (this.State != CommunicationState.Closed && this.State != CommunicationState.Closing)
				{
					if (this.State != CommunicationState.Faulted)
					{
						this.Close();
					}
					else
					{
						this.Abort();
					}
				}
			}
			catch (CommunicationException)
			{
				this.Abort();
			}
			catch (TimeoutException)
			{
				this.Abort();
			}
		}

		/// <summary>
		/// Lets callers inspect or close the underlying channel, for example through
		/// AcwUtilities.CloseService.
		/// </summary>
		public ICommunicationObject ComunicationChannel => this.InnerChannel;
	}
}
