namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Ids that stand in for a titan id when a property edit token is made for a kind of item
    /// rather than for one item.
    /// </summary>
    public static class AcwPropertyEditType
    {
        public const int KeyFrames = 1;
        public const int Start = 2;
    }
}
