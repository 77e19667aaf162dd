/*
 * Read-only COM view of a DMX block: its start and end addresses and its bytes.
 */
using System.Runtime.InteropServices;


namespace Weltezo.Acw.UsbExpert.Dmx
{
    [ComVisible(true)]
    [Guid("B31CCF78-F916-4FED-8DAF-CD728A95812B")]
    public interface IDmxData
    {
        int StartAddress { get; }
        int EndAddress { get; }
        byte[] Data { get; }
    }
}
