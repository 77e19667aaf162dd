/*
 * COM-visible control interface with a Connect call and an IsAlive check, under a fixed GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert
{
    [ComVisible(true)]
    [Guid("BAE51EAD-4795-4C29-A58A-4EF4E83544C2")]
    public interface IAcwControl
    {
        void Connect();
        Boolean IsAlive();
    }

}
