/*
 * Holds the local endpoint and owning process ID from one row of the owner-aware UDP table.
 */
namespace Weltezo.General.Utilities
{
	using System;
	using System.Net;
	using System.Net.NetworkInformation;

	public class UdpConnectionInformation
	{
		private IPEndPoint endPoint;
		private int owningPid;

		internal UdpConnectionInformation(NetworkManager.MIB_UDPROW_OWNER_PID udpRow)
		{
			// Port bytes are swapped as for TCP rows, reading localPort[0] as the high byte.
			this.endPoint = new IPEndPoint(new IPAddress(udpRow.localAddr), BitConverter.ToUInt16(new byte[2] { udpRow.localPort[1], udpRow.localPort[0] }, 0));
			this.owningPid = (int)udpRow.owningPid;
		}
		public IPEndPoint EndPoint
		{
			get { return endPoint; }
		}
		public int OwningPid
		{
			get { return owningPid; }
		}
	}
}
