namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Properties of a DMX module (DmxModuleInformation.Properties).
    /// </summary>
    public enum DmxModuleProperties
    {
        DmxOutputEnabled,
        MergePriority
    }
}
