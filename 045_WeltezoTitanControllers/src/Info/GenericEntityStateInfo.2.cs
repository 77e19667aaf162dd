/*
 * State info holding a generic entity wrapper; its icon is the entity's IconId, or 0 when no
 * entity is set.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public abstract class GenericEntityStateInfo : StateInfo
    {
        private IAcwGenericEntityWrapper info;

        public virtual IAcwGenericEntityWrapper Info
        {
            get { 
                return info; 
            }
            set { 
                info = value; 
            }
        }

        public override int Icon
        {
            get
            {
                if (this.Info == null)
                {
                    return 0;
                }
                return this.Info.IconId;
            }
        }
    }
}
