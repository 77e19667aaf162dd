namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// At most one handle per id. A claim first removes the same id's "Unassigned" entries, so a
    /// newly claimed handle replaces an unassigned one instead of conflicting with it.
    /// </summary>
    public class IdToHandleMap<TId,THandle> : IdToHandleMultiMap<TId,THandle> where THandle : Handle, ITitanItemHandle<TId>
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance permits multiple handle mappings.
        /// TitanToHandleMap always returns <c>false</c> in order to ensure 1:1 mapping.
        /// </summary>
        public override bool PermitMultipleHandleMappings { get { return false; } }


        public IdToHandleMap(HandleController controller) : base(controller)
        {
        }
    }
}
