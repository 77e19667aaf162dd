/*
 * Names four screen layouts: the workspace alone, the workspace shared with a sidebar or with
 * executors, or executors filling the screen.
 */
using System.Windows; 
using System.Windows.Controls; 
using Weltezo.Titan.Controllers; 
using Weltezo.Titan.Controllers.Console.PanelHardware; 
using Weltezo.Screens.Touch; 
using Weltezo.Menus; 
namespace Weltezo.Arena
{
     public enum MiniScreenLooks 
     {
   WorkspaceFullScreen,
   WorkspaceAndSidebar, 
   WorkspaceAndExecutors,
   ExecutorsFullScreen 
     }
   }
