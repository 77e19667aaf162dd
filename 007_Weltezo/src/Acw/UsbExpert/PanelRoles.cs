/*
 * COM-visible flag set of panel roles, used to filter panels as in IHub.GetPanelsByRole. Each role
 * is its own bit, so one value can hold several roles, combined with | and tested with &; for
 * example, ScreenLamp is 64 | 4096 = 4160.
 */
using System;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert
{
    [Guid("27455000-E09D-472F-89D3-FCE852A8638A")]
    [ComVisible(true)]
    [Flags]
    public enum PanelRoles
    {
        None = 0,
        Service = 1 << 0,
        Fader = 1 << 1,
        MotorFader = 1 << 2,
        Key = 1 << 3,
        Led = 1 << 4,
        Wheel = 1 << 5,
        Screen = 1 << 6,
        Dmx = 1 << 7,
        Midi = 1 << 8,
        Ups = 1 << 9,
        Timecode = 1 << 10,
        Edid = 1 << 11,
        Lamp = 1 << 12,
        Audio = 1 << 13,
        Display = 1 << 14,
        Switch = 1 << 15,
        Options = 1 << 16,
        AIControl = 1 << 17,
        SMPTE = 1 << 18,
        Touch = 1 << 19,
        Sensor = 1<<20,
        /// <summary>A screen with a lamp: both bits.</summary>
        ScreenLamp = Screen | Lamp
    }
}
