using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Weltezo.Acw.UsbExpert;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// The USB panel clients (007) against the panel-service stand-in on loopback (App.config points them at it).
    /// </summary>
    public class UsbExpertTests
    {
        static readonly object standIn = UsbExpertService.UsbExpertHost.Start("net.tcp://localhost:18765/UsbExpert");

        static T Connected<T>(T client) where T : IAcwControl
        {
            client.Connect();
            for (int i = 0; i < 100 && !client.IsAlive(); i++) Thread.Sleep(50);
            Assert.True(client.IsAlive());
            return client;
        }

        [Fact]
        public void KeyPressSentThroughTheServiceReachesAnotherSubscriber()
        {
            var console = Connected(new Panels());
            var panel = Connected(new Panels());
            var received = new BlockingCollection<KeyValue>();
            console.OnKeyPress += values => values.ForEach(received.Add);
            panel.KeyPress(new List<KeyValue> { new KeyValue(7, 12, 1) });
            Assert.True(received.TryTake(out var key, 5000));
            Assert.Equal(7, key.PanelId);
            Assert.Equal(12, key.ItemId);
        }
    }
}
