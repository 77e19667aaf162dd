/*
 * Fixture actions, with None at 0 followed by Move, Scale and Rotate.
 */
namespace Weltezo.Titan.Controllers
{
    public enum FixtureActions
    {
        None,
        Move,
        Scale,
        Rotate
    }
}
