/*
 * Keeps a list of screen views that are looked up by group and index. It also keeps a
 * control-factory registry shared by every manager with the same type arguments, plus a layout
 * menu plugin with its layout library. Registering a control stores its factory under an id and
 * announces that id to the plugin. Attaching a menu system either installs this manager's own
 * plugin, or merges its known ids into a LayoutMenuPlugin already there and adopts that one. It
 * then points every screen at the menu system's primary stack. Screens added later receive the
 * shared factories and that stack, and disposing the manager disposes every screen.
 */
using Weltezo.Menus;
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// Provides management of layout based screens.
    /// </summary>
    public class ScreenManager<TScreenView, TScreenControl>: IDisposable
        where TScreenView : IScreenView
        where TScreenControl : IScreenControl
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so all managers with the same
        /// TScreenView and TScreenControl share this registry.
        /// </summary>
        private static Dictionary<string, ScreenControlFactory> controlFactories = new Dictionary<string, ScreenControlFactory>();

        private List<IScreenView> screens;
        private LayoutLibrary layoutLibary;
        private LayoutMenuPlugin menuSystemPlugin;
        private MenuManager menuSystem;

        /// <summary>
        /// Creates an instance of a screen manager.
        /// </summary>
        public ScreenManager()
        {
            screens = new List<IScreenView>();
            layoutLibary = new LayoutLibrary();
            menuSystemPlugin = new LayoutMenuPlugin();
            // Until a menu system is attached, this private plugin and library pair is what the
            // manager works with.
            menuSystemPlugin.RootLayoutLibrary = layoutLibary;
        }

        /// <summary>
        /// Registers a screen control type.
        /// </summary>
        /// <typeparam name="TControl">The type of control. Important: The control factory must produce instances of this type.</typeparam>
        /// <param name="controlFactory">The factory for the control.</param>
        /// <remarks>Note that control factories are identified based on the registered type's layout control attribute id.</remarks>
        public void AddControl<TControl>(ScreenControlFactory controlFactory)
        {
            // Looks only at attributes declared directly on TControl, because inherited ones are
            // excluded by the false argument.
            var layoutControlAttribute  = (((MemberInfo)typeof(TControl)).GetCustomAttributes(typeof(LayoutControlAttribute), false).FirstOrDefault() as LayoutControlAttribute);

            if (layoutControlAttribute == null)
            {
                throw new InvalidOperationException(string.Format("The control {0} must define the LayoutControl custom attribute to be added as a screen control.", ((MemberInfo)typeof(TControl)).Name));
            }

            AddControl(layoutControlAttribute.Name, controlFactory);
        }

        /// <summary>
        /// Registers a screen control type.
        /// </summary>
        /// <param name="id">The unique id of the control.</param>
        /// <param name="controlFactory">The factory for the control.</param>
        public void AddControl(string id, ScreenControlFactory controlFactory)
        {
            // Registering the same factory again under an id is allowed and repeats the plugin
            // registration. A different factory for an id that is already taken throws, even when
            // it was registered by another manager of the same type.
            if (!controlFactories.ContainsKey(id) || controlFactories[id]==controlFactory)
            {
                ScreenManager<TScreenView, TScreenControl>.controlFactories[id] = controlFactory;
                menuSystemPlugin.RegisterKnownControl(id);
            }
            else
            {
                throw new EllaLinException("Attempt to register two different control factories with the same id: " + id);
            }
        }

        protected void AddScreen(string group,int index, IScreenView screen)
        {
            // MenuSystem must be set before a screen is added, because its primary stack is read
            // here.
            screen.ControlFactory = ScreenManager<TScreenView, TScreenControl>.ControlFactory;
            screen.MenuStack = MenuSystem.PrimaryStack;
            screens.Add(screen);
        }


        /// <summary>
        /// Removes only the first matching screen, after disposing it. Breaking right after Remove
        /// matters because continuing the foreach over a modified list would throw. If no screen
        /// matches, nothing happens.
        /// </summary>
        public virtual void RemoveScreen(string group, int index)
        {
            foreach (var screen in screens)
            {
                if (screen.ScreenGroup == group && screen.ScreenIndex == index)
                {
                    screen.Dispose();
                    this.screens.Remove(screen);
                    break;
                }
            }
        }


        /// <summary>
        /// Returns the first screen with the given group and index, cast to TScreenView. Use
        /// ScreenExists first to avoid the exception when no screen matches.
        /// </summary>
        public TScreenView GetScreen(string group, int index)
        {
            foreach (var screen in screens)
            {
                if (screen.ScreenGroup == group && screen.ScreenIndex == index)
                {
                    return (TScreenView)screen;
                }
            }
            throw new IndexOutOfRangeException("Couldn't locate requested screen");
        }


        public bool ScreenExists(string group, int index)
        {
            return screens.Any(s => s.ScreenGroup == group && s.ScreenIndex == index);
        }

        public IEnumerable<IScreenView> GetScreens()
        {
            // Returns a copy, so callers can enumerate it while screens are added or removed.
            return new List<IScreenView>(this.screens);
        }

        /// <summary>
        /// The menu system this manager is related to.
        /// </summary>
        public MenuManager MenuSystem
        {
            get { return menuSystem; }
            set
            {
                // Assigning the current menu system again does nothing, so the plugin is not
                // registered twice.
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
                var m = menuSystem.PluginManager.GetPlugin(typeof(LayoutMenuPlugin));
                if (m == null)
                {
                    // No layout plugin is present yet, so this manager's own plugin and library
                    // become the ones the menu system uses.
                    menuSystem.PluginManager.RegisterPlugin(this.menuSystemPlugin);
                }
                else
                {
                    // Another layout plugin is already installed. The ids this manager registered
                    // are copied into it before this manager switches to that plugin and its
                    // library.
                    foreach (var k in menuSystemPlugin.KnownControlIds)
                    {
                        ((LayoutMenuPlugin)m).RegisterKnownControl(k);
                    }

                    menuSystemPlugin = (LayoutMenuPlugin)m;
                    layoutLibary = menuSystemPlugin.RootLayoutLibrary;
                }

            }
            // Runs even when the new menu system is null, in which case the screens are given no
            // menu stack.
            foreach (IScreenView s in screens)
            {
                s.MenuStack = menuSystem != null ? menuSystem.PrimaryStack : null;
            }
        }

        public virtual void ShowAll()
        {
            foreach (var screen in screens)
            {
                screen.Show();
            }
        }

        /// <summary>
        /// Returns the map of control factories.
        /// </summary>
        public static Dictionary<string, ScreenControlFactory> ControlFactory
        {
            get
            {
                // Exposes the shared static dictionary itself, so changes made through it affect
                // every manager of this type.
                return ScreenManager<TScreenView, TScreenControl>.controlFactories;
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Screens are disposed only when called through Dispose(). The list itself is left as
            // it is.
            if (disposing)
            {
                foreach (var screen in screens)
                {
                    screen.Dispose();
                }
            }
        }
    }
}
