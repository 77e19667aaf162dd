/*
 * Orders MenuItem objects for sorting by the mode fixed at construction: caption text or context
 * property display name, ascending or descending; any other mode falls back to the items' own
 * CompareTo.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Menus
{
    public class MenuItemComparer : IComparer<MenuItem>
    {
        MenuSort sortMode;

        public MenuItemComparer(MenuSort sortMode)
        {
            this.sortMode = sortMode;
        }

        public int Compare(MenuItem x, MenuItem y)
        {
            switch (sortMode)
            {
                case MenuSort.CaptionAscending:
                    return x.Caption.CaptionText.CompareTo(y.Caption.CaptionText);
                case MenuSort.CaptionDescending:
                    // Negating the ascending result reverses the order, so captions "a" and "b"
                    // give -1 when ascending and 1 when descending.
                    return -x.Caption.CaptionText.CompareTo(y.Caption.CaptionText);
                case MenuSort.ContextPropertyAscending:
                    return x.ContextPropertyDisplayName.CompareTo(y.ContextPropertyDisplayName);
                case MenuSort.ContextPropertyDescending:
                    return -x.ContextPropertyDisplayName.CompareTo(y.ContextPropertyDisplayName);
                default:
                    return x.CompareTo(y);
            }
        }
    }
}
