/*
 * Declares a Merge operation that takes a source of type TParent.
 */
namespace Weltezo.Acw
{
    public interface IMergable<TParent>
    {
        void Merge( TParent source );
    }
}
