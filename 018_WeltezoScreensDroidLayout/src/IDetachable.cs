/*
 * Lets a container release a child view through Detach.
 */
namespace Weltezo.Screens.Droid.Layout
{
    public interface IDetachable
    {
        void Detach();
    }
}
