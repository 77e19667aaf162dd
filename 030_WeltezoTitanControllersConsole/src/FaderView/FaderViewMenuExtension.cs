using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders;
using Weltezo.Menus.Language;

namespace Weltezo.Titan.Controllers.Console.FaderView
{
    /// <summary>
    /// Holds the fader groups and group renderers a menu declares in its "faders" element, and
    /// merges them with those of the menus it inherits from.
    /// </summary>
    public class FaderViewMenuExtension : IMenuExtension
    {
        #region Constructor
        public FaderViewMenuExtension(Menu extendingMenu)
        {
            ExtendingMenu = extendingMenu;
        }
        #endregion

        #region Properties
        /// <summary>
        /// <see cref="ExtendingMenu"/>
        /// </summary>
        private Menu extendingMenu;

        /// <summary>
        /// The menu that is using this extension.
        /// </summary>
        public Menu ExtendingMenu
        {
            get { return extendingMenu; }
            protected set { extendingMenu = value; }
        }

        /// <summary>
        /// <see cref="Provider"/>
        /// </summary>
        private ActionProvider actionProvider;

        /// <summary>
        /// The Action provider for this menu.
        /// </summary>
        public ActionProvider Provider
        {
            get { return actionProvider; }
            set { actionProvider = value; }
        }
        #endregion

        /// <summary>
        /// A collection of hardware groups that belong to this menu.
        /// <see cref="GetFaderGroups" />
        /// </summary>
        protected Dictionary<string, HardwareGroup> faderGroups = new Dictionary<string, HardwareGroup>();

        /// <summary>
        /// A Collection of Renderers which hold how information should be displayed to the user.
        /// <see cref="GetFaderRenderers"/>
        /// </summary>
        protected Dictionary<string, HardwareRendererDescription> faderRenderers = new Dictionary<string, HardwareRendererDescription>();

        /// <summary>
        /// Add all the Handle Groups and Renderers to the extension.
        /// </summary>
        /// <param name="node">The xml node from the menu.</param>
        /// <param name="language">The language provider.</param>
        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            // Provider must be set before this runs, since each renderer description is built with
            // it. Ids must be unique within this menu, because Dictionary.Add throws on a repeated
            // id; loading the same node twice also throws.
            foreach (XmlNode n in node.SelectNodes("faders/faderGroup"))
            {
                HardwareGroup p = new FaderHardwareGroup(n);
                faderGroups.Add(p.Id, p);
            }

            foreach (XmlNode n in node.SelectNodes("faders/groupRenderer"))
            {
                HardwareRendererDescription r = new HardwareRendererDescription(n, Provider, language);
                faderRenderers.Add(r.Id, r);
            }
        }

        #region IMenuExtension methods
        /// <summary>
        /// Called when the menu is loaded.
        /// </summary>
        /// <param name="xml">A reference to the xml menu description.</param>
        public void OnMenuLoaded(XmlNode xml)
        {
        }

        /// <summary>
        /// Called when the menu is shown.
        /// </summary>
        public void OnEnteringMenu()
        {
        }

        /// <summary>
        /// Called when the menu is about to be closed.
        /// Provides an opportunity to save the current state of the menu.
        /// </summary>
        public void OnLeavingMenu()
        {
        }

        /// <summary>
        /// Called when the ItemPage of the menu is changed.
        /// </summary>
        /// <param name="e">Event arguments</param>
        public void OnItemPageChange(PageChangedEventArgs e)
        {
        }

        public void OnBuild(MenuLanguage language)
        {
        }
        #endregion

        /// <summary>
        /// Gets a collection of all the HandleGroups local to this menu. Aggregates
        /// the HandleGroups of any inherited menus.
        /// </summary>
        /// <returns>A collection which contains all the <see cref="HardwareGroup"/>s available to this menu.</returns>
        public Dictionary<string, HardwareGroup> GetFaderGroups()
        {
            Dictionary<string, HardwareGroup> mergedGroups = new Dictionary<string, HardwareGroup>();
            GetFaderGroups(mergedGroups);
            return mergedGroups;
        }

        /// <summary>
        /// Fills mergedGroups depth first. Inherited menus are walked before local groups are
        /// written, so a local group replaces an inherited one with the same id, and a later
        /// inherited menu replaces an earlier one. Each inherited menu must carry this extension
        /// under the FaderController key.
        /// </summary>
        protected void GetFaderGroups(Dictionary<string, HardwareGroup> mergedGroups)
        {
            foreach (var menu in ExtendingMenu.InheritedMenus)
            {
                ((FaderViewMenuExtension)menu.Extensions[typeof(FaderController)]).GetFaderGroups(mergedGroups);
            }

            foreach (var group in faderGroups.Values )
            {
                // Indexer assignment rather than Add, so an overriding id never throws.
                mergedGroups[group.Id] = group;
            }
        }

        /// <summary>
        /// Gets a collection of all the renderers local to this menu. Aggregates
        /// the renderers of any inherited menus.
        /// </summary>
        /// <returns>A collection which contains all the <see cref="HardwareRendererDescription"/>s available to this menu.</returns>
        public Dictionary<string, HardwareRendererDescription> GetFaderRenderers()
        {
            Dictionary<string, HardwareRendererDescription> mergedRenderers = new Dictionary<string, HardwareRendererDescription>();
            GetFaderRenderers(mergedRenderers);
            return mergedRenderers;
        }

        /// <summary>
        /// Same merge order as GetFaderGroups: inherited renderers come first, then local ones
        /// overwrite by id.
        /// </summary>
        protected void GetFaderRenderers(Dictionary<string, HardwareRendererDescription> mergedRenderers)
        {
            foreach (var menu in ExtendingMenu.InheritedMenus)
            {
                ((FaderViewMenuExtension)menu.Extensions[typeof(FaderController)]).GetFaderRenderers(mergedRenderers);
            }

            foreach (var renderer in faderRenderers.Values)
            {
                mergedRenderers[renderer.Id] = renderer;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
