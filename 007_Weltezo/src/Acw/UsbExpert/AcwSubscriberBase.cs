/*
 * Keeps a WCF duplex subscription alive for a service contract, with this object as the callback
 * instance. Connect sets Connected and calls TryConnect. TryConnect subscribes and re-arms a
 * one-shot timer for PollInterval milliseconds, so each poll schedules the next. It raises
 * ChannelConnected or ChannelDisconnected when the open channel differs from the one seen at the
 * last poll. OpenChannel replaces any channel that is not open, while ConnectedChannel only
 * reports an open one and never creates one. Connect, Disconnect and TryConnect share threadLock,
 * so a poll never runs alongside a connect or disconnect.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert
{
	public class AcwSubscriberBase<TChannel>:IAcwControl where TChannel : class ,IAcwSubscription
	{
		#region members

		DuplexChannelFactory<TChannel> channels;

		object threadLock = new object();

		/// <summary>
		/// Created with only a callback, so it does not fire until TryConnect calls Change.
		/// </summary>
		Timer keepAliveTimer;
		int pollInterval = 5000;
		protected EndpointAddress endpoint;
		IChannel connectedChannel;
		TChannel lastConnectedChannel;
		#endregion

		public event EventHandler ChannelConnected;
		public event EventHandler ChannelDisconnected;

		protected AcwSubscriberBase()
		{
		}

		public AcwSubscriberBase(String endpointName)
		{
			Task.Run(() =>
			{
				channels = new DuplexChannelFactory<TChannel>(new InstanceContext(this), endpointName);
				keepAliveTimer = new Timer(TryConnect);
			}).Wait();
		}
		public AcwSubscriberBase(EndpointAddress endpoint)
		{
			// A client endpoint for this contract in the program's config (net.tcp where there are
			// no named pipes) takes the place of the fixed pipe address.
			if (HasConfiguredEndpoint())
			{
				// Initialise(null) uses the configured endpoint, and endpoint stays null, so
				// OpenChannel creates channels with the configured address.
				Initialise(null);
				return;
			}
			this.endpoint = endpoint;
			// Every quota and size limit is raised to int.MaxValue, so large panel lists and byte
			// arrays are not rejected by the default limits.
			var readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
			
			readerQuotas.MaxDepth = int.MaxValue;
			readerQuotas.MaxStringContentLength = int.MaxValue;
			readerQuotas.MaxArrayLength  = int.MaxValue;
			readerQuotas.MaxBytesPerRead  = int.MaxValue;
			readerQuotas.MaxNameTableCharCount = int.MaxValue;
			
			NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
			// Fifty seconds.
			binding.ReceiveTimeout = new TimeSpan(0, 0, 50);
			binding.MaxBufferPoolSize = int.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.ReaderQuotas = readerQuotas;
			Initialise(binding);
		}
		
		public AcwSubscriberBase(EndpointAddress endpoint, Binding binding) 
		{
			this.endpoint = endpoint;
			Initialise(binding);
		}

		protected void Initialise(Binding binding)
		{
			Task.Run(() =>
			{
				// "*" selects the configuration endpoint for this contract, the one that
				// HasConfiguredEndpoint found.
				channels = binding == null
					? new DuplexChannelFactory<TChannel>(new InstanceContext(this), "*")
					: new DuplexChannelFactory<TChannel>(new InstanceContext(this), binding);
				keepAliveTimer = new Timer(TryConnect);
			}).Wait();
		}

		static bool HasConfiguredEndpoint()
		{
			var client = System.Configuration.ConfigurationManager.GetSection("system.serviceModel/client") as System.ServiceModel.Configuration.ClientSection;
			// The contract is matched by the full type name of TChannel, so a config entry must
			// name it with its namespace.
			return client != null && client.Endpoints.Cast<System.ServiceModel.Configuration.ChannelEndpointElement>().Any(e => e.Contract == typeof(TChannel).FullName);
		}

		public bool Connected { get; private set; }

		public bool IsAlive()
		{
			return ConnectedChannel != null;
		}

		public int PollInterval
		{
			get { return pollInterval; }
			set { pollInterval = value; }
		}


		public void Connect()
		{
			lock (threadLock)
			{
				Connected = true;
				// The first attempt runs synchronously, so on return ConnectedChannel already
				// shows whether it worked.
				TryConnect(null);
			}
		}

		public void Disconnect()
		{
			lock (threadLock)
			{
				Connected = false;
				// The timer is stopped first so that no poll reopens the channel while it is being
				// torn down.
				keepAliveTimer.Change(-1, -1);
				try
				{
					// OpenChannel creates a fresh channel if the current one is not open, so the
					// unsubscribe goes out on an open or new channel.
					OpenChannel.UnSubscribe();
					if (connectedChannel != null)
					{
						connectedChannel.Close();
					}
				}
				catch (CommunicationException)
				{
					connectedChannel.Abort();
				}
				catch (TimeoutException)
				{
					// a service that does not answer the close in time is let go, as one that has gone
					connectedChannel?.Abort();
				}
				finally
				{
					// Both are cleared, so the next Connect sees a null "before" and raises
					// ChannelConnected once subscribed.
					connectedChannel = null;
					lastConnectedChannel = null;
				}
			}
		}

		private void TryConnect(object state)
		{
			try
			{
				lock (threadLock)
				{
					if (Connected)
					{
						// Example: the last poll left channel A open, and A has since faulted.
						// OpenChannel aborts A and creates B, the subscribe then fails, and
						// ConnectedChannel is null. Null differs from A, so ChannelDisconnected
						// fires.
						TChannel before = lastConnectedChannel;

						try
						{
							Subscribe();
						}
						catch (CommunicationException) { }
						catch (TimeoutException) { }

						lastConnectedChannel = ConnectedChannel;
						// This is reached after communication or timeout failures, so polling goes
						// on while the service is down. Any other exception skips it, and the
						// timer is then not re-armed.
						keepAliveTimer.Change(PollInterval, -1);

						//did the connection change?
						if (before != ConnectedChannel)
						{
							//connection changed
							if (ChannelConnected != null && ConnectedChannel != null)
							{
								ChannelConnected(this, EventArgs.Empty);
							}
							if (ChannelDisconnected != null && ConnectedChannel == null)
							{
								ChannelDisconnected(this, EventArgs.Empty);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (UnhandledException != null)
				{
					// The false argument marks the exception as non-terminating.
					UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
				}
			}
		}

		protected virtual void Subscribe()
		{
			OpenChannel.Subscribe();
		}

		public event UnhandledExceptionEventHandler UnhandledException;

		protected TChannel OpenChannel
		{
			get
			{
				// A faulted channel is aborted, because Close on a faulted WCF channel throws. Any
				// other channel that is not open is closed before it is replaced.
				if(connectedChannel== null ||  connectedChannel.State != CommunicationState.Opened)
				{
				
					if (connectedChannel != null)
					{
						if (connectedChannel.State == CommunicationState.Faulted)
						{
							connectedChannel.Abort();
						}
						else
						{
							connectedChannel.Close();
						}
					}

					if (endpoint == null)
					{
						connectedChannel = (IChannel)channels.CreateChannel();
					}
					else
					{
						connectedChannel = (IChannel)channels.CreateChannel(endpoint);
					}
				}

				return (TChannel)connectedChannel;
			}
		}

		protected TChannel ConnectedChannel
		{
			get
			{
				if (connectedChannel != null && connectedChannel.State == CommunicationState.Opened)
				{
					return (TChannel)connectedChannel;
				}
				else
				{
					return null;
				}

			}
		}

	}
}
