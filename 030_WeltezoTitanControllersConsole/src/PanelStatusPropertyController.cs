using Weltezo.Shell;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// The panel's status as the shell controller last set it: the show's name, the session status
    /// and the network icon.
    /// </summary>
    public static class PanelStatusPropertyController
    {
        public static string ShowName { get; set; }

        public static string SessionStatus { get; set; }

        public static NetworkIcons NetworkIcon { get; set; }
    }
}
