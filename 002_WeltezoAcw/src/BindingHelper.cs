/*
 * Builds WCF bindings for net.tcp, streamed net.tcp, named-pipe and UDP transports with transport
 * security off and message, buffer-pool and reader limits raised to Int32.MaxValue. All four take
 * their reader quotas from the one instance created in the static constructor.
 */
using System;
using System.ServiceModel;
using System.Xml;

namespace Weltezo.Acw
{
	public static class BindingHelper
	{
		/// <summary>
		/// Set in the static constructor, so it exists before any factory method runs.
		/// </summary>
		private static XmlDictionaryReaderQuotas quota;

		static BindingHelper()
		{
			quota = new XmlDictionaryReaderQuotas()
			{
				MaxDepth = Int32.MaxValue,
				MaxStringContentLength = Int32.MaxValue,
				MaxArrayLength = Int32.MaxValue,
				MaxBytesPerRead = Int32.MaxValue,
				MaxNameTableCharCount = Int32.MaxValue
			};
		}

		/// <summary>
		/// Create a default Tcp binding.
		/// </summary>
		/// <returns>The Net.Tcp binding created.</returns>
		public static NetTcpBinding CreateDefaultTcpBinding()
		{
            // Allows ten seconds to send and five minutes for the receive timeout; opening may
            // take thirty seconds and closing five.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {
                ReceiveTimeout = TimeSpan.FromMinutes(5.0),
                SendTimeout = TimeSpan.FromSeconds(10.0),
                MaxBufferPoolSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = quota,
                CloseTimeout = TimeSpan.FromSeconds(5),
                OpenTimeout = TimeSpan.FromSeconds(30),
            };

			return binding;
		}

		/// <summary>
		/// Create a net.tcp streaming binding.
		/// </summary>
		/// <returns>The tcp <see cref="NetTcpBinding"/> for streaming.</returns>
		public static NetTcpBinding CreateDefaultStreamingBinding()
		{
            // The second argument turns reliable sessions off; streamed transfer, with a
            // fifteen-minute receive timeout and a one-minute send timeout, avoids buffering whole
            // messages.
            return new NetTcpBinding(SecurityMode.None, false)
            {
                SendTimeout = new TimeSpan(0, 1, 0),
                ReceiveTimeout = new TimeSpan(0, 15, 0),
                MaxBufferPoolSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = quota,
                TransferMode = TransferMode.Streamed,
                CloseTimeout = TimeSpan.FromSeconds(5),
                OpenTimeout = TimeSpan.FromSeconds(30),
            };
		}

		public static NetNamedPipeBinding CreatePipeBinding()
		{
            // Only the receive timeout is changed here, so the open, close and send timeouts keep
            // the binding defaults.
            return new NetNamedPipeBinding
            {
                ReceiveTimeout = new TimeSpan(0, 1, 0),
                Security = { Mode = NetNamedPipeSecurityMode.None },
                MaxBufferPoolSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = quota
            };
		}

		public static UdpBinding CreateUdpBinding()
		{
			// Uses the same four timeouts as CreateDefaultTcpBinding.
			return new UdpBinding()
			{
				SendTimeout = TimeSpan.FromSeconds(10),
				ReceiveTimeout = TimeSpan.FromMinutes(5),
				OpenTimeout = TimeSpan.FromSeconds(30),
				CloseTimeout = TimeSpan.FromSeconds(5),
				MaxBufferPoolSize = Int32.MaxValue,
				MaxReceivedMessageSize = Int32.MaxValue,
				ReaderQuotas = quota
			};
		}
	}
}
