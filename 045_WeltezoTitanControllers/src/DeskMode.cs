/*
 * Desk modes numbered by declaration order, from System (0) to Startup (12); Startup comes last,
 * not first.
 */
namespace Weltezo.Titan.Controllers
{
    public enum DeskMode
    {
        System,
        Run,
        Program,
        Loading,
        LoadError,
        Locked,
        TitanNetLoadError,
        TitanNetSessionConnectionError,
        Backup,
        Licensing,
        LicensingError,
        DongleRequired,
        Startup
    }
}
