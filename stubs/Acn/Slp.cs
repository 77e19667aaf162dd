// Replacement for the ACN library's SLP user agent (RFC 2608, Service Location Protocol version 2): the device
// manager that 045's TitanEngineController uses to find engines, called members only, written from its callers and
// the RFC. Service requests go to the SLP multicast group; AgentEndPoint points them elsewhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Acn.Slp
{
    /// <summary>
    /// The SLPv2 messages a user agent sends and reads (RFC 2608 section 8): header, service request and reply,
    /// attribute request and reply. Numbers are big-endian; strings are UTF-8 with a 16 bit length.
    /// </summary>
    public static class SlpMessage
    {
        public const int Port = 427;
        public const byte ServiceRequest = 1, ServiceReply = 2, AttributeRequest = 6, AttributeReply = 7;
        const ushort RequestMulticast = 0x2000;
        const string Language = "en";

        public static byte[] Build(byte function, ushort xid, bool multicast, params string[] fields)
        {
            var body = new MemoryStream();
            foreach (var field in fields)
                WriteString(body, field ?? string.Empty);
            var lang = Encoding.ASCII.GetBytes(Language);
            int length = 14 + lang.Length + (int)body.Length;
            var message = new MemoryStream();
            message.WriteByte(2);
            message.WriteByte(function);
            WriteNumber(message, length, 3);
            WriteNumber(message, multicast ? RequestMulticast : 0, 2);
            WriteNumber(message, 0, 3);
            WriteNumber(message, xid, 2);
            WriteNumber(message, lang.Length, 2);
            message.Write(lang, 0, lang.Length);
            body.WriteTo(message);
            return message.ToArray();
        }

        /// <summary>
        /// Reads the header; returns the function id and XID, and leaves <paramref name="offset"/> at the body.
        /// </summary>
        public static byte ReadHeader(byte[] data, out ushort xid, out int offset)
        {
            if (data.Length < 14 || data[0] != 2)
                throw new InvalidDataException("Not an SLPv2 message.");
            xid = (ushort)ReadNumber(data, 10, 2);
            offset = 14 + ReadNumber(data, 12, 2);
            return data[1];
        }

        /// <summary>
        /// The URLs of a service reply with their lifetimes in seconds.
        /// </summary>
        public static List<KeyValuePair<string, int>> ReadServiceReply(byte[] data, int offset)
        {
            var urls = new List<KeyValuePair<string, int>>();
            if (ReadNumber(data, offset, 2) != 0)
                return urls;
            int count = ReadNumber(data, offset + 2, 2);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                int lifetime = ReadNumber(data, offset + 1, 2);
                offset += 3;
                urls.Add(new KeyValuePair<string, int>(ReadString(data, ref offset), lifetime));
                offset = SkipAuthBlocks(data, offset);
            }
            return urls;
        }

        /// <summary>
        /// The attribute list of an attribute reply; empty when the reply carries an error.
        /// </summary>
        public static string ReadAttributeReply(byte[] data, int offset)
        {
            if (ReadNumber(data, offset, 2) != 0)
                return string.Empty;
            offset += 2;
            return ReadString(data, ref offset);
        }

        /// <summary>
        /// Reads "(tag=value),(tag=value),keyword" (RFC 2608 section 5): escapes "\xx" are decoded, a keyword has an
        /// empty value.
        /// </summary>
        public static Dictionary<string, string> ParseAttributes(string list)
        {
            var attributes = new Dictionary<string, string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i < list.Length && list[i] == '(') depth++;
                else if (i < list.Length && list[i] == ')') depth--;
                else if (i == list.Length || (list[i] == ',' && depth == 0))
                {
                    var item = list.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (item.StartsWith("(") && item.EndsWith(")"))
                        item = item.Substring(1, item.Length - 2);
                    if (item.Length == 0)
                        continue;
                    int equals = item.IndexOf('=');
                    var tag = Unescape(equals < 0 ? item : item.Substring(0, equals)).Trim();
                    attributes[tag] = equals < 0 ? string.Empty : Unescape(item.Substring(equals + 1));
                }
            }
            return attributes;
        }

        static string Unescape(string text)
        {
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 2 < text.Length)
                {
                    result.Append((char)Convert.ToInt32(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }

        static int SkipAuthBlocks(byte[] data, int offset)
        {
            int count = data[offset++];
            for (int i = 0; i < count; i++)
                offset += ReadNumber(data, offset + 2, 2);
            return offset;
        }

        static void WriteString(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            WriteNumber(stream, bytes.Length, 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        static string ReadString(byte[] data, ref int offset)
        {
            int length = ReadNumber(data, offset, 2);
            var text = Encoding.UTF8.GetString(data, offset + 2, length);
            offset += 2 + length;
            return text;
        }

        static void WriteNumber(Stream stream, int value, int size)
        {
            for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
                stream.WriteByte((byte)(value >> shift));
        }

        static int ReadNumber(byte[] data, int offset, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }
}

namespace Acn.Helpers
{
    using Acn.Slp;

    public class SlpUpdateEventArgs : EventArgs
    {
    }

    public enum SlpDeviceState
    {
        /// <summary>
        /// Answered the last poll.
        /// </summary>
        Ok,

        /// <summary>
        /// Known, but missing from the last poll.
        /// </summary>
        Dead
    }

    /// <summary>
    /// A service found by SLP: its URL, the attributes its agent returned, and whether it answered the last poll.
    /// </summary>
    public class SlpDeviceInformation
    {
        public string Url { get; internal set; }

        public Dictionary<string, string> Attributes { get; internal set; }

        public SlpDeviceState State { get; internal set; }

        internal IPEndPoint Agent { get; set; }
    }

    /// <summary>
    /// Polls SLP for the services of one type in one scope. Each poll multicasts a service request (repeated with the
    /// responders so far as the previous responder list, RFC 2608 section 6.3), asks each responder for the
    /// attributes of its URLs when FetchAttributes is set, marks the known services that did not answer as dead, and
    /// raises UpdateComplete. The next poll follows PollInterval after the last one ends.
    /// </summary>
    public class SlpDeviceManager : IDisposable
    {
        const int Rounds = 3;
        readonly object sync = new object();
        readonly Dictionary<string, SlpDeviceInformation> devices = new Dictionary<string, SlpDeviceInformation>();
        readonly Timer timer;
        int xid = new Random().Next(ushort.MaxValue);

        public SlpDeviceManager()
        {
            Scope = "DEFAULT";
            PollInterval = TimeSpan.FromSeconds(10);
            ReplyWait = TimeSpan.FromMilliseconds(500);
            AgentEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.253"), SlpMessage.Port);
            timer = new Timer(state => Poll());
        }

        public event EventHandler<SlpUpdateEventArgs> UpdateComplete;

        public event UnhandledExceptionEventHandler UnhandledException;

        public string Scope { get; set; }

        public string ServiceType { get; set; }

        public bool FetchAttributes { get; set; }

        public TimeSpan PollInterval { get; set; }

        /// <summary>
        /// How long each request waits for replies.
        /// </summary>
        public TimeSpan ReplyWait { get; set; }

        /// <summary>
        /// Where service requests go: the SLP multicast group unless set.
        /// </summary>
        public IPEndPoint AgentEndPoint { get; set; }

        public bool Running { get; private set; }

        /// <summary>
        /// Starts polling; the first poll follows PollInterval from now.
        /// </summary>
        public void Start()
        {
            Running = true;
            timer.Change(PollInterval, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            Running = false;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Forgets the services found so far, so the next poll finds them anew.
        /// </summary>
        public void RefreshAgents()
        {
            lock (sync)
                devices.Clear();
        }

        public IEnumerable<SlpDeviceInformation> GetDevices()
        {
            lock (sync)
                return devices.Values.ToList();
        }

        void Poll()
        {
            try
            {
                var found = Discover();
                lock (sync)
                {
                    foreach (var device in devices.Values)
                        device.State = SlpDeviceState.Dead;
                    foreach (var device in found)
                        devices[device.Url] = device;
                }
                UpdateComplete?.Invoke(this, new SlpUpdateEventArgs());
            }
            catch (Exception ex)
            {
                UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
            }
            if (Running)
                timer.Change(PollInterval, Timeout.InfiniteTimeSpan);
        }

        List<SlpDeviceInformation> Discover()
        {
            var found = new Dictionary<string, SlpDeviceInformation>();
            var responders = new List<IPEndPoint>();
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 255);
                for (int round = 0; round < Rounds; round++)
                {
                    ushort id = NextXid();
                    var previous = string.Join(",", responders.Select(r => r.Address.ToString()));
                    var request = SlpMessage.Build(SlpMessage.ServiceRequest, id, IsMulticast(AgentEndPoint.Address), previous, ServiceType, Scope, string.Empty, string.Empty);
                    socket.Send(request, request.Length, AgentEndPoint);
                    int before = responders.Count;
                    foreach (var reply in Receive(socket, id, SlpMessage.ServiceReply))
                    {
                        if (!responders.Contains(reply.Key))
                            responders.Add(reply.Key);
                        foreach (var url in SlpMessage.ReadServiceReply(reply.Value.Key, reply.Value.Value))
                            found[url.Key] = new SlpDeviceInformation { Url = url.Key, Agent = reply.Key, State = SlpDeviceState.Ok };
                    }
                    if (responders.Count == before)
                        break;
                }
                if (FetchAttributes)
                {
                    foreach (var device in found.Values)
                    {
                        ushort id = NextXid();
                        var request = SlpMessage.Build(SlpMessage.AttributeRequest, id, false, string.Empty, device.Url, Scope, string.Empty, string.Empty);
                        socket.Send(request, request.Length, device.Agent);
                        var reply = Receive(socket, id, SlpMessage.AttributeReply).FirstOrDefault();
                        if (reply.Value.Key != null)
                            device.Attributes = SlpMessage.ParseAttributes(SlpMessage.ReadAttributeReply(reply.Value.Key, reply.Value.Value));
                    }
                }
            }
            return found.Values.ToList();
        }

        /// <summary>
        /// The replies to <paramref name="id"/> that arrive within ReplyWait: sender, message and body offset.
        /// </summary>
        IEnumerable<KeyValuePair<IPEndPoint, KeyValuePair<byte[], int>>> Receive(UdpClient socket, ushort id, byte function)
        {
            var end = DateTime.UtcNow + ReplyWait;
            var replies = new List<KeyValuePair<IPEndPoint, KeyValuePair<byte[], int>>>();
            while (true)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !socket.Client.Poll((int)(left.TotalMilliseconds * 1000), SelectMode.SelectRead))
                    return replies;
                var sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = socket.Receive(ref sender);
                }
                catch (SocketException)
                {
                    continue;
                }
                try
                {
                    if (SlpMessage.ReadHeader(data, out ushort replyId, out int offset) == function && replyId == id)
                        replies.Add(new KeyValuePair<IPEndPoint, KeyValuePair<byte[], int>>(sender, new KeyValuePair<byte[], int>(data, offset)));
                }
                catch (Exception ex) when (ex is InvalidDataException || ex is IndexOutOfRangeException || ex is ArgumentException)
                {
                }
            }
        }

        static bool IsMulticast(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetwork && (address.GetAddressBytes()[0] & 0xF0) == 0xE0;
        }

        ushort NextXid()
        {
            return (ushort)Interlocked.Increment(ref xid);
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }
    }
}
