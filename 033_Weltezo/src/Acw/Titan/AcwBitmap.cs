/*
 * Declares a data-contract graphic type that adds nothing to AcwGraphic.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Graphics;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwBitmap : AcwGraphic
    {
     
    }
}
