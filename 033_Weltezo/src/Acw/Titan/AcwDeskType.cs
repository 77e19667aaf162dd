namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The kind of Titan device, sent as the console type of its device information.
    /// </summary>
    public enum AcwDeskType
    {
        TitanMediaEngine = 13
    }
}
