#region Using Directives

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

#endregion

namespace Weltezo.Console
{
  /// <summary>
  /// A session for using titan along side another local Titan application.
  /// This session uses named pipes for communication which allows communication between
  /// applications on the same machine and requires no network configuration.
  /// If you wish to communicate using this session with a program on the same device, then this session should be ok to use. Otherwise use a MIMO (Multi-In Multi-Out) i.e ZAP style session.
  /// </summary>
  internal class TitanWcfNamedPipeSession : TitanWcfSession
  {
    protected const string localUrlStub = "net.pipe://localhost/Titan/";

    /// <summary>
    /// The default constructor
    /// </summary>
    public TitanWcfNamedPipeSession()
    {
      // No transport security. Net.pipe endpoints only accept connections from the same machine.
      NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None );

      //this may not be required any longer however if it is clients cannot starte sessions after communications have broked down 
      //and they need to be given another chance should there has been an error
      binding.SendTimeout = new TimeSpan( 0, 60, 0 );

      // A session may stay idle for 23 hours before the channel is dropped.
      binding.ReceiveTimeout = new TimeSpan( 23, 0, 0 );

      // 2147483647 is int.MaxValue, which lifts the buffer pool and message size limits as far as
      // these properties allow.
      binding.MaxBufferPoolSize = 2147483647;

      binding.MaxReceivedMessageSize = 2147483647;
      binding.ReaderQuotas = Quota;

      // The address comes from the settings (net.pipe by default). Where the host has no
      // named-pipe transport the settings name a net.tcp address, which gets a NetTcpBinding of
      // the same limits.
      endpointUrl = Properties.Settings.Default.TitanSessionUrl;

      CurrentBinding = ForAddress(binding);
      
      // Second binding for large transfers. Streamed mode sends the body without buffering all of
      // it, and sends time out after one minute instead of sixty.
      NetNamedPipeBinding streamedBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None );
     
      streamedBinding.SendTimeout = new TimeSpan( 0, 1, 0 );
      streamedBinding.ReceiveTimeout = new TimeSpan( 23, 0, 0 );

      streamedBinding.MaxBufferPoolSize = 2147483647;
      streamedBinding.MaxReceivedMessageSize = 2147483647;
      streamedBinding.ReaderQuotas = Quota;
      streamedBinding.TransferMode = TransferMode.Streamed;

      CurrentStreamedBinding = ForAddress(streamedBinding);
      
      // The bindings and URL are all assigned before InitialiseClients runs.

      InitialiseClients(); 
    }

    private Binding ForAddress(NetNamedPipeBinding pipe)
    {
      if (!endpointUrl.StartsWith(Uri.UriSchemeNetTcp + ":", StringComparison.OrdinalIgnoreCase))
        return pipe;

      return new NetTcpBinding(SecurityMode.None, false)
      {
        SendTimeout = pipe.SendTimeout,
        ReceiveTimeout = pipe.ReceiveTimeout,
        MaxBufferPoolSize = pipe.MaxBufferPoolSize,
        MaxReceivedMessageSize = pipe.MaxReceivedMessageSize,
        ReaderQuotas = pipe.ReaderQuotas,
        TransferMode = pipe.TransferMode
      };
    }

    /// <summary>
    /// A unique session id to a client program
    /// </summary>
    public override string Id
    {
      get { return "LocalDevice"; }
    }
  }
}
