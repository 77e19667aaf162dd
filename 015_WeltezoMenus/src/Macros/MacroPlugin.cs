/*
 * Owns the macros of a menu, keyed by id, loads them from the macro elements of a menu document
 * and exposes running them as menu actions. OnRegister hands this instance to the menu's executor
 * so the attributed run methods become callable from scripts. Macros added through Add run in the
 * plugin's executor. Macros loaded from XML get no context executor and so use the global one.
 * Dispose shuts down the playback queue shared by all macros.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Language;

namespace Weltezo.Menus.Macros
{
    public class MacroPlugin : IMenuPlugin, IDisposable
    {
        public static string PluginId { get { return "Weltezo.Menus.Macros"; } }

        private MenuManager menu;

        private ScriptExecutor macroExecutor;
        private PluginManager pluginManager;

        /// <summary>
        /// Add and LoadXmlDocument both use Dictionary.Add, so a duplicate id throws
        /// ArgumentException.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Macro> macros = new System.Collections.Generic.Dictionary<string, Macro>();
        public System.Collections.Generic.Dictionary<string, Macro> Macros
        {
            get { return this.macros; }
        }

        public MacroPlugin(ScriptExecutor executor, PluginManager pluginManager)
        {
            this.macroExecutor = executor;
            this.pluginManager = pluginManager;
        }

        public void Add(Macro macro)
        {
            //Set the executor used for running this macro.
            //This is since an instance of Papervision will need a different executor
            //scope when running as opposed to the Menu.
            macro.ContextExecutor = macroExecutor;
            this.Macros.Add(macro.Id, macro);
        }

        public bool Exists(Macro macro)
        {
            return this.Macros.ContainsKey(macro.Id);
        }

        /// <summary>
        /// Unknown ids are ignored; a macro that is found is disposed before it is removed.
        /// </summary>
        public void Delete(string id)
        {
            Macro m;
            if (this.Macros.TryGetValue(id, out m))
            {
                m.Dispose();
                this.Macros.Remove(id);
            }
        }

        /// <summary>
        /// Runs the main sequence synchronously on the caller's thread and returns false when a
        /// script error abandoned it; an unknown id throws.
        /// </summary>
        [MenuAction("Macros.Run", null, false, MenuAPIVisibility.Included)]
        public bool RunMacro(string macroId)
        {
            Macro macro;
            if (this.Macros.TryGetValue(macroId, out macro))
            {
                return macro.Run();
            }
            throw new ObvolinMenuErrorReportException(string.Format("A macro with the id '{0}' could not be found.", macroId));
        }

        /// <summary>
        /// Starts the main sequence through the playback queue; off the queue thread it is posted
        /// there rather than run by this call.
        /// </summary>
        [MenuAction("Macros.BeginRun", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        public void BeginRunMacro(string macroId)
        {
            BeginRunMacro(macroId, MacroSection.Sequence);
        }

        public void BeginRunMacro(string macroId, MacroSection section, params ActionParameter[] localVariables)
        {
            Macro macro;
            if (this.Macros.TryGetValue(macroId, out macro))
            {
                macro.BeginRun(section, localVariables);
            }
            else
            {
                throw new ObvolinMenuErrorReportException(string.Format("A macro with the id '{0}' could not be found.", macroId));
            }
        }

        /// <summary>
        /// Posts times repetitions of the main sequence through the playback queue.
        /// </summary>
        public void LoopMacro(string macroId, int times)
        {
            Macro macro;
            if (this.Macros.TryGetValue(macroId, out macro))
            {
                macro.BeginRun(times);
            }
            else
            {
                throw new ObvolinMenuErrorReportException(string.Format("A macro with the id '{0}' could not be found.", macroId));
            }
        }

        #region IMenuPlugin Members
        public void OnRegister(MenuManager menuManager)
        {
            this.menu = menuManager;
            // Registers this object's MenuAction methods with the menu's executor.
            this.menu.Executor.RegisterActions(this);
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
            // Only macro elements directly under the weltezo.menus root are read; the plugin
            // manager is set before LoadXml so extensions can load.
            foreach (XmlNode node in xmlDoc.SelectNodes("/weltezo.menus/macro"))
            {
                Macro macro = new Macro();
                macro.PluginManager = this.pluginManager;
                macro.LoadXml(node, language);
                this.macros.Add(macro.Id, macro);
            }
        }

        /// <summary>
        /// Macros contribute no menu or action extensions and no schema.
        /// </summary>
        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        #region IMenuPlugin Members
        /// <summary>
        /// Macros never block a menu push.
        /// </summary>
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Disposes the queue shared by every Macro, not only the macros held by this plugin.
        /// </summary>
        public void Dispose()
        {
            Macro.Shutdown();
        }
    }
}
