/*
 * Copies each property returned by the source's GetProperties onto this element by id, writing
 * every value through TrySetProperty with system author credentials.
 */
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan
{
    public abstract class PhysicalElement : EffectInfoBase
    {
        public override void Sync(EffectInfoBase source)
        {
            foreach (var p in source.GetProperties())
            {
                TrySetProperty(p.Id, p.Value, Menus.Property.MenuPropertyAuthorCredentials.System);
            }
        }
    }
}
