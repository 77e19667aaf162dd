/*
 * Keeps one plugin per concrete runtime type and passes menu events on to them: document loading,
 * per-menu and per-action XML loading, caption loading, building and push checks. Plugins are
 * registered first and then create extensions, which are stored by plugin type in each item's
 * extension dictionary. Later build and load notifications go to those extensions instead of the
 * plugins. Every call wraps each plugin or extension on its own, logging an exception and moving
 * on, so one failing plugin does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Menus.Language;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;


namespace Weltezo.Menus
{
    public sealed class PluginManager : IDisposable
    {
        public const String RootNamespace = "Menu.Plugins";

        /// <summary>
        /// Returns the live dictionary, so callers can add or remove entries without
        /// RegisterPlugin's duplicate check or its OnRegister call.
        /// </summary>
        public Dictionary<Type, IMenuPlugin> Plugins
        {
            get { return this.plugins; }
        }

        private Dictionary<Type, IMenuPlugin> plugins = new Dictionary<Type, IMenuPlugin>();

        /// <summary>
        /// Handed to each plugin in OnRegister; a plugin registered before this is set receives
        /// whatever value the field held at that time.
        /// </summary>
        private MenuManager menuManager;

        public MenuManager MenuManager
        {
            get { return this.menuManager; }
            set { this.menuManager = value; }
        }


        /// <summary>
        /// XML loading support
        /// </summary>
        /// <param name="doc">The XML document being loaded</param>
        /// <param name="language">The language info</param>
        public void LoadDocument(XmlDocument doc, MenuLanguage language)
        {
            foreach (IMenuPlugin plugin in this.Plugins.Values)
                try
                {
                    plugin.LoadXmlDocument(doc, language);
                }
                catch (Exception ex)
                {
                    MenuManager.LogException(ex, TraceEventType.Error);
                }
        }

        public IMenuPlugin GetPlugin(Type type)
        {
            IMenuPlugin result;
            this.Plugins.TryGetValue(type, out result);
            return result;
        }

        /// <summary>
        /// A null plugin is ignored. Registering the same instance again does nothing and does not
        /// call OnRegister a second time, while a different instance of an already registered type
        /// throws.
        /// </summary>
        public void RegisterPlugin(IMenuPlugin plugin)
        {
            if (plugin != null)
            {
                if (this.Plugins.ContainsKey(plugin.GetType()))
                {
                    if (this.Plugins[plugin.GetType()] != plugin)
                        throw new ObvolinMenuException("Attempt to register the same type of plugin twice: " + plugin.GetType().ToString());
                }
                else
                {
                    this.Plugins[plugin.GetType()] = plugin;
                    plugin.OnRegister(this.MenuManager);
                }
            }
        }

        /// <summary>
        /// Notifies this instance when a XML control element is loaded.
        /// </summary>
        /// <param name="menu">The menu whose XML is being loaded</param>
        /// <param name="node">The submenu XML element.</param>
        /// <param name="language">The language info</param>
        public Dictionary<Type, IMenuExtension> LoadMenu(Menu menu, XmlNode node, MenuLanguage language)
        {
            // Menus use their own Extensions dictionary, so extensions created here are stored on
            // the menu.
            return LoadAction(menu, node, menu.Extensions, language);
        }

        public Dictionary<Type, IMenuExtension> LoadAction(ActionEventsBase item, XmlNode node, Dictionary<Type, IMenuExtension> menuExtensionDictionary, MenuLanguage language)
        {
            foreach (IMenuPlugin plugin in this.Plugins.Values)
                try
                {
                    IMenuExtension ext;
                    // The key is the plugin's type, so each item holds at most one extension per
                    // plugin. An existing extension reloads from the node, a stored null entry is
                    // skipped, and only a missing key lets the plugin create one.
                    if (menuExtensionDictionary.TryGetValue(plugin.GetType(), out ext))
                    {
                        if (ext != null)
                        {
                            ext.LoadXml(node, language);
                        }
                    }
                    else
                    {
                        // A Menu goes to LoadMenuXml and any other item to LoadActionXml; a null
                        // result leaves no entry, so the plugin is asked again on the next load.
                        IMenuExtension item_ext = item is Menu ? plugin.LoadMenuXml(item as Menu, node, language) : plugin.LoadActionXml(item, node, language);
                        if (item_ext != null)
                        {
                            menuExtensionDictionary[plugin.GetType()] = item_ext;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MenuManager.LogException(ex, TraceEventType.Error);
                }
            // The dictionary that was passed in is returned itself, now filled in.
            return menuExtensionDictionary;
        }

        public void NotifyMenuLoaded(Menu menu, XmlNode xml)
        {
            // Walks the menu's extensions, not the registered plugins, so only plugins that
            // created an extension for this menu are told.
            foreach (IMenuExtension plugin in menu.Extensions.Values)
            {
                try
                {
                    plugin.OnMenuLoaded(xml);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        internal void BuildMenu(Menu menu, MenuLanguage language)
        {
            foreach (IMenuExtension plugin in menu.Extensions.Values)
            {
                try
                {
                    plugin.OnBuild(language);
                }
                catch (Exception ex)
                {
                    MenuManager.LogException(ex, TraceEventType.Error);
                }
            }
        }


        /// <summary>
        /// Notifies this instance when a XML control element is loaded.
        /// </summary>
        /// <param name="menuCaption">The caption whose XML is being loaded</param>
        /// <param name="xml">The caption XML element.</param>
        public void NotifyMenuCaptionLoaded(MenuCaption menuCaption, XmlNode xml)
        {
            foreach (IMenuPlugin plugin in this.Plugins.Values)
                try
                {
                    // Only plugins that also implement IMenuCaptionPlugin take part; the others
                    // are skipped.
                    if (plugin is IMenuCaptionPlugin)
                        ((IMenuCaptionPlugin)plugin).OnMenuCaptionLoaded(menuCaption, xml);
                }
                catch (Exception ex)
                {
                    MenuManager.LogException(ex, TraceEventType.Error);
                }
        }


        internal bool CanPushMenu(MenuStack stack, String menuId)
        {
            // Every plugin is asked even after one refuses, and any refusal wins: with plugins
            // returning true, false and throwing, the result is false, because the throwing plugin
            // is only logged and does not veto.
            bool result = true;

            try
            {
                foreach (IMenuPlugin plugin in this.Plugins.Values)
                    try
                    {
                        if (!plugin.CanPushMenu(stack, menuId))
                            result = false;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
                // A failure outside the per-plugin calls allows the push.
                return true;

            }

            return result;
        }

        public void Dispose()
        {
            foreach (IMenuPlugin plugin in Plugins.Values)
            {
                // The dictionary is not cleared, so the plugins stay registered after disposal.
                IDisposable dispose_plugin = plugin as IDisposable;
                if (dispose_plugin != null)
                    dispose_plugin.Dispose();
            }
        }
    }
}
