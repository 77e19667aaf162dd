/*
 * Sets up a TCP WCF session for one server URL. It builds a buffered and a streamed NetTcpBinding,
 * both unsecured and with maximal message sizes, and normalises the URL to end in a slash. It then
 * records the server details and initialises the clients. The other constructors chain to the
 * first, and ChangeEndpoint moves an existing session to a new address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Session
{
    public class TitanTcpWcfSession : TitanWcfSession
    {
        public const string UnknownDevice = "Unknown Device";

        public TitanTcpWcfSession(string url, string id)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None, false);
            {
                binding.ReceiveTimeout = TimeSpan.FromMinutes(15);
                binding.MaxBufferPoolSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.ReaderQuotas = Quota;
                if (binding.ReliableSession != null)
                {
                    binding.ReliableSession.Enabled = false;
                    binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 0, 5);
                }
                binding.CloseTimeout = TimeSpan.FromSeconds(5);
                binding.OpenTimeout = TimeSpan.FromSeconds(30);
            }

            // Append / to end if not found
            if(url.LastIndexOf('/') != url.Length - 1)
            {
                url += "/";
            }
            CurrentBinding = binding;

            // Create the streamed binding
            NetTcpBinding streamedBinding = new NetTcpBinding(SecurityMode.None, false)
                {
                    SendTimeout = new TimeSpan(0, 2, 0),
                    ReceiveTimeout = TimeSpan.FromMinutes(15),
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    ReaderQuotas = Quota,
                    TransferMode = TransferMode.Streamed,
                    CloseTimeout = TimeSpan.FromSeconds(5),
                    OpenTimeout = TimeSpan.FromSeconds(30)
                };
            streamedBinding.ReliableSession.InactivityTimeout = new TimeSpan(0, 0, 5);
            CurrentStreamedBinding = streamedBinding;
            
            endpointUrl = url;
            var endpoint = new AcwTitanNetServerInformation()
            {
                Legend = UnknownDevice,
                EndPointAddress = url,
                Id = id
            };
            ServerInfo = endpoint;
            // Runs last, once both bindings, endpointUrl and ServerInfo are in place.
            InitialiseClients();
        }

        public TitanTcpWcfSession(string url, string id, string deviceName)
            : this(url, id)
        {
            ServerInfo.ComputerName = deviceName;
        }

        public TitanTcpWcfSession(AcwTitanNetServerInformation serverInfo)
            : this(serverInfo.EndPointAddress, serverInfo.Id, serverInfo.ComputerName)
        {
            // The chained constructors build a new server information object; this line replaces
            // it with the caller's instance, whose EndPointAddress is not given a trailing slash.
            ServerInfo = serverInfo;
        }

        /// <summary>
        /// Normalises the URL the same way the constructor does, updates ServerInfo when present,
        /// then calls TestConnection once endpointUrl holds the new address.
        /// </summary>
        internal void ChangeEndpoint(String url)
        {
            // Append / to end if not found
            if (url.LastIndexOf('/') != url.Length - 1)
            {
                url += "/";
            }

            endpointUrl = url;

            if (ServerInfo != null)
            {
                ServerInfo.EndPointAddress = url;
            }

            TestConnection();
        }
    }
}
