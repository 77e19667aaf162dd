/*
 * Client-side proxy and data contracts for a gateway service that links sACN universes to USB DMX
 * ports. AcnGateway keeps no state of its own: each property read and method call is forwarded to
 * the channel provided by AcwClientBase. The parameterless constructor targets a named pipe on the
 * local machine, while the other constructors take the binding and endpoint from the caller.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using System.Runtime.Serialization;

namespace Weltezo.Acw.AcnGateway  
{
	[DebuggerStepThrough]
	[CallbackBehavior( ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false )]
	public class AcnGateway : AcwClientBase<IAcnGateway>, IAcnGateway
	{
		public AcnGateway() : base( new NetNamedPipeBinding(), new EndpointAddress( "net.pipe://localhost/Acn/Gateway" ) ) { }
		public AcnGateway( System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint ) : base( binding, endpoint ) { }
		public AcnGateway( System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint, bool autoconnect ) : base( binding, endpoint, autoconnect ){}

		/// <summary>
		/// Each read is a separate remote call, so repeated reads may return different snapshots.
		/// </summary>
		public StreamInformation DmxStreams { get{ return Channel.DmxStreams; } }
		public PortInformation DmxPorts { get{ return Channel.DmxPorts; } }
		
		public void CreateDmxBridge( int sAcnUniverse, int usbPortIndex ){ Channel.CreateDmxBridge( sAcnUniverse, usbPortIndex ); }
		public void ClearDmxBridge( int sAcnUniverse ){ Channel.ClearDmxBridge( sAcnUniverse ); }
		public void ClearAllDmxBridges(){ Channel.ClearAllDmxBridges(); }
	}
	
	[DataContract]
	public class PortInformation
	{
		[DataMember] public int Index { get; set; }
		[DataMember] public string Label { get; set; }
		[DataMember] public int PanelId { get; set; }
		[DataMember] public int PortId { get; set; }
		[DataMember] public bool Identify { get; set; }
		[DataMember] public MergeType Merge { get; set; }
		[DataMember] public int BridgeUniverse { get; set; }
		public PortInformation(){}
	}
	
	[DataContract]
	public class StreamInformation
	{
		private Guid 	id 			 	= Guid.Empty;
		private string 	sourceName = string.Empty;
		
		/// <summary>
		/// Only LastHeard has a non-default initial value: MinValue, which makes DataLoss true
		/// until a time is set.
		/// </summary>
		private int universe 			= 0;
		private int priority			= 0;
		private DateTime lastHeard 	= DateTime.MinValue;
		
		[DataMember] public Guid Id { get{ return id; } set{ id = value; } }
		[DataMember] public string SourceName { get{ return sourceName; } set{ sourceName = value; } }

		[DataMember] public int Universe { get{ return universe; } set{ universe = value; } }
		[DataMember] public int Priority { get{ return priority; } set{ priority = value; } }
		
		[DataMember] public DateTime LastHeard { get{ return lastHeard; } set{ lastHeard = value; } }
		
		/// <summary>
		/// Not a DataMember, so it is computed locally and never serialized. LastHeard is compared
		/// with UtcNow, so it must be in UTC. For example, a stream last heard 3 seconds ago
		/// reports loss because 3 &gt; 2.5.
		/// </summary>
		public bool DataLoss { get { return DateTime.UtcNow.Subtract( LastHeard ).TotalSeconds > 2.5; } }
		
		public StreamInformation(){}
	}
	
	[ServiceContract]
	public interface IAcnGateway
	{
		/// <summary>
		/// The contract attribute sits on the getter, so WCF exposes each read as a separate
		/// operation.
		/// </summary>
		StreamInformation DmxStreams { [OperationContract] get; }
		
		PortInformation DmxPorts { [OperationContract] get; }
		
		[OperationContract]
		void CreateDmxBridge( int sAcnUniverse, int usbPortIndex );
		
		[OperationContract]
		void ClearDmxBridge( int sAcnUniverse );
		
		[OperationContract]
		void ClearAllDmxBridges();
	}
	
	public enum MergeType
	{
		Agregate,
		LTP,
		HTP,
	}
}
