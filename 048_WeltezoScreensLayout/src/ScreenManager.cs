/*
 * Keeps a registry of screen-control factories keyed by id and a list of screen views, and
 * connects both to a menu system. Factories registered through AddControl go into a static
 * dictionary, and their ids go into a LayoutMenuPlugin. Setting MenuSystem either installs that
 * plugin in the menu manager or, if one is already there, copies the known ids into it and adopts
 * it along with its root layout library. Each added screen gets the shared factory dictionary and
 * the menu system's primary stack, and is re-pointed at the new stack whenever MenuSystem changes.
 * Disposing the manager disposes every screen it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout
{
    public class ScreenManager<TScreenView, TScreenControl> : IDisposable
        where TScreenView : IScreenView
        where TScreenControl : IScreenControl
    {
        #region Screen Control-Factory Registration
        /// <summary>
        /// Static, so one registry is shared by every manager with the same type arguments; the
        /// ControlFactory property hands out this same instance rather than a copy.
        /// </summary>
        private static Dictionary<String, ScreenControlFactory> controlFactories = new Dictionary<String, ScreenControlFactory>();



        /// <summary>
        /// The id comes from the LayoutControl attribute on TControl, not from the type name; a
        /// type without that attribute makes this throw InvalidOperationException before anything
        /// is registered.
        /// </summary>
        public void AddControl<TControl>(ScreenControlFactory controlFactory)
        {
            LayoutControlAttribute attribute = typeof(TControl).GetCustomAttributes(typeof(LayoutControlAttribute), false).FirstOrDefault() as LayoutControlAttribute;
            if (attribute == null)
            {
                throw new InvalidOperationException(String.Format("The control {0} must define the LayoutControl custom attribute to be added as a screen control.", typeof(TControl).Name));
            }            
            AddControl(attribute.Name, controlFactory);
        }

        public void AddControl(String id, ScreenControlFactory controlFactory)
        {
            // Registering an id again with the same factory instance is accepted and just
            // re-announces the id to the plugin; a different factory under an existing id throws
            // EllaLinException and leaves the first one in place.
            if (!controlFactories.ContainsKey(id) || ((object)controlFactories[id] == (object)controlFactory))
            {
                controlFactories[id] = controlFactory;
                menuSystemPlugin.RegisterKnownControl(id);                
            }
            else
            {
                throw new EllaLinException("Attempt to register two different control factories with the same id: " + id);
            }
        }

        #endregion

        #region Screen Registration and Retreival

        private List<IScreenView> screens;

        private LayoutLibrary layoutLibary;

        protected void AddScreen(String group, int index, IScreenView screen)
        {
            screen.ControlFactory = ScreenManager<TScreenView, TScreenControl>.ControlFactory;
            // MenuSystem must be set before a screen is added, because PrimaryStack is read from
            // it here and a null MenuSystem throws NullReferenceException.
            screen.MenuStack = MenuSystem.PrimaryStack;
            screens.Add(screen);
        }
        
        public virtual void RemoveScreen(String group, int index)
        {
            foreach (IScreenView screen in screens)
            {
                if (screen.ScreenGroup == group && screen.ScreenIndex == index)
                {
                    screen.Dispose();
                    screens.Remove(screen);
                    // Returning right after Remove ends the loop before the enumerator sees the
                    // changed list; only the first screen matching both group and index is
                    // disposed and removed, and no match does nothing.
                    return;
                }
            }
        }

        public TScreenView GetScreen(String group, int index)
        {

            foreach (IScreenView screen in screens)
            {
                if (screen.ScreenGroup == group && screen.ScreenIndex == index)
                {
                    // The stored screen must really be a TScreenView or this cast throws
                    // InvalidCastException; when nothing matches, IndexOutOfRangeException is
                    // thrown rather than a default being returned.
                    return (TScreenView)screen;
                }
            }
            throw new IndexOutOfRangeException("Couldn't locate requested screen");
        }

        public bool ScreenExists(String group, int index)
        {
            return screens.Any(s => s.ScreenGroup == group && s.ScreenIndex == index);
        }

        #endregion

        #region Menu Handling

        public IEnumerable<IScreenView> GetScreens()
        {
            // return a copy
            return new List<IScreenView>(screens);
        }



        private LayoutMenuPlugin menuSystemPlugin;

        private MenuManager menuSystem;

        public MenuManager MenuSystem
        {
            get { return menuSystem; }
            set 
            {
                // Assigning the same manager again is a no-op, so the plugin is not re-registered
                // and the screens are not touched.
                if (menuSystem != value)
                {                    
                    SetMenuSystem(value);
                }
            }
        }

        protected virtual void SetMenuSystem(MenuManager value)
        {
            menuSystem = value;

            if (menuSystem != null)
            {
                IMenuPlugin plugin = menuSystem.PluginManager.GetPlugin(typeof(LayoutMenuPlugin));
                // If the new manager has no layout plugin yet, this manager's own plugin, with
                // every id registered so far, is installed as it is.
                if (plugin == null)
                {
                    menuSystem.PluginManager.RegisterPlugin(menuSystemPlugin);
                }
                else
                {
                    
                    // Otherwise another plugin is already installed: the ids known locally are
                    // copied into it first, then it and its root layout library replace the local
                    // ones, so later AddControl calls reach the shared plugin.
                    foreach (String controlId in menuSystemPlugin.KnownControlIds)
                    {
                        ((LayoutMenuPlugin)plugin).RegisterKnownControl(controlId);
                    }

                    menuSystemPlugin = (LayoutMenuPlugin)plugin;
                    layoutLibary = menuSystemPlugin.RootLayoutLibrary;

                }
            }

            // Also runs when the new manager is null, clearing every screen's MenuStack so the
            // screens stop following the old stack.
            foreach (IScreenView screen in screens)
            {
                screen.MenuStack = menuSystem != null ? menuSystem.PrimaryStack : null;
            }

        }
        #endregion

        #region Screen Visibility        
        public virtual void ShowAll()
        {            
            foreach (IScreenView screen in screens)
            {
                screen.Show();
            }
        }
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// The local library and plugin are linked here so AddControl can record ids before any
        /// menu system exists; SetMenuSystem may later swap both for a plugin that is already
        /// installed.
        /// </summary>
        public ScreenManager()
        {
            screens = new List<IScreenView>();

            layoutLibary = new LayoutLibrary();
            menuSystemPlugin = new LayoutMenuPlugin();
            menuSystemPlugin.RootLayoutLibrary = layoutLibary;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Screens are disposed but left in the list, so GetScreen, GetScreens and ShowAll
                // still return them afterwards.
                foreach (IScreenView screen in screens)
                {
                    screen.Dispose();
                }
            }
        }

        #endregion

        public static Dictionary<string, ScreenControlFactory> ControlFactory
        {
            get { return controlFactories; }          
        }
    }
}
