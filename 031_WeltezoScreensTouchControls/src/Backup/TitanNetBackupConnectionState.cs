/*
 * Backup connection health: error, healthy or syncing; Error is the zero default.
 */
namespace Weltezo.Screens.Touch.Controls.Backup
{
    public enum TitanNetBackupConnectionState
    {
        Error = 0,
        Healthy = 1,
        Syncing = 2
    }
}
