/*
 * Which DMX prompt is shown: none, the AddNode and Clear prompts in Manuel and in-process forms,
 * auto-connect, or node and module properties.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum DmxPromptDisplay
    {
        None = 0,
        AddNodeManuel = 1,
        AddNodeManuelInProcess = 2,
        ClearManuel = 3,
        ClearManuelInProcess = 4,
        AutoConnectModule = 5,
        ViewNodeProperties = 6,
        ViewModuleProperties = 7
    }
}
