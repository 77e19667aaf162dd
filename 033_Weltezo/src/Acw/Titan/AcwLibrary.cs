namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A library of the console's files.
    /// </summary>
    public enum AcwLibrary
    {
        Visualiser
    }
}
