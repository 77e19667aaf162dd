/*
 * Exposes one MenuProperty treated as the item's primary property.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info
{
    public interface IPrimaryPropertyInfo
    {
        MenuProperty PrimaryProperty { get; }
    }
}
