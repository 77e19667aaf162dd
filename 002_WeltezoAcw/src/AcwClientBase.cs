/*
 * Wraps a WCF ClientBase proxy so that contract operations using the data contract serializer
 * accept object graphs of up to Int32.MaxValue items, and so that disposing the proxy closes it
 * gracefully or aborts it. Each constructor that calls the base directly runs the same loop over
 * the endpoint's operations once the base has built the channel factory.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Weltezo.Acw
{
	public class AcwClientBase<TChannel> : ClientBase<TChannel>, IDisposable
		where TChannel : class
	{
		public AcwClientBase() : base()
		{
			foreach (OperationDescription op in this.ChannelFactory.Endpoint.Contract.Operations)
			{
				// Operations that carry no DataContractSerializerOperationBehavior are skipped and
				// keep their default limits.
				if (op.Behaviors.Find<DataContractSerializerOperationBehavior>() is DataContractSerializerOperationBehavior dataContractBehavior)
				{
					dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
				}
			}
		}

		public AcwClientBase(string endpointConfigurationName,
					   string address) : base(endpointConfigurationName, address)
		{
			foreach (OperationDescription op in this.ChannelFactory.Endpoint.Contract.Operations)
			{
				if (op.Behaviors.Contains(typeof(DataContractSerializerOperationBehavior)))
				{
					if (op.Behaviors[typeof(DataContractSerializerOperationBehavior)] is DataContractSerializerOperationBehavior dataContractBehavior)
					{
						dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
					}
				}
			}
		}

		public AcwClientBase(Binding binding, EndpointAddress address,
							 bool autoconnect) : base(binding, address)
		{
			foreach (OperationDescription op in this.ChannelFactory.Endpoint.Contract.Operations)
			{
				if (op.Behaviors.Find<DataContractSerializerOperationBehavior>() is DataContractSerializerOperationBehavior dataContractBehavior)
				{
					dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
				}
			}
		}

		public AcwClientBase(Binding binding, EndpointAddress address) : this(binding, address, true)
		{}

		public void Dispose()
		{
			try
			{
				// A proxy that is already closed or closing needs no work, and a faulted one
				// cannot be closed, so it is aborted instead.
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
				// Close can fail on the wire or time out, and aborting still releases the channel;
				// exceptions of any other type propagate to the caller.
				this.Abort();
			}
			catch (TimeoutException)
			{
				this.Abort();
			}
		}
	}
}
