/*
 * State info pairing a DMX line number with that line's raw byte data.
 */
namespace Weltezo.Titan.Controllers.Info
{
    public class DmxLineStateInfo : StateInfo
    {
        public int Line
        {
            get;
            set;
        }
        public byte[] Data
        {
            get;
            set;
        }
    }
}
