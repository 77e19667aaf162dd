/*
 * Wraps a Macro with optional per-user state and tracks which ActionParameter is its active
 * binding. ActiveChanged fires when that binding is swapped and when the bound parameter's value
 * changes. A static helper reads a user number, an icon id and, if asked, the macro definition
 * from an older XML layout.
 */
using System;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Macros;
using System.Globalization;
using Weltezo.Menus.Language;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    public class UserMacro
    {
        #region Private Fields

        private readonly Macro item;
        private ActionParameter activeBinding;
        private MacroStateInfo info; // will be null for macro library entries

        #endregion

        public event EventHandler ActiveChanged;

        /// <summary>
        /// Central method for raising the ActiveChanged event.
        /// </summary>
        protected void RaiseActiveChanged()
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = ActiveChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public UserMacro(Macro parent, MacroStateInfo infoItem)
        {
            item = parent;
            info = infoItem;
        }

        public Macro Item { get { return item; } }

        public string MacroId
        {
            get { return Item.Id; }
        }

        public string MacroName
        {
            get { return Item.Name; }
        }
        
        public ActionParameter ActiveBinding
        {
            get
            {
                return activeBinding;
            }
            set
            {
                // Only a different instance rewires. The old binding is unhooked first so a
                // replaced parameter no longer raises ActiveChanged here. The event fires even
                // when the new value is null.
                if (!ReferenceEquals(activeBinding, value))
                {
                    if (activeBinding != null)
                    {
                        activeBinding.ValueChanged -= active_ValueChanged;
                    }
                    activeBinding = value;
                    if (activeBinding != null)
                    {
                        activeBinding.ValueChanged += active_ValueChanged;
                    }
                    RaiseActiveChanged();
                }
            }
        }

        void active_ValueChanged(object sender, EventArgs e)
        {
            RaiseActiveChanged();
        }

        public MacroStateInfo Info
        {
            get { return info; }
        }

        /// <summary>
        /// Is this macro a macro library item?
        /// </summary>
        public bool IsMacroLibrary
        {
            get { return Info == null; }
        }

        public static void LoadOldXml(XmlNode xml, MenuManager menu, bool loadMacro, out int userNumber, out int iconId, out Macro macro)
        {
            #region User number
            // Missing attributes leave 0. TryParse also yields 0 on bad text, so "abc" gives 0.
            userNumber = 0;
            XmlNode userNumberNode = xml.SelectSingleNode("@userNumber");
            if (userNumberNode != null)
            {
                // NumberStyles.Any with invariant culture accepts " 1,000 " as 1000, unlike the
                // icon parse below, which uses the default integer style.
                int.TryParse(userNumberNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out userNumber);
            }
            #endregion

            #region Icon
            iconId = 0;
            XmlNode iconNode = xml.SelectSingleNode("@icon");
            if (iconNode != null)
            {
                int.TryParse(iconNode.Value, out iconId);
            }
            #endregion

            #region Definition
            // A Macro with the menu's PluginManager is returned even when loadMacro is false, so
            // callers get an empty definition, never null.
            macro = new Macro();
            macro.PluginManager = menu.PluginManager;
            if (loadMacro)
            {
                macro.LoadXml(xml, MenuLanguage.Empty);
            }
            #endregion
        }
    }
}
