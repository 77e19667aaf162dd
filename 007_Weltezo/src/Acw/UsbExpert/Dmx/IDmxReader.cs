/*
 * COM interface whose ReadDmx returns an IDmxData block.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Dmx
{
    [Guid("98598D5E-D8EA-4D93-8318-6533452B9031")]
    [ComVisible(true)]
    public interface IDmxReader
    {
        IDmxData ReadDmx();
    }
}
