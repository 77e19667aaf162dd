/*
 * Tests the USB panel clients Hub, Panels and Leds, and the virtual panel, against the panel
 * service host that the static field starts on localhost:18765. Connected and Eventually poll at
 * 50 ms intervals for up to about 5 seconds, because the service answers on other threads. Panel
 * builds a PanelBase from XML. Later assertions show that each new panel is also seen by the
 * VirtualPanelController and UsbPanelBridge singletons, so the tests depend on which panel was
 * built last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using UsbBridge;
using VirtualPanel.Controllers;
using Weltezo.Acw.UsbExpert;
using Weltezo.VirtualPanel;
using Weltezo.VirtualPanel.Exceptions;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// The USB panel clients (007) and the virtual panel (044) against the panel-service stand-in on loopback
    /// (App.config points the clients at it).
    /// </summary>
    public class UsbExpertTests
    {
        /// <summary>
        /// The host starts when the class is first initialized, which ScreenLayoutTests also
        /// forces, and the static field keeps it for the run.
        /// </summary>
        static readonly object standIn = UsbExpertService.UsbExpertHost.Start("net.tcp://localhost:18765/UsbExpert");

        /// <summary>
        /// Connects, then polls IsAlive up to 100 times at 50 ms; the test fails if the client
        /// never comes alive.
        /// </summary>
        static T Connected<T>(T client) where T : IAcwControl
        {
            client.Connect();
            for (int i = 0; i < 100 && !client.IsAlive(); i++) Thread.Sleep(50);
            Assert.True(client.IsAlive());
            return client;
        }

        /// <summary>
        /// After the polling loop, one last check runs, so a condition that becomes true at the
        /// final try still passes.
        /// </summary>
        static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        static PanelBase Panel(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return new PanelBase(document.DocumentElement);
        }

        [Fact]
        public void VirtualPanelAnnouncesItselfSendsItsKeysAndShowsTheLedsItIsSent()
        {
            // Go uses LED 3 and Stop uses LED 4; the LED test below depends on that.
            var panel = Panel("<Panel id='9' name='Test'><Button name='Go' id='5' led='3' x='0' y='0'/><Button name='Stop' id='6' led='4' x='50' y='0'/></Panel>");
            var go = (ButtonControl)panel.Controls["Go"];
            var stop = (ButtonControl)panel.Controls["Stop"];
            var hub = Connected(new Hub());
            var keys = Connected(new Panels());
            var leds = Connected(new Leds());
            var received = new BlockingCollection<KeyValue>();
            keys.OnKeyPress += values => values.ForEach(received.Add);
            // Connecting the bridge announces panel 9 to the hub, which Eventually waits for.
            UsbPanelBridge.GetInstance().Connect();
            Eventually(() => hub.GetPanels().Any(p => p.PanelId == 9 && p.Name == "Test"));

            go.OnKeyDown();
            Assert.True(received.TryTake(out var key, 5000));
            // A key down sends panel 9, item 5 and value 1.
            Assert.Equal(new[] { 9, 5, 1 }, new[] { key.PanelId, key.ItemId, key.Value });

            // Level 100 written to panel 9, LED 4 reaches the panel only after Push, and it lights
            // Stop but not Go.
            leds.WriteLevel(9, 4, 100);
            leds.Push();
            Eventually(() => stop.Controls.OfType<LedControl>().Single().Intensity > 0);
            Assert.Equal(0, go.Controls.OfType<LedControl>().Single().Intensity);
        }

        [Fact]
        public void PanelFileBuildsItsButtonsAndRejectsAnotherLayout()
        {
            var panel = Panel("<Panel id='3' width='100' height='60'><Button name='A' id='1' x='4' y='5'/><Roller name='R' x='50' y='5' width='20'/></Panel>");
            var button = (ButtonControl)panel.Controls["A"];
            // A panel with no name attribute is called Panel followed by its id.
            Assert.Equal("Panel 3", panel.PanelName);
            Assert.Equal(new[] { 3, 1, 0 }, new[] { button.PanelId, button.ItemId, button.Controls.Count });
            // With no size given, a button at x 4 and y 5 is 48 by 48.
            Assert.Equal(new System.Drawing.Rectangle(4, 5, 48, 48), button.Bounds);
            Assert.IsType<RollerControl>(panel.Controls["R"]);
            Assert.True(VirtualPanelController.GetInstance().HasButton("A"));

            // Rejected: a root element other than Panel, a Panel with no id, a button id that is
            // not a number, and a button with no x.
            Assert.Throws<PanelLayoutException>(() => Panel("<Desk id='1'/>"));
            Assert.Throws<PanelLayoutException>(() => Panel("<Panel name='no id'/>"));
            Assert.Throws<PanelLayoutException>(() => Panel("<Panel id='1'><Button name='B' id='x' x='0' y='0'/></Panel>"));
            Assert.Throws<PanelLayoutException>(() => Panel("<Panel id='1'><Button name='B' id='2' y='0'/></Panel>"));
        }

        [Fact]
        public void AnotherPanelReplacesTheOneBeforeARefusedOneChangesNothingAndARollerDragTurnsItsWheel()
        {
            var hub = Connected(new Hub());
            var keys = Connected(new Panels());
            var received = new BlockingCollection<PanelItemValue>();
            keys.OnKeyPress += values => values.ForEach(received.Add);
            keys.OnWheelMoved += values => values.ForEach(received.Add);
            var bridge = UsbPanelBridge.GetInstance();
            Panel("<Panel id='6' name='Virtual Panel'><Button name='Flash' id='1' x='0' y='0'/></Panel>");
            bridge.Connect();
            bridge.RefreshPanels();
            Eventually(() => hub.GetPanels().Any(p => p.PanelId == 6));

            var panel = Panel("<Panel id='7' name='Test Desk'><Button name='Flash' id='21' x='0' y='0'/><Roller name='R' id='2' x='50' y='0'/></Panel>");
            bridge.RefreshPanels();
            // Refreshing after panel 7 is built replaces panel 6 on the hub.
            Eventually(() => hub.GetPanels().Any(p => p.PanelId == 7) && hub.GetPanels().All(p => p.PanelId != 6));
            // Panel 8 fails on its second button, so panel 7 stays; Flash then still sends 7 and
            // 21.
            Assert.Throws<PanelLayoutException>(() => Panel("<Panel id='8'><Button name='Flash' id='41' x='0' y='0'/><Button name='B' id='x' x='0' y='0'/></Panel>"));
            ((ButtonControl)panel.Controls["Flash"]).OnKeyDown();
            Assert.True(received.TryTake(out var key, 5000));
            Assert.Equal(new[] { 7, 21, 1 }, new[] { key.PanelId, key.ItemId, key.Value });

            // OnMouseDown and OnMouseMove are protected, so they are invoked by reflection.
            // Dragging from y 30 up to y 26, 4 pixels, sends wheel value 4 for roller item 2.
            foreach (var (mouse, y) in new[] { ("OnMouseDown", 30), ("OnMouseMove", 26) })
            {
                typeof(Control).GetMethod(mouse, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel.Controls["R"], new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0) });
            }
            Assert.True(received.TryTake(out var wheel, 5000));
            Assert.IsType<WheelValue>(wheel);
            Assert.Equal(new[] { 7, 2, 4 }, new[] { wheel.PanelId, wheel.ItemId, wheel.Value });
        }

        [Fact]
        public void ControllerSelectsOnePageButtonAndALockedPanelSendsNoKeys()
        {
            var panel = Panel("<Panel id='4'><Button name='Page1' id='1' led='1' x='0' y='0'/><Button name='Page2' id='2' led='2' x='0' y='0'/></Panel>");
            var controller = VirtualPanelController.GetInstance();
            // SelectPage(2) lights only Page2's LED, at intensity 1.
            controller.SelectPage(2);
            Assert.Equal(new float[] { 0, 1 }, panel.Controls.OfType<ButtonControl>().Select(b => b.Controls.OfType<LedControl>().Single().Intensity));

            var keys = Connected(new Panels());
            var received = new BlockingCollection<KeyValue>();
            keys.OnKeyPress += values => values.ForEach(received.Add);
            // While Locked, a key down sends nothing within 500 ms and the button is disabled. The
            // finally block unlocks the shared controller for later tests.
            controller.Locked = true;
            try
            {
                ((ButtonControl)panel.Controls["Page1"]).OnKeyDown();
                Assert.False(received.TryTake(out _, 500));
                Assert.False(panel.Controls["Page1"].Enabled);
            }
            finally
            {
                controller.Locked = false;
            }
        }
    }
}
