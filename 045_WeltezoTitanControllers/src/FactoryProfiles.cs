/*
 * Factory profiles: Default is 0 and all others are negative; Global is -5 and is declared out of
 * numeric order.
 */
namespace Weltezo.Titan.Controllers
{
    public enum FactoryProfiles
    {
        Default,
        Run = -1,
        Program = -2,
        System = -3,
        Takeover = -4,
        Theatre = -6,
        NightClub = -7,
        Global = -5
    }
}
