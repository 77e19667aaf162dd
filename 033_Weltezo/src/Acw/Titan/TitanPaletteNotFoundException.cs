/*
 * Missing-palette exception derived from TitanNotFoundException, so handlers for that base type
 * catch it; the palette id is serialized with it.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanPaletteNotFoundException : TitanNotFoundException
    {
        int paletteId;

        /// <summary>
        /// Leaves PaletteId at 0.
        /// </summary>
        public TitanPaletteNotFoundException() { }

        public TitanPaletteNotFoundException(string message, int paletteId)
            : base(message)
        {
            PaletteId = paletteId;
        }

        [DataMember]
        public int PaletteId
        {
            get { return paletteId;  }
            set { paletteId = value; }
        }
    }
}
