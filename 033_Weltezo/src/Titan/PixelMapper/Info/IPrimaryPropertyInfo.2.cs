/*
 * Exposes one read-only MenuProperty as the primary property.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    using Weltezo.Menus;

    public interface IPrimaryPropertyInfo
    {
        MenuProperty PrimaryProperty { get; }
    }
}
