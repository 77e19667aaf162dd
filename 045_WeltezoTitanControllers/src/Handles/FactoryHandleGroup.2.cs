/*
 * Unassigned-style handle group whose GroupName constant, "FactoryContent", hides the base
 * "Unassigned" constant.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    public class FactoryHandleGroup : UnassignedHandleGroup
    {
        #region Constants
        public new const string GroupName = "FactoryContent";
        #endregion

        public FactoryHandleGroup(string name) : base(name)
        {
        }
    }
}
