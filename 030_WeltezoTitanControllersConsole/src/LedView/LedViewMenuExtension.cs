/*
 * Collects the LED hardware groups and group renderer descriptions that a menu declares in its
 * XML, and merges them with those of the menus it inherits from. LoadXml fills two dictionaries
 * keyed by id. GetLedGroups and GetLedRenderers then walk the inheritance chain recursively, so a
 * menu sees every inherited entry unless it declares one with the same id. The other menu
 * lifecycle hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus.Language;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.HandleProjections;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class LedViewMenuExtension : IMenuExtension
    {
        #region Members

        public Menu ExtendingMenu
        {
            get
            {
                return extendingMenu;
            }

            protected set
            {
                extendingMenu = value;
            }
        }
        private Menu extendingMenu;


        /// <summary>
        /// These hold only this menu's own entries, keyed by Id. Inherited entries are merged in
        /// when requested and are not stored here.
        /// </summary>
        protected Dictionary<string, HardwareGroup> ledGroups = new Dictionary<string, HardwareGroup>();
        protected Dictionary<string, HardwareRendererDescription> ledRenderers = new Dictionary<string, HardwareRendererDescription>();

        #endregion // Members

        #region Methods

        public LedViewMenuExtension(Menu extendingMenu)
        {
            this.ExtendingMenu = extendingMenu;
        }

        public Weltezo.Menus.Providers.ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }

            set
            {
                this.actionProvider = value;
            }
        }
        private Weltezo.Menus.Providers.ActionProvider actionProvider;

        public void LoadXml(System.Xml.XmlNode node, MenuLanguage language)
        {
            // Reads the leds/ledGroup and leds/groupRenderer children of the node. Dictionary.Add
            // throws ArgumentException if two entries in this menu share an id. Each renderer
            // description is built with the Provider current at this call, so Provider is read
            // here rather than later.
            foreach (System.Xml.XmlNode child in node.SelectNodes("leds/ledGroup"))
            {
                var group = new LedHardwareGroup(child);
                this.ledGroups.Add(group.Id, group);
            }

            foreach (System.Xml.XmlNode child in node.SelectNodes("leds/groupRenderer"))
            {
                var renderer = new HardwareRendererDescription(child, this.Provider, language);
                this.ledRenderers.Add(renderer.Id, renderer);

            }
        }

        public void OnMenuLoaded(System.Xml.XmlNode xml) { }

        public void OnEnteringMenu() { }

        public void OnLeavingMenu() { }

        public void OnItemPageChange(PageChangedEventArgs e) { }


        public Dictionary<string, HardwareGroup> GetLedGroups()
        {
            var mergedGroups = new Dictionary<string, HardwareGroup>();
            this.GetLedGroups(mergedGroups);
            return mergedGroups;
        }

        protected void GetLedGroups(Dictionary<string, HardwareGroup> mergedGroups)
        {
            // Inherited menus are merged first, each through its own extension registered under
            // LedController. This menu's entries are written last, so they replace any inherited
            // entry with the same id. For example, if an inherited menu has groups a and b and
            // this menu redefines a, the result holds the inherited b and this menu's a. Among
            // several inherited menus, a later one overrides an earlier one.
            foreach (IMenu inherited in this.ExtendingMenu.InheritedMenus)
            {
                var extension = (LedViewMenuExtension)inherited.Extensions[typeof(LedController)];
                extension.GetLedGroups(mergedGroups);
            }

            foreach (var group in this.ledGroups.Values)
            {
                mergedGroups[group.Id] = group;
            }

        }

        public Dictionary<string, HardwareRendererDescription> GetLedRenderers()
        {
            var mergedRenderers = new Dictionary<string, HardwareRendererDescription>();
            this.GetLedRenderers(mergedRenderers);
            return mergedRenderers;
        }

        protected void GetLedRenderers(Dictionary<string, HardwareRendererDescription> mergedRenderers)
        {
            // Uses the same merge order as GetLedGroups: inherited renderers first, then this
            // menu's own. The nearest definition of an id therefore wins.
            foreach (IMenu inherited in this.ExtendingMenu.InheritedMenus)
            {
                var extension = (LedViewMenuExtension)inherited.Extensions[typeof(LedController)];
                extension.GetLedRenderers(mergedRenderers);
            }

            foreach (var group in this.ledRenderers.Values)
            {
                mergedRenderers[group.Id] = group;
            }

        }

        #endregion // Methods

        #region Implementation of IMenuExtension

        public void OnBuild(MenuLanguage language)
        {
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
