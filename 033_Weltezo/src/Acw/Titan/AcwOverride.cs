namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Override of a setting; Default keeps the setting of the owner.
    /// </summary>
    public enum AcwOverride
    {
        Default, Disabled, NotOverriding
    }
}
