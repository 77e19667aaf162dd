namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Window metrics levels for <see cref="SystemParametersInfo"/>. Each value is the non-client
    /// font height (a negative LOGFONT height, in pixels at 96 DPI) that the level sets.
    /// </summary>
    public enum MetricsLevel
    {
        Default = -12,
        Normal = -15,
        Scaled = -16,
    }
}
