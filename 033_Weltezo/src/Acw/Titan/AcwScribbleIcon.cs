/*
 * A data-contract graphic type that adds no members of its own to AcwGraphic.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Graphics;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwScribbleIcon: AcwGraphic
    {
    }
}
