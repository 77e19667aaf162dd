namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a shape runs over the sub-fixtures (cells) of a fixture.
    /// </summary>
    public enum AcwRunShapeOnSubFixtures
    {
        kOff,
        kOnGrouped,
        kOnLinear,
        ForEachCell
    }
}
