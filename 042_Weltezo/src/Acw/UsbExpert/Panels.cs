/*
 * Declares the COM-visible interfaces for writing LED values and reading key, fader and wheel
 * input. Also declares the flag enums for panel roles and states, the error codes, and the generic
 * event delegate shapes for panel items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert {

    /// <summary>
    /// Writes led values to the panels
    /// </summary>
    [ComVisible(true)]
    [Guid("32B6DDD7-4555-4021-BFAB-115E9DB12400")]
    internal interface ILedWriter {
        void WriteLevel(int panelId, int itemId, int value);
        void WriteOnOff(int panelId, int itemId, bool value);
        void WriteColour(int panelId, int itemId, byte red, byte green, byte blue);
        void Push();
    }

    /// <summary>
    /// A value read from a panel item
    /// </summary>
    [Guid("51332AFB-1629-471D-B123-A70D0318CFC5")]
    [ComVisible(true)]
    internal interface IPanelItemValue {
        int PanelId {
            get;
        }
        int ItemId {
            get;
        }
        int Value {
            get;
        }
    }

    /// <summary>
    /// Reads input values from the panels
    /// </summary>
    [Guid("3DB631B9-1912-4487-B57F-1861376AAFEF")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPanelReader {
        IPanelItemValue ReadKeyPress();
        IPanelItemValue ReadFader();
        IPanelItemValue ReadWheel();
    }

    internal enum PanelErrorCodes {
        TimestampRollover = 0,
        DMXRxBufferOverrun = 1,
        DMXRxAlternateStartCode = 2,
        DMXSyncTimeout = 3,
        DMXSyncSuperTimeout = 4,
        UARTRxError = 5,
        DMXRxFrameOverflow = 6,
    }

    /// <summary>
    /// There are four handler shapes: single value or collection, each with or without a sender.
    /// All of them constrain TValue to UsbPanelItem, and the plural forms differ in taking a List
    /// versus an IEnumerable.
    /// </summary>
    internal delegate void PanelItemEventHandler<TValue>(TValue value) where TValue : UsbPanelItem;
    internal delegate void PanelItemWithSenderEventHandler<TValue>(object sender, TValue value) where TValue : UsbPanelItem;
    internal delegate void PanelItemsEventHandler<TValue>(List<TValue> values) where TValue : UsbPanelItem;
    internal delegate void PanelItemsWithSenderEventHandler<TValue>(object sender, IEnumerable<TValue> value) where TValue : UsbPanelItem;

    /// <summary>
    /// Roles a panel can provide
    /// </summary>
    [Flags]
    [Guid("27455000-E09D-472F-89D3-FCE852A8638A")]
    [ComVisible(true)]
    internal enum PanelRoles {
        /// <summary>
        /// These are flag bits, so roles combine: a panel with Fader and Key reports 2 | 8 = 10.
        /// Touch, at 524288, is bit 19, and None (0) means no role.
        /// </summary>
        None = 0,
        Service = 1,
        Fader = 2,
        MotorFader = 4,
        Key = 8,
        Led = 16,
        Wheel = 32,
        Screen = 64,
        Dmx = 128,
        Midi = 256,
        Ups = 512,
        Timecode = 1024,
        Edid = 2048,
        Lamp = 4096,
        Audio = 8192,
        Display = 16384,
        Switch = 32768,
        Options = 65536,
        AIControl = 131072,
        SMPTE = 262144,
        Touch = 524288,
    }

    [Flags]
    internal enum PanelState {
        /// <summary>
        /// Normal is 0, so HasFlag(PanelState.Normal) is true for every value; test for it with
        /// equality instead. Error | NotResponding gives 2 | 4 = 6.
        /// </summary>
        Normal = 0,
        Unattached = 1,
        Error = 2,
        NotResponding = 4,
        Reset = 8,
        BootMode = 16,
        IdError = 32,
        FailedTimeSync = 64,
    }

    internal enum PortDirections {
        /// <summary>
        /// Disabled is 0, so an unset port direction reads as Disabled.
        /// </summary>
        Disabled = 0,
        Input = 1,
        Output = 2,
    }

    internal enum StrobeStates {
        Off = 0,
        Flash = 1,
        Pulse = 2,
    }
}
