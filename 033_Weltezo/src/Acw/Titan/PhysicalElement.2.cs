/*
 * Copies state from another effect by replaying each of its properties through TrySetProperty
 * using system author credentials.
 */
using Weltezo.Menus.Extensions;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan
{
  public abstract class PhysicalElement : EffectInfoBase
  {
    public override void Sync(EffectInfoBase source)
    {
      foreach (var prop in source.GetProperties())
      {
        TrySetProperty(prop.Id, prop.Value, MenuPropertyAuthorCredentials.System);
      }
    }
  }
}
