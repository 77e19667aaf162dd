namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Names of the handle groups the controllers look up by name.
    /// </summary>
    public static class HandleGroups
    {
        /// <summary>
        /// The fixture buttons, where a handle's page and index give the fixture's handle number.
        /// </summary>
        public const string Presets = "Presets";

        /// <summary>
        /// Where handles of objects that have no place on a page are kept.
        /// </summary>
        public const string Unassigned = "Unassigned";
    }
}
