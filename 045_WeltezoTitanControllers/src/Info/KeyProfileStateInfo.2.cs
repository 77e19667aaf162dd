/*
 * Typed view of the base info; it reads null when a non-KeyProfile wrapper is stored.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public class KeyProfileStateInfo : GenericEntityStateInfo
    {
        public KeyProfile Info
        {
            get { return base.Info as KeyProfile; }
            set { base.Info = value; }
        }
    }
}
