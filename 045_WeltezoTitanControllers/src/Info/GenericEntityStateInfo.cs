using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base for state information hooked up to individual generic entity instances.
    /// </summary>
    public abstract class GenericEntityStateInfo : StateInfo
    {
        /// <summary>
        /// The state information for the generic entity instance.
        /// </summary>
        private IAcwGenericEntityInfo info;

        /// <summary>
        /// Gets the state information for the generic entity instance associated with the state.
        /// </summary>
        /// <value>The instance state information.</value>
        public virtual IAcwGenericEntityInfo Info
        {
            // This is virtual and untyped; derived states such as KeyProfileStateInfo add their
            // own typed view over the same value.
            get { return info; }
            set { info = value; }
        }
        /// <summary>
        /// Gets the icon identifier to use.
        /// </summary>
        /// <value>The icon identifier.</value>
        public override int Icon
        {
            get
            {
                // With no entity attached the icon id is 0 rather than base.Icon.
                if (this.Info == null)
                {
                    return 0;
                }

                return this.Info.IconId;
            }
        }
    }
}
