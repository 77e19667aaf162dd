using System;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert
{
    /// <summary>
    /// IUnknown-only, so script clients using IDispatch cannot call it; adding or reordering
    /// members breaks binary compatibility.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3DB631B9-1912-4487-B57F-1861376AAFEF")]
    public interface IPanelReader
    {
        /////------------------------------------------------------------
        ///Returns the next key press (Press returns 1, release returns 0)
        /// then returns null 
        /////------------------------------------------------------------
        IPanelItemValue ReadKeyPress();

        /// <summary>
        /// Presumably returns null when nothing is queued, like ReadKeyPress.
        /// </summary>
        IPanelItemValue ReadFader();

        IPanelItemValue ReadWheel();
    }
}
