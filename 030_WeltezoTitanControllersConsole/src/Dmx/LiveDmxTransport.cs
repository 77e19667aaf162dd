/*
 * Specialises the ACN streaming socket set for Live DMX. Each socket it creates carries the
 * session ID and a fresh GUID, and uses its own port, multicast base address and root layer. It
 * passes on only packets whose source name matches its own.
 */
using System;
using System.Net;
using Acn;
using Acn.Packets.sAcn;
using Acn.Sockets;

namespace Weltezo.Titan.Controllers.Console.Dmx
{
	internal class LiveDmxTransport : MultiStreamingAcnSocket<LiveDmxTransport.StreamingAcnSocket>
	{
		public LiveDmxTransport(string sessionId) : base(() => new StreamingAcnSocket(sessionId))
		{
			OpenReceive = true;
		}

		internal class StreamingAcnSocket : global::Acn.Sockets.StreamingAcnSocket
		{
			public StreamingAcnSocket(string sessionId) : base(Guid.NewGuid(), sessionId)
			{
			}

			public override int Port => 5584;
			protected override byte[] GetBaseAddress() => new byte[] { 239, 184, 0, 0 };

			protected override bool OverrideRootLayer => true;
			protected override global::Acn.AcnRootLayer GetRootLayer() => new AcnRootLayer();

			protected override void RaiseNewPacket(IPEndPoint source, StreamingAcnDmxPacket newPacket)
			{
				// Packets carrying any other source name are dropped here.
				if (newPacket.Framing.SourceName == this.SourceName)
					base.RaiseNewPacket(source, newPacket);
			}
		}

		internal class AcnRootLayer : global::Acn.AcnRootLayer
		{
			public AcnRootLayer() : base("ObvolinVisNet")
			{
				ProtocolId = 4;
			}
		}
	}
}
