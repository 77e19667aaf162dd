// Replacement for the ACN library's SNTP client (RFC 4330, Simple Network Time Protocol version 4): what 045's
// TitanEngineController calls to learn the engine's clock offset, written from its callers and the RFC.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Acn.Sntp
{
    /// <summary>
    /// One exchange with the server: the client's send and receive times and the server's receive and transmit
    /// times (T1..T4 of RFC 4330 section 5).
    /// </summary>
    public class NtpData
    {
        public NtpData(DateTime originate, DateTime receive, DateTime transmit, DateTime destination)
        {
            LocalClockOffset = TimeSpan.FromTicks(((receive - originate) + (transmit - destination)).Ticks / 2);
        }

        /// <summary>
        /// What to add to this machine's clock to get the server's: ((T2 - T1) + (T3 - T4)) / 2.
        /// </summary>
        public TimeSpan LocalClockOffset { get; private set; }
    }

    public class SntpClient
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        readonly string host;

        public SntpClient(string host)
        {
            this.host = host;
            Port = 123;
            Timeout = TimeSpan.FromSeconds(3);
        }

        public int Port { get; set; }

        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Makes <paramref name="count"/> exchanges with the server, one after the other. This replacement never sets
        /// this machine's clock (that needs administrator rights), so <paramref name="setLocalClock"/> must be false.
        /// </summary>
        public List<NtpData> GetTime(int count, bool setLocalClock)
        {
            if (setLocalClock)
                throw new NotSupportedException("Setting the local clock is not supported.");
            var results = new List<NtpData>();
            using (var socket = new UdpClient())
            {
                socket.Client.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                socket.Connect(host, Port);
                for (int i = 0; i < count; i++)
                {
                    var request = new byte[48];
                    request[0] = 0x23; // leap indicator 0, version 4, mode 3 (client)
                    var originate = DateTime.UtcNow;
                    WriteTimestamp(request, 40, originate);
                    socket.Send(request, request.Length);
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var reply = socket.Receive(ref remote);
                    var destination = DateTime.UtcNow;
                    if (reply.Length < 48 || (reply[0] & 7) != 4 || ReadTimestamp(reply, 24) != ReadTimestamp(request, 40))
                        throw new InvalidOperationException("The SNTP server's reply does not answer the request.");
                    results.Add(new NtpData(originate, ReadTimestamp(reply, 32), ReadTimestamp(reply, 40), destination));
                }
            }
            return results;
        }

        /// <summary>
        /// NTP timestamps: seconds since 1900 in the high 32 bits, the fraction of a second in the low 32.
        /// </summary>
        public static void WriteTimestamp(byte[] data, int offset, DateTime time)
        {
            var ticks = (time - Epoch).Ticks;
            ulong value = ((ulong)(ticks / TimeSpan.TicksPerSecond) << 32) | (ulong)((ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond);
            for (int i = 0; i < 8; i++)
                data[offset + i] = (byte)(value >> (56 - 8 * i));
        }

        public static DateTime ReadTimestamp(byte[] data, int offset)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
                value = (value << 8) | data[offset + i];
            long ticks = (long)(value >> 32) * TimeSpan.TicksPerSecond + (long)((value & 0xFFFFFFFF) * (ulong)TimeSpan.TicksPerSecond >> 32);
            return Epoch.AddTicks(ticks);
        }
    }
}
