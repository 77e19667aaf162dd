using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Acn.Helpers;
using Acn.Slp;
using Acn.Sntp;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// What 045's engine controller finds engines and their clocks with: SLP discovery and SNTP, each against a small
    /// agent or server on loopback.
    /// </summary>
    public class ControllerSupportTests
    {
        static byte[] Reply(byte function, ushort xid, params byte[][] body)
        {
            var parts = body.SelectMany(b => b).ToArray();
            int length = 16 + parts.Length;
            var header = new byte[] { 2, function, (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0, 0, 0, 0, 0,
                (byte)(xid >> 8), (byte)xid, 0, 2, (byte)'e', (byte)'n' };
            return header.Concat(parts).ToArray();
        }

        static byte[] Text(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return new[] { (byte)(bytes.Length >> 8), (byte)bytes.Length }.Concat(bytes).ToArray();
        }

        [Fact]
        public void SlpFindsTheServiceWithItsAttributesAndMarksItDeadWhenItStopsAnswering()
        {
            const string url = "service:titanserver.weltezo:net.tcp://localhost:4000/Titan";
            var answer = true;
            using (var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var manager = new SlpDeviceManager
            {
                ServiceType = "service:titanserver.weltezo", FetchAttributes = true, PollInterval = TimeSpan.FromMilliseconds(10),
                ReplyWait = TimeSpan.FromMilliseconds(300), AgentEndPoint = (IPEndPoint)agent.Client.LocalEndPoint
            })
            {
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var request = agent.Receive(ref from);
                            var function = SlpMessage.ReadHeader(request, out ushort xid, out int offset);
                            byte[] reply = null;
                            if (function == SlpMessage.ServiceRequest && Encoding.UTF8.GetString(request).Contains("service:titanserver.weltezo"))
                                reply = Reply(SlpMessage.ServiceReply, xid, new byte[] { 0, 0, 0, 1, 0, 0xFF, 0xFF }, Text(url), new byte[] { 0 });
                            else if (function == SlpMessage.AttributeRequest && Encoding.UTF8.GetString(request).Contains(url))
                                reply = Reply(SlpMessage.AttributeReply, xid, new byte[] { 0, 0 }, Text(@"(Id=42),(Name=Stage\2C left),Main"), new byte[] { 0 });
                            if (reply != null && answer)
                                agent.Send(reply, reply.Length, from);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();

                var updated = new AutoResetEvent(false);
                manager.UpdateComplete += (s, e) => updated.Set();
                manager.Start();
                Assert.True(updated.WaitOne(5000));
                var device = manager.GetDevices().Single();
                Assert.Equal(url, device.Url);
                Assert.Equal(SlpDeviceState.Ok, device.State);
                Assert.Equal("42", device.Attributes["Id"]);
                Assert.Equal("Stage, left", device.Attributes["Name"]);
                Assert.Equal(string.Empty, device.Attributes["Main"]);

                answer = false;
                updated.Reset();
                Assert.True(updated.WaitOne(5000));
                Assert.Equal(SlpDeviceState.Dead, manager.GetDevices().Single().State);
                manager.Stop();
            }
        }

        [Fact]
        public void SntpGivesTheServerClockOffsetAndRefusesAReplyToAnotherRequest()
        {
            var ahead = TimeSpan.FromHours(1);
            var echo = true;
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var request = server.Receive(ref from);
                            var reply = new byte[48];
                            reply[0] = 0x24;
                            if (echo)
                                Array.Copy(request, 40, reply, 24, 8);
                            SntpClient.WriteTimestamp(reply, 32, DateTime.UtcNow + ahead);
                            SntpClient.WriteTimestamp(reply, 40, DateTime.UtcNow + ahead);
                            server.Send(reply, reply.Length, from);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();

                var client = new SntpClient("localhost") { Port = ((IPEndPoint)server.Client.LocalEndPoint).Port };
                var timings = client.GetTime(3, false);
                Assert.Equal(3, timings.Count);
                Assert.InRange(timings[1].LocalClockOffset.TotalSeconds, ahead.TotalSeconds - 1, ahead.TotalSeconds + 1);

                echo = false;
                Assert.Throws<InvalidOperationException>(() => client.GetTime(1, false));
            }
        }
    }
}
