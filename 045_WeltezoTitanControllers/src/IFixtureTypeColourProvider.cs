/*
 * Returns an AcwColour for a fixture type identified by a string.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public interface IFixtureTypeColourProvider
    {
        AcwColour GetFixtureTypeColour(string value);
    }
}
