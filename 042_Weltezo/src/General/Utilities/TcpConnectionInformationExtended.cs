/*
 * Wraps one row of the owner-aware TCP table as a TcpConnectionInformation, converting its raw
 * fields and adding the owning process ID.
 */
namespace Weltezo.General.Utilities
{
	using System;
	using System.Net;
	using System.Net.NetworkInformation;

	public class TcpConnectionInformationExtended : TcpConnectionInformation
	{
		private TcpState state;
		private IPEndPoint localEndPoint;
		private IPEndPoint remoteEndPoint;
		private int owningPid;

		internal TcpConnectionInformationExtended(NetworkManager.MIB_TCPROW_OWNER_PID tcpRow)
		{
			this.state = (TcpState)tcpRow.state;
			// Port bytes are swapped before decoding so localPort[0] is read as the high byte: on
			// a little-endian machine bytes 0x1F, 0x90 give 0x1F90, port 8080.
			this.localEndPoint = new IPEndPoint(new IPAddress(tcpRow.localAddr), BitConverter.ToUInt16(new byte[2] { tcpRow.localPort[1], tcpRow.localPort[0] }, 0));
			this.remoteEndPoint = new IPEndPoint(new IPAddress(tcpRow.remoteAddr), BitConverter.ToUInt16(new byte[2] { tcpRow.remotePort[1], tcpRow.remotePort[0] }, 0));
			this.owningPid = (int)tcpRow.owningPid;
		}

		public override TcpState State
		{
			get { return state; }
		}

		public override IPEndPoint LocalEndPoint
		{
			get { return localEndPoint; }
		}

		public override IPEndPoint RemoteEndPoint
		{
			get { return remoteEndPoint; }
		}

		public int OwningPid
		{
			get { return owningPid; }
		}
	}
}
