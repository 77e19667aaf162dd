/*
 * An unassigned handle group named by its constant for factory content.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Handles
{
    public class FactoryHandleGroup : UnassignedHandleGroup
    {
        public const string GroupName = "FactoryContent";
        public FactoryHandleGroup(string name) : base(name) { }
    }
}
