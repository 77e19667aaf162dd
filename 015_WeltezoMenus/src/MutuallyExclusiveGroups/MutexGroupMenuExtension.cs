using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Language;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Menus.MutuallyExclusiveGroups
{
    /// <summary>
    /// Loads and manages mutex menu groups.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The <c>MutexGroupMenuExtension</c> allows, provides persistent storage for and manages mutually exclusive menu groups ('mutex groups').  
    /// That is, a set of menus that cannot coexist in the same stack.
    /// </para>
    /// <para>
    /// Mutex groups may define their ID in three ways:
    /// <list type="number">
    /// <item>via a <c>mutexGroup</c> element under the top level <see cref="XmlSchema.MenusSchema.MenusTag"/></item>
    /// <item>via the <c>mutexGroup</c> attribute on an <see cref="XmlSchema.MenuSchema.MenuTag"/></item>
    /// <item>by inheriting the mutexGroupId from a menu that inherits another menu</item>
    /// </list>
    /// </para>
    /// <para>
    /// The <c>.MutexGroupId</c> property is how the plugin retrieves the class-defined mutex ID.
    /// </para>
    /// </remarks>
    internal class MutexGroupMenuExtension : IMenuExtension
    {
        /// <summary>
        /// Starts as the ID declared on this menu and is replaced in OnBuild by any ID inherited
        /// from an ancestor menu.
        /// </summary>
        private string mutexGroupId;
        private readonly IMenu menu;
        private readonly MutexMenuGroupPlugin daddy;
        private readonly bool isRoot;

        private bool IsBuilt = false;

        internal MutexGroupMenuExtension(string id, IMenu menuParam, MutexMenuGroupPlugin theDaddy)
        {
            mutexGroupId = id;
            menu = menuParam;
            daddy = theDaddy;
            if (string.IsNullOrEmpty(id))
            {
                isRoot = false;
            }
            else
            {
                // A non-empty ID passed at construction means this menu declared the group itself
                // rather than inheriting it.
                isRoot = true;
            }
        }

        /// <summary>
        /// The class-defined mutex ID.  Must exist.
        /// </summary>
        internal string MutexGroupId
        {
            get
            {
                return mutexGroupId;
            }
        }

        /// <summary>
        /// Identifies whether or not this menu group was declared at the root of the inheritance tree.
        /// </summary>
        internal bool IsRoot
        {
            get
            { return isRoot; }
        }

        public void LoadXml(XmlNode node, MenuLanguage language) { }
        public void OnMenuLoaded(XmlNode node) { }
        public void OnEnteringMenu() { }
        public void OnLeavingMenu() { }
        public void OnItemPageChange(PageChangedEventArgs e) { }

        /// <summary>
        /// Walks the whole inheritance graph, not just direct parents, so an ID declared several
        /// levels up still propagates. Distinct stops a menu reached by two paths from being
        /// counted twice.
        /// </summary>
        IEnumerable<IMenu> GetAllInheritedMenus(IMenu menu)
        {
            return menu.InheritedMenus.SelectMany(m => GetAllInheritedMenus(m))
                .Concat(menu.InheritedMenus).Distinct();
        }

        /// <summary>
        /// Invokved when a menu is constructed post-inheritance to propagate mutexGroup IDs inherited from superclass menus.  Validates mutex plugin declaration.
        /// </summary>
        /// <param name="language">Language library.</param>
        /// <remarks>
        /// <para>
        /// Also stores this menu's mutexGroupId (if any) in the menu object for access by the <see cref="MutexMenuGroupPlugin"/> stack validation.
        /// </para>
        /// </remarks>
        /// <exception cref="ObvolinMenuException">When a menu has a mutexGroup ID that has not been defined via a mutexGroup tag or by the <see cref="IMenuPlugin.OnRegister(MenuManager)"/> method. That is, anything not in <see cref="MutexMenuGroupPlugin.DefinedGroups"/>.</exception>
        public void OnBuild(MenuLanguage language)
        {
            // Guards against repeated builds; the inherited ID only needs resolving once per menu.
            if (!IsBuilt)
            {
                var inheritedMenus = GetAllInheritedMenus(menu);
                string inheritedId = string.Empty;
                try
                {
                    // SingleOrDefault throws when ancestors declare two or more different IDs. It
                    // yields null when none do, which the IsNullOrEmpty check below treats as no
                    // inherited ID.
                    inheritedId = inheritedMenus.Where(m => !string.IsNullOrEmpty(m.MutexGroupId())).Select(m => m.MutexGroupId()).Distinct().SingleOrDefault();
                }

                catch (InvalidOperationException e)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(new InvalidOperationException("Attempted to build a menu that contained multiple mutexGroup ID definitions in its inheritance tree." +
                        "  Menus may only have one mutex group ID.  Assigning this menu to empty string - no mutex ID.", e), TraceEventType.Error);
                    inheritedId = string.Empty;
                }
                
                try
                {
                    // The result is discarded; this call only detects more than one ancestor
                    // declaring a root ID, which makes SingleOrDefault throw.
                    inheritedMenus.SingleOrDefault(m => m.IsRootMutexGroupId());
                }
                catch (InvalidOperationException e)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(new InvalidOperationException("Attempted to build a menu that inherited multiple menus defining a root mutexGroup ID.  This can cause unwanted menu load/exit event firing patterns - ensure your menu only has one inheritance tree of mutexGroup ID. Please see exception data for a list of menus with Mutex IDs.",
                        e)
                    { Data = {
                        ["MutexMenus"] = inheritedMenus.Where(m => m.IsRootMutexGroupId()).Select(m => m.ToString()).ToList()
                    } }, TraceEventType.Error);
                    inheritedId = string.Empty;
                }
                

                if (!string.IsNullOrEmpty(inheritedId))
                {
                    // A declared ID that differs from the inherited one is logged, and the
                    // inherited ID wins.
                    if (!string.IsNullOrEmpty(mutexGroupId) && mutexGroupId != inheritedId)
                    {
                        try
                        {
                            mutexGroupId = inheritedId; //Set this anyway to make the plugin resolution process easier.  Override if element declared ID is unknown.
                            throw new InvalidOperationException("Attempted to set a mutex group ID on a child element that did not match the ID inherited by the child.  Menus may only have one mutex group ID - assigning menu to inherited ID.");
                        }
                        catch (InvalidOperationException e)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                    }

                    // With no inherited ID, the menu keeps its own declared ID, or empty if it
                    // declared none.
                    mutexGroupId = inheritedId; //Set this anyway to make the plugin resolution process easier.
                }

                //Confirm that an ID has been declared at this point - whether through inheritance, or declaration by MenuTag or MenusTag.  Confirm the declared ID was registered by the Mutex plugin if appropriate.

                if (!string.IsNullOrEmpty(mutexGroupId) && !daddy.DefinedGroups.Contains(MutexGroupId))
                {
                    // An empty ID skips this check, so menus outside any group always build.
                    throw new ObvolinMenuException("Attempted to build a menu with a mutexGroup ID that was not previously declared or registered with the MutexMenuGroupPlugin class.");
                }

                // Set only after validation, so a menu that threw here is still unbuilt and will
                // be validated again on the next build.
                IsBuilt = true;
            }

        }

        public void Dispose() { }
    }
}
