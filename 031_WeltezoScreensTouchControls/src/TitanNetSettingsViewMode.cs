/*
 * Network settings pages: node, DMX overview, or wireless network connections.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum TitanNetSettingsViewMode
    {
        Node = 0,
        DmxOverview = 1,
        WirelessNetworkConnections = 2
    }
}
