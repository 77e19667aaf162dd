/*
 * COM interface for writing LED level, on/off state and RGB colour by panel and item id, with a
 * separate Push call.
 */
using Weltezo.Acw.UsbExpert.Contracts;
using System;
using System.Runtime.InteropServices;


namespace Weltezo.Acw.UsbExpert
{
    [Guid("32B6DDD7-4555-4021-BFAB-115E9DB12400")]
    [ComVisible(true)]
    public interface ILedWriter
    {
        void WriteLevel(int panelId, int itemId, int value);
        void WriteOnOff(int panelId, int itemId, bool value);
        void WriteColour(int panelId, int itemId, byte red, byte green, byte blue);
        void Push();
    }
}
