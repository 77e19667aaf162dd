/*
 * Connects a CITP peer that arrives over TCP to a Titan session, and leaves the protocol specifics
 * to subclasses. The base client's NewPacket event feeds every incoming packet in. Peer-location
 * packets update this broker's identity. All other packets go to the abstract ProcessPacket, and
 * any reply is sent back to the peer. Session events from the TitanSessionManager either reach
 * virtual On... hooks or are passed to the worker as Synchronize calls with a reason. The broker
 * is also a live icon provider keyed by a per-instance ClientId, and Dispose detaches the packet
 * and session handlers and disposes the worker.
 */
namespace Weltezo.Citp.Brokers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using Weltezo.Citp.Titan;
    using Weltezo.General.Utilities;
    using Weltezo.Acw;
    using Weltezo.Acw.Graphics;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.General.ExceptionHandling;


    using global::Citp.Packets;
    using global::Citp.Packets.PInf;
    using global::Citp.Sockets;
    using global::Acn.Rdm;

    public abstract class CitpBroker : CitpClient, IDisposable, ILiveIconProvider
    {
      /// <summary>
      /// Show and connection handlers pass Synchronize to this worker rather than calling it
      /// directly; Dispose sets it to null.
      /// </summary>
      protected InvokeQueue worker = new InvokeQueue();

      private UId deviceId = UId.Empty;

      private string name = String.Empty;

      private string typeName = String.Empty;
      /// <summary>
      /// Must be set through Endpoint before a peer-location packet arrives, or
      /// ProcessPeerInformation leaves DeviceId unchanged.
      /// </summary>
      private IPEndPoint endpoint = null;
      private ushort tcpPort = 0;

      private TitanSessionManager acw = null;

      /// <summary>
      /// Stays Guid.Empty until the constructor assigns a fresh Guid.
      /// </summary>
      private Guid clientId = Guid.Empty;
      public CitpBroker(TcpClient tcp, TitanSessionManager acw, IconManager icons) : base(tcp)
      {
        Acw = acw;

        clientId= Guid.NewGuid();

        this.NewPacket += CitpBroker_NewPacket;

        worker.UnhandledException += worker_UnhandledException;

        // Must follow the ClientId assignment, because RegisterIconProvider throws
        // InvalidOperationException for Guid.Empty; passing null icons means no live icon is
        // published.
        if (icons != null)
          icons.RegisterIconProvider(this);
      }

      /// <summary>
      /// Errors thrown by work run on the worker are logged at Error level instead of propagating.
      /// </summary>
      void worker_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
        ExceptionManager.LogException((Exception) e.ExceptionObject, TraceEventType.Error);
      }

      

      void acw_ShowConnectionChanged(object sender, EventArgs e)
      {
        // Fires on any change of show connection, so Synchronize gets reason Connect whether the
        // show connected or dropped.
        worker.Invoke(new Action<SynchonizeReasons>(Synchronize), SynchonizeReasons.Connect);        
      }

      void show_AfterNew(object sender, AfterNewEventArgs e)
      {
        // Only a MergeNewShow is reported as NewShow; every other new-show type reaches
        // Synchronize as EndShow.
        if (e.Info.NewShowType == Weltezo.Acw.Titan.Show.AcwNewShowType.MergeNewShow)
        {
            worker.Invoke(new Action<SynchonizeReasons>(Synchronize),SynchonizeReasons.NewShow);
        }
        else
        {
          worker.Invoke(new Action<SynchonizeReasons>(Synchronize),SynchonizeReasons.EndShow);
        }
      }

      void show_LoadFinished(object sender, LoadFinishedEventArgs e)
      {
        worker.Invoke(new Action<SynchonizeReasons>(Synchronize),SynchonizeReasons.LoadFinished);
      }

      /// <summary>
      /// Indicates why a call to synchronize was made.
      /// </summary>
      protected enum SynchonizeReasons
      {
          EndShow,
          NewShow,
          LoadFinished,
          Connect,
          Disconnect,
          Update
      };

      /// <summary>
      /// Causes the broker to synchronize the network state with Titan.
      /// </summary>
      protected abstract void Synchronize(SynchonizeReasons reason);

      /// <summary>
      /// Meant as an unhandled-exception handler: logs the full exception as a Warning and writes a
      /// session warning with the inner exception's message when there is one, otherwise the
      /// exception's own message.
      /// </summary>
      protected void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
        Exception ex = (Exception) e.ExceptionObject;
        ExceptionManager.LogException((Exception) e.ExceptionObject, TraceEventType.Warning);

        this.LogEventWarning(Acw, "Failed to process CITP message.", ex.InnerException == null ? ex.Message : ex.InnerException.Message);
      }

      /// <summary>
      /// The base client starts before anything is sent; the peer name goes out first, then
      /// Synchronize runs with reason Connect directly rather than through the worker.
      /// </summary>
      public override void Start()
      {
        base.Start();

        SendPeerName();
        
        Synchronize(SynchonizeReasons.Connect);
      }

      /// <summary>
      /// Peer-location packets are consumed here and never reach ProcessPacket; for any other
      /// packet a non-null result is sent to the peer as the reply. Exceptions are wrapped and
      /// logged as Warnings so a bad packet does not escape the event.
      /// </summary>
      void CitpBroker_NewPacket(object sender, CitpNewPacketEventArgs e)
      {
        try
        {
          CitpPacket packet = null;

          if (e.Packet is CitpPInfPeerLocation)
              ProcessPeerInformation((CitpPInfPeerLocation)e.Packet);
          else
              packet = ProcessPacket(e.Packet);

          if (packet != null)
            this.BeginSend(packet);
        }
        catch (Exception ex)
        {
          ExceptionManager.LogException(new ApplicationException("Error processing CITP packet. See inner exception for more details.", ex), TraceEventType.Warning);
        }        
      }

      #region properties
      /// <summary>
      /// DeviceId, Name, TypeName and TcpPort are filled from the peer's location packet in
      /// ProcessPeerInformation.
      /// </summary>
      public UId DeviceId
      {
        get
        {
          return deviceId;
        }
        set
        {
          deviceId = value;
        }
      }

      public string Name
      {
        get
        {
          return name;
        }
        set
        {
          name = value;
        }
      }

      public string TypeName
      {
        get
        {
          return typeName;
        }
        set
        {
          typeName = value;
        }
      }

      public IPEndPoint Endpoint
      {
        get
        {
          return endpoint;
        }
        set
        {
          endpoint = value;
        }
      }

      public ushort TcpPort
      {
        get
        {
          return tcpPort;
        }
        set
        {
          tcpPort = value;
        }
      }

      #endregion

      /// <summary>
      /// Returns the packet to send back, or null for no reply; never called for peer-location
      /// packets.
      /// </summary>
      public abstract CitpPacket ProcessPacket(CitpPacket packet);

      public void SendPeerName()
      {
          // Reading TitanServerInformation may trigger a lookup from the session hub; nothing is
          // sent while it stays null or after disposal.
          if (!base.IsDisposed() && TitanServerInformation != null)
          {
              // send peer name if broker is fully up
              CitpPInfPeerName peerName = new CitpPInfPeerName();
              // The peer name is the server's Legend, read after casting the information to
              // AcwTitanNetDeviceInformation.
              peerName.Name = ((AcwTitanNetDeviceInformation)TitanServerInformation).Legend;
              this.BeginSend(peerName);
          }
      }

      public virtual void ProcessPeerInformation(CitpPInfPeerLocation packet)
      {
          Name = packet.Name;
          TypeName = packet.Type;
          TcpPort = packet.ListeningTCPPort;

          // The hash codes of the peer name and endpoint are summed and cast to uint under a fixed
          // first component, so peers sharing a name but at different endpoints usually get
          // different ids.
          if (name != null && Endpoint != null)
          {
              // added to seperate brokers with the same name on the broadcast
              DeviceId = new UId(0x4D56, (uint)(name.GetHashCode() + Endpoint.GetHashCode()));
          }
      }

      #region Acw session management
      /// <summary>
      /// Gets or sets the Titan session manager.
      /// </summary>
      protected virtual TitanSessionManager Acw
      {
        get
        {
          return acw;
        }
        // Assigning the same manager does nothing. Otherwise every handler is removed from the old
        // manager and its Show before the new one is attached, so events never arrive from two
        // sessions; null only detaches.
        set
        {
          if (acw != value)
          {
            if (acw != null)
            {
              acw.Connected -= acw_Connected;
              acw.Disconnected -= acw_Disconnected;
              acw.FixtureChanged -= acw_FixtureChanged;
              acw.EditorStateChanged -= acw_EditorStateChanged;
              acw.PhysicalCreated -= acw_PhysicalCreated;
              acw.PhysicalDeleted -= acw_PhysicalDeleted;
              acw.PhysicalUpdated -= acw_PhysicalUpdated;
              acw.ShowConnectionChanged -= acw_ShowConnectionChanged;
              acw.Show.AfterNew -= show_AfterNew;
              acw.Show.LoadFinished -= show_LoadFinished;
            }

            acw = value;
            if (acw != null)
            {
              acw.Connected += acw_Connected;
              acw.Disconnected += acw_Disconnected;
              acw.FixtureChanged += acw_FixtureChanged;
              acw.EditorStateChanged += acw_EditorStateChanged;
              acw.PhysicalCreated += acw_PhysicalCreated;
              acw.PhysicalDeleted += acw_PhysicalDeleted;
              acw.PhysicalUpdated += acw_PhysicalUpdated;
              acw.ShowConnectionChanged += acw_ShowConnectionChanged;
              acw.Show.AfterNew += show_AfterNew;
              acw.Show.LoadFinished += show_LoadFinished;
            }
          }
        }
      }

      /// <summary>
      /// Each acw_ handler from here forwards its event to an empty virtual hook that subclasses
      /// may override.
      /// </summary>
      void acw_PhysicalUpdated(object sender, PhysicalUpdatedEventArgs e)
      {
        this.OnPhysicalUpdated(e);
      }

      protected virtual void OnPhysicalUpdated(PhysicalUpdatedEventArgs e)
      {
      }

      void acw_PhysicalDeleted(object sender, PhysicalDeletedEventArgs e)
      {
        this.OnPhysicalDeleted(e);
      }

      protected virtual void OnPhysicalDeleted(PhysicalDeletedEventArgs e)
      {
      }

      void acw_PhysicalCreated(object sender, PhysicalCreatedEventArgs e)
      {
        this.OnPhysicalCreated(e);
      }

      protected virtual void OnPhysicalCreated(PhysicalCreatedEventArgs e)
      {
      }

      void acw_EditorStateChanged(object sender, EditorStateChangedEventArgs e)
      {
        this.OnEditorStateChanged(e);
      }

      protected virtual void OnEditorStateChanged(EditorStateChangedEventArgs e)
      {
      }

      void acw_FixtureChanged(object sender, FixtureChangedEventArgs e)
      {
        this.OnFixtureChanged(e);
      }

      protected virtual void OnFixtureChanged(FixtureChangedEventArgs e)
      {
      }

      void acw_Disconnected(object sender, EventArgs e)
      {
        // Synchronize with reason Disconnect is handed to the worker before OnAcwDisconnected is
        // called directly.
        worker.Invoke(new Action<SynchonizeReasons>(Synchronize),SynchonizeReasons.Disconnect);
        OnAcwDisconnected();
      }

      void acw_Connected(object sender, EventArgs e)
      {
        // Connecting alone does not synchronize; that comes from ShowConnectionChanged.
        OnAcwConnected();
      }

      protected virtual void OnAcwConnected()
      {
      }

      protected virtual void OnAcwDisconnected()
      {
      }

      #endregion

      #region Device Information Updating

      /// <summary>
      /// Requests the current device information from the Titan server.
      /// </summary>
      protected void UpdateDevice()
      {
        //we can only update if we are connected 
        if (Acw.Hub != null && Acw.Hub.Connected)
        {
          // With no hub or a disconnected hub the stored value is left as it is, so a null value
          // is retried on the next TitanServerInformation read.
          TitanServerInformation = Acw.Hub.DeviceInfo;
        }
      }


      /// <summary>
      /// Gets or sets the Titan server information.
      /// </summary>
      public AcwTitanNetServerInformation TitanServerInformation
      {
        get
        {
          // A null value triggers UpdateDevice on every read until the hub is connected; once set,
          // this getter never refreshes it.
          if (titanServerInformation == null)
            UpdateDevice();

          return titanServerInformation;
        }
        set
        {
          titanServerInformation = value;
        }
      }

      #endregion

      #region Transaction Tokens
      AcwTitanNetServerInformation titanServerInformation;

      /// <summary>
      /// Supplied by subclasses; every transaction token this broker creates carries it.
      /// </summary>
      public abstract AcwClientId PanelId
      {
        get;
      }

      public Guid ClientId
      {
        get { return clientId; }
        protected set { clientId = value; }
      }

      /// <summary>
      /// Creates a new transaction token for this panel.
      /// </summary>
      public AcwTransactionToken CreateToken(string description)
      {
        // The token is built from PanelId, 0 and the caller's description.
        return new AcwTransactionToken(PanelId, 0, description);
      }

      /// <summary>
      /// Creates a new script transaction token for this panel.
      /// </summary>
      public AcwTransactionToken CreateScriptToken(string description)
      {
        return new AcwTransactionToken(PanelId, 0, description);
      }
      #endregion
      #region IGfxLibraryContentProvider members

      #region ILiveIconProvider Members

      /// <summary>
      /// IconManager reads Tags, LiveIconLabel and UpdateLiveIcon while polling: the graphic's data
      /// becomes the icon image, the label its name, and the tags plus ClientId its tags. A null
      /// graphic leaves the library unchanged.
      /// </summary>
      public abstract List<string> Tags
      {
        get;
      }

      public abstract string LiveIconLabel
      {
        get;
      }

      public abstract AcwGraphic UpdateLiveIcon();

      #endregion
      #endregion


      #region IDisposable members
      /// <summary>
      /// Packets are unhooked before the base client is disposed; then the worker is disposed and
      /// nulled, and last Acw is set to null under a lock on this object, which removes every
      /// session and show handler.
      /// </summary>
      public override void Dispose()
      {
        this.NewPacket -= CitpBroker_NewPacket;

        base.Dispose();

        if (worker != null)
        {
          worker.Dispose();
          worker = null;
        }

        lock (this)
        {
          this.Acw = null;
        }
      }
      #endregion

    }
}
