using System;
using Weltezo.Menus;
namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// This class controls the ActionScript machinations, holding a reference to the service object.
    /// </summary>
    public class RemoteActionScriptServerController : Controller
    {
        /// <summary>
        /// Reference to the IActionScript service
        /// </summary>
        RemoteActionScriptServer server;

        /// <summary>
        /// Reference to the current menu manager.
        /// </summary>
        MenuManager menuSystem;

        /// <summary>
        /// Reference to the current user macros
        /// </summary>
        UserMacroController userMacros;

        /// <summary>
        /// Reference to the current user macros
        /// </summary>
        public UserMacroController UserMacros
        {
            get { return userMacros; }
            // Forwards the value to a running server. Before StartServer it is only stored, and
            // StartServer copies it across.
            set
            { 
                if (server != null)
                {
                    server.UserMacros = value;
                }
                userMacros = value;
            }
        }

        /// <summary>
        /// Setter for the reference to the menu manager.
        /// </summary>
        public MenuManager MenuSystem
        {
            get { return menuSystem; }
            set 
            { 
                // Same forwarding rule as UserMacros.
                if (server != null)
                {
                    server.MenuSystem = value;
                }
                menuSystem = value; 
            }
        }
        /// <summary>
        /// Constructor sets the initial state of the object.
        /// </summary>
        /// <remarks>The Server wouldn't be in the process space of the Titan console under normal circumstances
        /// it will be in its own process as a remote ActionScript execution server.</remarks>
        public RemoteActionScriptServerController()
        {
        }

        #region IActionScript Implemenation

        /// <summary>
        /// This sets up the Actionscript service.and makes it available through named pipes.
        /// </summary>
        public void StartServer()
        {
            //Create the service object
            server = new RemoteActionScriptServer();
            //Set the menu manager reference for ActionScript execution
            server.MenuSystem = MenuSystem;
            // The server only sees these references as they are at this point; later changes
            // arrive through the property setters.
            server.UserMacros = UserMacros;
			// The server resolves its actions and properties through this controller's provider.
			server.Provider = Provider;
            //Start the server
            server.StartServer();
        }

        /// <summary>
        /// Stops the service object being available over named pipes.
        /// </summary>
        public void StopServer()
        {
            //Just get rid of the server we don't need it, the client will automatically make a new one when it
            //is next required.
            if (server != null)
            {
                // The server object is kept after stopping; the next StartServer replaces it with
                // a new one.
                server.StopServer();
            }
        }
        #endregion

        #region Controller implementation
        /// <summary>
        /// Registers nothing, so this controller exposes no menu actions or properties.
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        public override string XmlNodeName
        {
            get { return "remoteActionScriptServer"; }
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Flag to prevent a second Dispose
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Destructor for this object.
        /// </summary>
        /// <param name="disposing">If true managed resources will be released</param>
        public override void Dispose(bool disposing)
        {
            // The disposed flag limits StopServer to the first explicit dispose. A finalizer-path
            // call (disposing false) skips it. The base dispose always runs because it is in the
            // finally block.
            try
            {
                //If we are explicitly disposing then destroy the service
                if (!this.disposed && disposing)
                {
                    StopServer();
                    disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
