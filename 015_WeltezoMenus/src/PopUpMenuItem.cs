/*
 * Pop-up menu item whose visibility is kept as its page, named Visible or Hidden, so visibility
 * and page change together.
 */
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    public class PopUpMenuItem : MenuItem
    {
        private VisibilityMode popUpState = VisibilityMode.Hidden;
        public PopUpMenuItem(XmlNode itemXml, string groupId, MenuLanguage language, MenuLibrary Library, PluginManager pluginManager) : base(itemXml, groupId, language, Library, pluginManager)
        {
            // Read after the base constructor has loaded the page; any page other than Visible
            // counts as hidden.
            PopUpState = (Page == "Visible" ? VisibilityMode.Visible : VisibilityMode.Hidden);
        }

        public VisibilityMode PopUpState
        {
            get
            {
                return popUpState;
            }

            set
            {
                if (popUpState != value)
                {
                    popUpState = value;
                    // The page changes only when the state differs, and setting Page can throw
                    // when neither that page nor an Else page exists.
                    Page = (PopUpState == VisibilityMode.Visible ? "Visible" : "Hidden");
                }
            }
        }

        public override ActionParameter ContextProperty
        {
            get {
                ActionParameter param;
                // The local page's option-bound property wins over this item's own context
                // property.
                if (LocalPage.OptionBoundPropertyName != null && TryGetProperty(LocalPage.OptionBoundPropertyName.PropertyId, out param)) {
                    return param;
                }
                return base.ContextProperty;
            }
        }
    }
}
