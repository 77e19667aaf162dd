// Replacement for Mono.Zeroconf: registering one DNS-SD service, only the members the ACN gateway (050) calls
// (ServiceBrowser.cs browses, for 030).
// Register announces the service by multicast DNS (RFC 6762/6763: PTR, SRV and TXT records to 224.0.0.251:5353);
// Dispose sends the same records with a time to live of 0 (goodbye). It does not answer queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Mono.Zeroconf
{
    public class TxtRecord
    {
        readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value)
        {
            items.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>The item under key (the first one), or null.</summary>
        public TxtRecordItem this[string key]
        {
            get
            {
                foreach (var item in items)
                    if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                        return new TxtRecordItem(item.Value);
                return null;
            }
        }

        /// <summary>Reads the key=value strings of a TXT record's data.</summary>
        internal static TxtRecord Parse(byte[] data, int offset, int length)
        {
            var record = new TxtRecord();
            for (int end = offset + length; offset < end && offset + 1 + data[offset] <= end; offset += 1 + data[offset])
            {
                var text = Encoding.UTF8.GetString(data, offset + 1, data[offset]);
                int equals = text.IndexOf('=');
                if (text.Length > 0)
                    record.Add(equals < 0 ? text : text.Substring(0, equals), equals < 0 ? string.Empty : text.Substring(equals + 1));
            }
            return record;
        }

        public byte[] ToArray()
        {
            var data = new MemoryStream();
            foreach (var item in items)
            {
                var text = Encoding.UTF8.GetBytes(item.Key + "=" + item.Value);
                data.WriteByte((byte)text.Length);
                data.Write(text, 0, text.Length);
            }
            return data.ToArray();
        }
    }

    public class TxtRecordItem
    {
        public TxtRecordItem(string valueString)
        {
            ValueString = valueString;
        }

        public string ValueString { get; private set; }
    }

    public class RegisterService : IDisposable
    {
        static readonly IPEndPoint multicastDns = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);

        bool registered;

        public string Name { get; set; }

        public string RegType { get; set; }

        public string ReplyDomain { get; set; }

        public short Port { get; set; }

        public TxtRecord TxtRecord { get; set; }

        public void Register()
        {
            // One datagram per call; the Bonjour or Avahi responder behind Mono.Zeroconf repeats
            // announcements and answers queries, so later listeners see nothing until Register
            // runs again.
            Announce(4500);
            registered = true;
        }

        public void Dispose()
        {
            if (registered)
                Announce(0);
            registered = false;
        }

        void Announce(int timeToLive)
        {
            string type = RegType + "." + ReplyDomain, instance = Name + "." + type, host = Dns.GetHostName() + "." + ReplyDomain;
            var message = new BinaryWriter(new MemoryStream());
            // No address record for the host is sent, unlike a real responder, so peers must
            // resolve the SRV target another way.
            message.Write(new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 3, 0, 0, 0, 0 });    // response, authoritative, 3 answers
            WriteRecord(message, type, 12, 1, timeToLive, EncodeName(instance));
            var service = new MemoryStream();
            service.Write(new byte[] { 0, 0, 0, 0, (byte)(Port >> 8), (byte)Port }, 0, 6);
            var target = EncodeName(host);
            service.Write(target, 0, target.Length);
            WriteRecord(message, instance, 33, 0x8001, timeToLive, service.ToArray());
            var text = TxtRecord != null ? TxtRecord.ToArray() : new byte[0];
            WriteRecord(message, instance, 16, 0x8001, timeToLive, text.Length > 0 ? text : new byte[1]);
            var datagram = ((MemoryStream)message.BaseStream).ToArray();
            try
            {
                using (var udp = new UdpClient())
                    udp.Send(datagram, datagram.Length, multicastDns);
            }
            catch (SocketException ex)
            {
                // no multicast route (a machine without a network): the service is registered but not announced
                System.Diagnostics.Trace.TraceWarning("{0} not announced: {1}", instance, ex.Message);
            }
        }

        internal static void WriteRecord(BinaryWriter message, string name, short type, int recordClass, int timeToLive, byte[] data)
        {
            message.Write(EncodeName(name));
            message.Write(IPAddress.HostToNetworkOrder(type));
            message.Write(IPAddress.HostToNetworkOrder((short)recordClass));
            message.Write(IPAddress.HostToNetworkOrder(timeToLive));
            message.Write(IPAddress.HostToNetworkOrder((short)data.Length));
            message.Write(data);
        }

        /// <summary>The name as DNS labels, one per dot.</summary>
        internal static byte[] EncodeName(string name)
        {
            var data = new MemoryStream();
            foreach (var label in name.Split('.'))
            {
                var text = Encoding.UTF8.GetBytes(label);
                data.WriteByte((byte)text.Length);
                data.Write(text, 0, text.Length);
            }
            data.WriteByte(0);
            return data.ToArray();
        }
    }
}
