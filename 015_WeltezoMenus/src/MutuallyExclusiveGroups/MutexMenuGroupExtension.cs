using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.MutuallyExclusiveGroups
{
    /// <summary>
    /// Provides a set of extension methods for the <see cref="MutexMenuGroupPlugin"/> behavior.
    /// </summary>
    static class MutexMenuGroupExtension
    {

        /// <summary>
        /// Returns the Mutex ID that a menu has declared.
        /// </summary>
        /// <param name="menu"><see cref="IMenu"/> whose ID is queried</param>
        /// <returns>The declared ID as a string.  If no id is declared, then String.Empty.</returns>
        public static string MutexGroupId(this IMenu menu)
        {
            // Throws if the menu has no extension for this plugin, because the dictionary indexer
            // is used rather than TryGetValue.
            return (menu.Extensions[typeof(MutexMenuGroupPlugin)] as MutexGroupMenuExtension).MutexGroupId;
        }

        /// <summary>
        /// Identifies whether or not the menu defined ( as opposed to inheriting) the mutex ID.
        /// </summary>
        /// <param name="menu"><see cref="IMenu"/> whose ID is queried</param>
        /// <returns>True if the ID is defined at the root of the inheritance graph, otherwise false.</returns>
        public static bool IsRootMutexGroupId(this IMenu menu)
        {
            // Reads the flag set at construction: true only when the menu's own XML declared the
            // ID.
            return (menu.Extensions[typeof(MutexMenuGroupPlugin)] as MutexGroupMenuExtension).IsRoot;
        }


        /// <summary>
        /// Retrieves an <see cref="IMenu"/> from a menu library with the given menuId
        /// </summary>
        /// <param name="stack">The <see cref="MenuStack"/> whose library is being accessed.</param>
        /// <param name="menuId">The ID of the menu to retrieve.</param>
        /// <returns>
        /// A menu that matches the argument ID, or null if no menu matching the ID was found.
        /// </returns>
        public static IMenu GetMenu(this MenuStack stack, string menuId)
        {
            // The cast selects the read-only TryGetValue, so an unknown ID returns null instead of
            // throwing.
            if (((IReadOnlyDictionary<string, IMenu>)stack.Library).TryGetValue(menuId, out IMenu menu))
            {
                return menu;
            }
            return null;
        }

        /// <summary>
        /// Gets a mutex group ID (if any) declared by a menu whose ID is declared.
        /// </summary>
        /// <param name="stack">The <see cref="MenuStack"/> whose library is being accessed.</param>
        /// <param name="menuId">The ID of the menu to retrieve.</param>
        /// <returns>A declared mutex group ID.  Returns String.Empty if no menu matching the ID was found.</returns>
        public static string GetMutexGroupId(this MenuStack stack, string menuId)
        {
            var menu = stack.GetMenu(menuId);
            if (menu != null)
            {
                return menu.MutexGroupId();
            }
            // An unknown menu reads the same as a menu with no group.
            return string.Empty;
        }
    }
}
