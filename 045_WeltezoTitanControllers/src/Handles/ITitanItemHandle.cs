/*
 * Titan item handles carry a TitanId; the int form adds AsHandle.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    public interface ITitanItemHandle : ITitanItemHandle<int>
    {
        Handle AsHandle();
    }

    public interface ITitanItemHandle<TId>
    {
        TId TitanId { get; }
    }
}
