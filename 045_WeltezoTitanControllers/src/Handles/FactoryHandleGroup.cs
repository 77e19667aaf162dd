using Weltezo.Menus;
using Weltezo.Titan.Controllers.State;
using Weltezo.Titan.Controllers.Views;

namespace Weltezo.Titan.Controllers.Handles
{
    public class FactoryHandleGroup : UnassignedHandleGroup
    {
        public const string GroupName = "FactoryContent";
        /// <summary>
        /// Adds no behaviour of its own; the name passes straight to the base.
        /// </summary>
        public FactoryHandleGroup(string name) : base(name) { }
    }
}
