namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Acceleration applied to a fixture's movement.
    /// </summary>
    public enum AcwAccelerationOptions
    {
        None
    }
}
