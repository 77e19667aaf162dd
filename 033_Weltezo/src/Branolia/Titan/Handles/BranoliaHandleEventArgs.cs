namespace Weltezo.Branolia.Titan.Handles
{
    /// <summary>
    /// The parameterless constructor leaves BranoliaHandle null until it is set.
    /// </summary>
    public class BranoliaHandleEventArgs : BranoliaShowSectionEventArgs
    {
        public BranoliaHandleEventArgs(BranoliaHandle handle, string showSection, BranoliaClientId clientId)
            : base(showSection, clientId)
        {
            this.BranoliaHandle = handle;
        }

        public BranoliaHandleEventArgs()
        { }

        public BranoliaHandle BranoliaHandle { get; set; }
    }
}
