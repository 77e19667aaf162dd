/*
 * Opens a Titan session over unsecured net.tcp. The constructor builds a buffered binding and a
 * streamed binding, normalises the endpoint URL to end in a slash and seeds placeholder server
 * details. Only then does it register every service client, because registration reads both
 * bindings. ChangeEndpoint later retargets the session and re-tests the connection.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Weltezo.Titan.Controllers.Session
{
  public class TitanTcpWcfSession : TitanWcfSession
  {
    public TitanTcpWcfSession(string url, string id)
    {
      this.CurrentBinding = new NetTcpBinding(SecurityMode.None, false)
      {
        ReceiveTimeout = TimeSpan.FromMinutes(15),
        MaxBufferPoolSize = Int32.MaxValue,
        MaxReceivedMessageSize = Int32.MaxValue,
        ReaderQuotas = Quota,
        CloseTimeout = TimeSpan.FromSeconds(5),
        OpenTimeout = TimeSpan.FromSeconds(30),
      };

      // Ensure we have a trailing slash on the url
      var localUrl = url;
      if (localUrl.LastIndexOf('/') != localUrl.Length - 1)
      {
        localUrl = localUrl + '/';
      }

      this.CurrentStreamedBinding = new NetTcpBinding(SecurityMode.None, false)
      {
        SendTimeout = new TimeSpan(0,2,0),
        ReceiveTimeout = TimeSpan.FromMinutes(15),
        MaxBufferPoolSize = Int32.MaxValue,
        MaxReceivedMessageSize = Int32.MaxValue,
        ReaderQuotas = Quota,
        TransferMode = TransferMode.Streamed,
        CloseTimeout = TimeSpan.FromSeconds(5),
        OpenTimeout = TimeSpan.FromSeconds(30),
      };

      this.endpointUrl = localUrl;
      var serverInfo = new AcwTitanNetServerInformation() { Legend = UnknownDevice, EndPointAddress = localUrl, Id = id };

      // Initialise and cache the server
      this.ServerInfo = serverInfo;
      this.InitialiseClients();
    }

    public TitanTcpWcfSession(string url, string id, string deviceName)
      : this(url, id)
    {
      this.ServerInfo.ComputerName = deviceName;
    }

    /// <summary>
    /// The chained constructor fills ServerInfo first, then the caller's object replaces it
    /// unchanged, so its EndPointAddress is not slash-normalised.
    /// </summary>
    public TitanTcpWcfSession(AcwTitanNetServerInformation serverInfo)
      : this(serverInfo.EndPointAddress, serverInfo.Id, serverInfo.ComputerName)
    {
      this.ServerInfo = serverInfo;
    }

    public const string UnknownDevice = "Unknown Device";


    /// <summary>
    /// Uses the same slash rule as the constructor, then probes the new address through the base
    /// TestConnection.
    /// </summary>
    internal void ChangeEndpoint(string url)
    {
      // Ensure we have a trailing slash
      var localUrl = url;
      if (localUrl.LastIndexOf('/') != localUrl.Length - 1)
      {
        localUrl = localUrl + '/';
      }

      this.endpointUrl = localUrl;
      if (this.ServerInfo != null)
        this.ServerInfo.EndPointAddress = localUrl;

      this.TestConnection();
    }
  }
}
