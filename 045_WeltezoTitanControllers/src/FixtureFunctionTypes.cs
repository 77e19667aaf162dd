/*
 * Fixture function types, with None at 0 and Value at 3.
 */
namespace Weltezo.Titan.Controllers
{
    public enum FixtureFunctionTypes
    {
        None,
        Fixed,
        Percentage,
        Value
    }
}
