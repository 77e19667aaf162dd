namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Where a control level comes from; None marks a level slot that holds no value.
    /// </summary>
    public enum ControlValueSource
    {
        None
    }
}
