/*
 * Creates controls of type T through their parameterless constructor.
 */
namespace Weltezo.Screens.Layout.Wpf
{
  public class ScreenControlFactory<T> : ScreenControlFactory where T : IScreenControl, new()
  {
    public override IScreenControl NewControl()
    {
      return new T();
    }
  }
}
