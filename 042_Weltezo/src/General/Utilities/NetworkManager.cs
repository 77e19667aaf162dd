/*
 * Lists the machine's IPv4 UDP endpoints and TCP connections with their owning process IDs by
 * calling the Windows IP helper library, and writes them as XML. Each wrapper makes two calls to
 * the native table function, one to size a buffer and one to fill it. It then walks the rows in
 * unmanaged memory and converts each row into a managed connection object. ExportXml combines both
 * lists, adds a port-availability probe and a process lookup for every row, and keeps the XML
 * balanced even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;

namespace Weltezo.General.Utilities
{
    public static class NetworkManager
    {
        #region Imports


        /// <summary>
        /// Native call that fills a caller-supplied buffer with the UDP endpoint table; dwOutBufLen
        /// is read as the buffer size and written back with the size the table needs.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedUdpTable(
            IntPtr pTcpTable, ref int dwOutBufLen, bool sort,
            int ipVersion, UDP_TABLE_CLASS tblClass, uint reserved = 0);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(
            IntPtr pTcpTable, ref int dwOutBufLen, bool sort,
            int ipVersion, TCP_TABLE_CLASS tblClass, uint reserved = 0);


        /// <summary>
        /// Managed view of the TCP table header: a 4-byte row count followed by the rows. Only
        /// dwNumEntries is read from this struct; the rows are read by pointer arithmetic instead.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_TCPTABLE_OWNER_PID
        {
            public uint dwNumEntries;

            /// <summary>
            /// SizeConst = 1 marshals just the first row, which is why the wrappers step through
            /// the rows themselves.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1,
                ArraySubType = UnmanagedType.Struct)]
            public MIB_TCPROW_OWNER_PID[] table;
        }

        /// <summary>
        /// Values are implicit, so order matters: UDP_TABLE_OWNER_PID is 1, which is the value
        /// passed to the native call.
        /// </summary>
        private enum UDP_TABLE_CLASS
        {
            UDP_TABLE_BASIC,
            UDP_TABLE_OWNER_PID,
            UDP_TABLE_OWNER_MODULE
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_UDPTABLE_OWNER_PID
        {
            public uint dwNumEntries;

            /// <summary>
            /// Only dwNumEntries is read from this struct; this field only reserves space for the
            /// first row.
            /// </summary>
            private readonly MIB_UDPROW_OWNER_PID table;
        }


        /// <summary>
        /// One UDP row is 12 bytes: address 4, port 4, pid 4. The wrapper relies on this size to
        /// step from row to row.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MIB_UDPROW_OWNER_PID
        {
            public uint localAddr;

            /// <summary>
            /// Port bytes are copied as they come from the native table; any byte-order handling
            /// happens where the row is converted.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint owningPid;
        }

        /// <summary>
        /// Order fixes each numeric value, so TCP_TABLE_OWNER_PID_ALL is 5, the value passed to the
        /// native call; reordering would change which table is requested.
        /// </summary>
        private enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        /// <summary>
        /// One TCP row is 24 bytes, six 4-byte fields, and the row layout has to match the native
        /// table for the pointer walk to stay aligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint remoteAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;

            public uint owningPid;
        }

        #endregion  Imports

        #region Wrappers  

        /// <summary>
        /// Returns an empty list rather than throwing when the native call fails.
        /// </summary>
        public static List<UdpConnectionInformation> GetAllUdpConnections()
        {
            var udpConnections = new List<UdpConnectionInformation>();
            const int AfInet = 2; // IP_v4
            int nOutBufLen = 0;

            // Sizing call: with a null buffer and zero length the native function only writes the
            // required byte count into nOutBufLen.
            GetExtendedUdpTable(IntPtr.Zero, ref nOutBufLen, true, AfInet, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);

            var buffer = Marshal.AllocHGlobal(nOutBufLen);
            try
            {
                // A non-zero result, for example if the table grew between the two calls, yields
                // an empty list; the finally block still frees the buffer.
                if (GetExtendedUdpTable(buffer, ref nOutBufLen, true, AfInet, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0) !=
                    0)
                    return udpConnections;
                var tab = (MIB_UDPTABLE_OWNER_PID)Marshal.PtrToStructure(buffer, typeof(MIB_UDPTABLE_OWNER_PID));
                // SizeOf on the boxed uint count is 4, so the first row starts 4 bytes past the
                // header; with 12-byte rows, row 2 starts at offset 4 + 2*12 = 28.
                var rowPtr = (IntPtr)((long)buffer + Marshal.SizeOf(tab.dwNumEntries));
                udpConnections = new List<UdpConnectionInformation>();
                for (var row = 0; row < tab.dwNumEntries; row++)
                {
                    var udpData = (MIB_UDPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_UDPROW_OWNER_PID));

                    udpConnections.Add(new UdpConnectionInformation(udpData));

                    // Advances by the marshalled row size (12), not by any native padding, so row
                    // layout must match exactly.
                    rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(udpData));
                }
            }

            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return udpConnections;
        }

        /// <summary>
        /// Same two-call pattern as the UDP wrapper, requesting all TCP connections and listeners
        /// with owning pids, sorted.
        /// </summary>
        public static List<TcpConnectionInformationExtended> GetAllTcpConnections()
        {
            const int AfInet = 2; // IP_v4
            var nOutBufLen = 0;
            var tcpConnections = new List<TcpConnectionInformationExtended>();
            GetExtendedTcpTable(IntPtr.Zero, ref nOutBufLen, true, AfInet,
                TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL);

            var buffer = Marshal.AllocHGlobal(nOutBufLen);
            try
            {
                if (GetExtendedTcpTable(buffer, ref nOutBufLen, true, AfInet,
                    TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL) != 0)
                    return tcpConnections;
                var tab = (MIB_TCPTABLE_OWNER_PID)Marshal.PtrToStructure(buffer, typeof(MIB_TCPTABLE_OWNER_PID));
                // Rows start 4 bytes in and are 24 bytes each, so row 3 begins at 4 + 3*24 = 76.
                var rowPtr = (IntPtr)((long)buffer + Marshal.SizeOf(tab.dwNumEntries));

                for (var row = 0; row < tab.dwNumEntries; row++)
                {
                    var tcpRow = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_TCPROW_OWNER_PID));
                    tcpConnections.Add(new TcpConnectionInformationExtended(tcpRow));
                    rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));
                }
            }

            finally
            {
                // Frees the unmanaged buffer on every path, including the early return on failure.
                Marshal.FreeHGlobal(buffer);
            }

            return tcpConnections;
        }

        #endregion Wrappers

        #region xml export

        /// <summary>
        /// Writes one socketInfo element holding udpConnections then tcpConnections; each row
        /// carries address and port attributes and Available, OwningPid and ProcessPathOrName child
        /// elements.
        /// </summary>
        public static void ExportXml(XmlWriter xml)
        {
            // Never throws: a lookup failure, such as a pid whose process has already exited,
            // becomes an error string in the output instead.
            string GetProcessPathOrName(int pid)
            {
                var processName = string.Empty;
                try
                {
                    var process = Process.GetProcessById(pid);
                    // Falls back to the process name when GetFileName returns null.
                    processName = process.GetFileName() ?? process.ProcessName;
                }
                catch (Exception exception)
                {
                    processName = "Error getting process path or name: " + exception.Message;
                }

                return processName;
            }


            xml.WriteStartElement("socketInfo");
            try 
            {
                xml.WriteAttributeString("machineName",System.Environment.MachineName);
                // Invariant culture gives a fixed month/day/year, 24-hour format regardless of the
                // machine's locale.
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                
                try
                {
                    xml.WriteStartElement("udpConnections");
                    foreach (var connection in GetAllUdpConnections())
                    {
                        xml.WriteStartElement("udpConnection");
                        // Attributes are written before any child element because XmlWriter does
                        // not accept attributes after element content.
                        xml.WriteAttributeString("LocalAddress", connection.EndPoint.Address.ToString());
                        xml.WriteAttributeString("LocalPort", connection.EndPoint.Port.ToString());
                        try
                        {
                            // Written as True or False; a non-socket exception from the probe is
                            // recorded in the element instead of stopping the export.
                            xml.WriteElementString("Available",IsUdpPortFree(connection.EndPoint.Port).ToString());
                        }
                        catch (Exception exception)
                        {
                            xml.WriteElementString("Available", "Error checking port availability " + exception.Message);
                        }

                        xml.WriteElementString("OwningPid", connection.OwningPid.ToString());
                        xml.WriteElementString("ProcessPathOrName", GetProcessPathOrName(connection.OwningPid));
                        xml.WriteEndElement();
                    }
                }
                finally
                {

                    // Closes udpConnections even when enumeration throws, so the enclosing
                    // elements still nest correctly.
                    xml.WriteEndElement();
                }


                try
                {
                    xml.WriteStartElement("tcpConnections");

                    foreach (var connection in GetAllTcpConnections())
                    {
                        xml.WriteStartElement("tcpConnection");
                        xml.WriteAttributeString("LocalAddress", connection.LocalEndPoint.Address.ToString());
                        xml.WriteAttributeString("LocalPort", connection.LocalEndPoint.Port.ToString());
                        // State appears both as an attribute and as a child element of each
                        // tcpConnection.
                        xml.WriteAttributeString("State", connection.State.ToString());
                        
                        xml.WriteElementString("State", connection.State.ToString());
                        try
                        {
                            // Probes the local port of a live connection, so the result depends on
                            // whether a fresh bind to that port succeeds at this moment.
                            xml.WriteElementString("Available", IsTcpPortFree(connection.LocalEndPoint.Port).ToString());
                        }
                        catch (Exception exception)
                        {
                            xml.WriteElementString("Available", "Error checking port availability " + exception.Message);
                        }
                        

                        xml.WriteElementString("OwningPid", connection.OwningPid.ToString());
                        xml.WriteElementString("ProcessPathOrName", GetProcessPathOrName(connection.OwningPid));
                        xml.WriteEndElement();
                    }
                }
                finally
                {
                    xml.WriteEndElement();
                }
           
            }
            finally {
                // Closes socketInfo on every path, keeping the writer's element stack balanced for
                // the caller.
                xml.WriteEndElement();
            }
        }

        #endregion xml export

        #region Port Test




        /// <summary>
        /// True means an IPv4 bind on all addresses plus a one-slot listen succeeded with
        /// ReuseAddress set. False means either step raised a SocketException, and the socket is
        /// closed in both cases.
        /// </summary>
        public static bool IsTcpPortFree(int port)
        {
            Socket socket = null;
            try
            {
                // Create a new socket for IPv4 (AddressFamily.InterNetwork)
                // or IPv6 (AddressFamily.InterNetworkV6)
                socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp);

                // Re-use the address even if the port is in the TIME_WAIT state.
                // http://msdn.microsoft.com/en-us/library/system.net.sockets.socketoptionname.aspx
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // Bind the socket to the port. The use of IPAddress.Any means
                // that you will listen on all addresses on the local computer.
                // For example, the local computer might have the IPv4 address
                // 10.0.0.7 and the IPv6 address fe80::200:f8ff:fe77:c852.
                // You can only specify one address at a time with the IPEndPoint class.
                // If you want to listen to the same port on both IPv4 and IPv6 addresses at the same time,
                // use IPAddress.IPv6Any. When using IPAddress.IPv6Any,
                // IPv4 addresses and connections are automatically handled as IPv4-mapped IPv6 addresses and connections.
                // http://msdn.microsoft.com/en-us/library/system.net.ipaddress.aspx
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
                // Listen is part of the test, so a port that binds but cannot listen reports
                // false.
                socket.Listen(1);
                return true;
            }
            catch (SocketException) 
            {
                return false;
            }
            catch (Exception e) 
            {
                throw e;
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Same probe as the TCP version with a datagram socket; only the bind is tested because
        /// UDP has no listen step.
        /// </summary>
        public static bool IsUdpPortFree(int port)
        {
            Socket socket = null;
            try
            {
                // Create a new socket for IPv4 (AddressFamily.InterNetwork)
                // or IPv6 (AddressFamily.InterNetworkV6)
                socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Dgram,
                    ProtocolType.Udp);

                // Re-use the address even if the port is in the TIME_WAIT state.
                // http://msdn.microsoft.com/en-us/library/system.net.sockets.socketoptionname.aspx
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // Bind the socket to the port. The use of IPAddress.Any means
                // that you will listen on all addresses on the local computer.
                // For example, the local computer might have the IPv4 address
                // 10.0.0.7 and the IPv6 address fe80::200:f8ff:fe77:c852.
                // You can only specify one address at a time with the IPEndPoint class.
                // If you want to listen to the same port on both IPv4 and IPv6 addresses at the same time,
                // use IPAddress.IPv6Any. When using IPAddress.IPv6Any,
                // IPv4 addresses and connections are automatically handled as IPv4-mapped IPv6 addresses and connections.
                // http://msdn.microsoft.com/en-us/library/system.net.ipaddress.aspx
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
                // Reaching here means the bind succeeded; the finally block closes the socket
                // again, so the probe does not keep the port.
                return true;
            }
            catch(SocketException)
            {
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally 
            {
                socket.Close();
            }
        }

      #endregion Port Test

    }
}
