/*
 * A one-to-one map from integer Titan id to handle of type T; it adds nothing to IdToHandleMap
 * except fixing the id type to int.
 */
using Weltezo.Branolia.Info;
using Weltezo.Branolia.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    public class TitanToHandleMap<T> : IdToHandleMap<int,T>
         where T : Handle,ITitanItemHandle
    {
        public TitanToHandleMap(HandleController controller) : base(controller)
        {
        }
    }

}
