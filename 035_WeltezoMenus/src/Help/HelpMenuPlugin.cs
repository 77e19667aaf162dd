/*
 * Launches an external help program, located through a registry key read in the constructor, and
 * tracks whether the current primary menu offers help. OnRegister creates the action provider and
 * waits for FinishedLoading, then subscribes to the primary stack so each menu change recomputes
 * Available. Menu or action XML with a "help" child becomes a HelpMenuExtension. The Open actions
 * read its Topic from the current menu and pass it to the program as a quoted --startUrl argument,
 * falling back to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Weltezo.Menus.Help
{
    [MenuProvider("Help")]
    public class HelpMenuPlugin : IMenuPlugin
    {
        private MenuManager menu;
        private const string RegistryPath = @"SOFTWARE\Weltezo\Manual";
        protected ActionProvider actionProvider;
        private string helpPath = string.Empty;

        [MenuProperty("Available", false)]
        private readonly MenuProperty<bool> available = new MenuProperty<bool>(false);

        public HelpMenuPlugin()
        {
            // The key is opened read-only; if it is absent, HelpPath stays empty and StartHelpApp
            // returns without launching anything.
            RegistryKey helpKey = Registry.LocalMachine.OpenSubKey(RegistryPath, false);
            if (helpKey != null)
            {
                string path = (string)helpKey.GetValue("InstallLocation");
                HelpPath = path + "\\Weltezo Titan Manual.exe";
            }
        }

        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            set
            {
                // Any previous provider is disposed before it is replaced, so assigning twice does
                // not keep both alive.
                if (actionProvider != null)
                    actionProvider.Dispose();
                actionProvider = value;
            }
        }
        

        public void OnRegister(MenuManager menuManager)
        {
            Provider = new ActionProvider();
            this.menu = menuManager;
            // Subscribing to the primary stack is deferred to menu_FinishedLoading rather than
            // done here.
            menu.FinishedLoading += menu_FinishedLoading;
            Provider.RegisterProvider(this);
        }

        void menu_FinishedLoading(object sender, EventArgs e)
        {
            menu.PrimaryStack.MenuChanged += PrimaryStack_MenuChanged;
        }

        void PrimaryStack_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            // Recomputed on every primary-stack change and written through the "Available" menu
            // property.
            Available = IsHelpAvailable(menu.PrimaryStack.CurrentMenu);
        }

        public string HelpPath
        {
            get
            {
                return helpPath;
            }
            protected set
            {
                helpPath = value;
            }
        }

        private bool IsHelpAvailable(IMenu menu)
        {
            // Only the key is checked; Open later reads the value under this type as a
            // HelpMenuExtension.
            return menu.Extensions.ContainsKey(typeof(HelpMenuPlugin));
        }

        public bool Available
        {
            get { return available.Value; }
            set { available.Value = value; }
        }

        

        [MenuAction("OpenRoot", typeof(VoidHandler))]
        public void OpenRoot()
        {
            StartHelpApp();
        }

        private void StartHelpApp(string startUrl = "")
        {
            if (string.IsNullOrEmpty(HelpPath))
                return;
            Process process = new Process();
            process.StartInfo.FileName = HelpPath;
            // With the default empty startUrl no argument is passed, and the program opens its
            // root page.
            if (startUrl != String.Empty)
                process.StartInfo.Arguments = "--startUrl=" + QuoteArgument(startUrl);
            process.Start();
        }

        /// <summary>
        /// Wraps the value in quotes, doubling backslashes only before a quote or at the end. For
        /// example, a\"b becomes "a\\\"b", and c:\dir\ becomes "c:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes before a quote becomes 2n+1 so the quote stays literal;
                // before any other character the run is copied unchanged.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        [MenuAction("Open", typeof(VoidHandler))]
        public void Open()
        {
            Open(menu.PrimaryStack);
        }

        [MenuAction("Stack.Open", typeof(StringHandler))]
        public void StackOpen(string stackId)
        {
            MenuStack stack;
            // An unknown stack id is ignored.
            if (menu.Stacks.TryGetValue(stackId, out stack))
                Open(stack);
        }

        private void Open(MenuStack stack)
        {
            IMenuExtension extension;
            // Falls back to the root page when the current menu has no help extension or its topic
            // is empty.
            if (stack.CurrentMenu.Extensions.TryGetValue(typeof(HelpMenuPlugin), out extension))
            {
                HelpMenuExtension helpExtension = extension as HelpMenuExtension;
                if (!string.IsNullOrEmpty(helpExtension.Topic))
                {
                    OpenTopic(helpExtension.Topic);
                    return;
                }
            }
            OpenRoot();
        }

        [MenuAction("OpenTopic", typeof(StringHandler))]
        public void OpenTopic(string topic)
        {
            StartHelpApp(topic);
        }


        #region IMenuPlugin Members

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {}

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            // Menus use the same loading as actions, so a "help" child is handled alike in both.
            return LoadActionXml(menu, node, language);
        }

        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            // Returns null when the node has no "help" child; otherwise the extension loads from
            // the whole node.
            HelpMenuExtension extension = null;

            if (node.SelectSingleNode("help") != null)
            {
                extension = new HelpMenuExtension();
                extension.LoadXml(node, language);
            }
            return extension;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            // This plugin never blocks a menu from being pushed.
            return true;
        }

        #endregion
    }
}
