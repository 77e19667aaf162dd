/*
 * Gives remote panel keys an action name based on the handle they hold. The constructor registers
 * the controller as the "Profiles.Controller" property and as the "Profiles" provider. Two menu
 * actions then look at a handle and return the name of the action to run.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Remote
{
    [MenuProviderAttribute("Profiles")]
    internal class ProfileController : Controller
    {
        private delegate string KeyActionHandler(Handle handle);

        public ProfileController()
        {
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Profiles.Controller", this);
            Provider.RegisterProvider(this, "Profiles");
        }

        protected override void RefreshProperties()
        {
        }

        #region XML Attributes

        public override string XmlNodeName
        {
            get
            {
                return "profileController";
            }
        }

        #endregion
        #region Actions

        [MenuAction("DetermineAction.Empty", typeof(KeyActionHandler), null)]
        public string EmptyKeyAction(Handle handle)
        {
            // A missing handle, or one in an unlisted group, falls through to "Disabled". For
            // example, group "Beams" returns "Beams", but group "Cues" returns "Disabled".
            if (handle != null)
            {
                switch (handle.Group)
                {
                    case "Fixtures":
                    case "Colours":
                    case "Positions":
                    case "Beams":
                    case "Groups":
                    case "Effects":
                    case "Workspaces":
                        return handle.Group;
                }
            }

            return "Disabled";
        }

        [MenuAction("DetermineAction.Fixture", typeof(KeyActionHandler), null)]
        public string FixtureKeyAction(Handle handle)
        {
            // The group is not checked here, so any handle at all maps to "Select".
            if (handle != null)
            {
                return "Select";
            }

            return "Disabled";
        }
        #endregion
    }
}
