/*
 * Indexes screen layout areas by id in four multi-valued dictionaries (layouts, rows, columns,
 * regions) and answers best-match lookups by id, screen group and screen index. Adding an area
 * walks its contents recursively. Sets are flattened into their member areas, regions go to the
 * regions index, and nested areas are added in turn, so one AddLayout call registers a whole tree.
 * FindSection returns a single visible match. FindReferencesAndDefinition looks for a definition
 * and pushes every non-definition match it passes onto a stack the caller supplies. When the
 * id-based pass finds nothing, both lookups retry once with a null id over the whole dictionary.
 */
namespace Weltezo.Screens.Layout
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Menus;
    using Weltezo.Menus.Debugger;
    using Weltezo.Menus.Extension;
    using Weltezo.Menus.Language;
    using Weltezo.Menus.Debugger.Issues;
    using Weltezo.Menus.Debugger.Location;
    using System.Xml.Schema;

    using Wintellect.PowerCollections;
    using Weltezo.Menus.Providers;
    using Weltezo.Menus.Events;

    public class LayoutLibrary
    {
        #region Private Variables

        /// <summary>
        /// The true argument lets one key hold several values, so several areas can share an id,
        /// for example a reference and a definition, or variants bound to different screen groups.
        /// </summary>
        MultiDictionary<string, ScreenLayoutArea> layouts = new MultiDictionary<string, ScreenLayoutArea>(true);
        MultiDictionary<string, ScreenLayoutArea> rows = new MultiDictionary<string, ScreenLayoutArea>(true);
        MultiDictionary<string, ScreenLayoutArea> columns = new MultiDictionary<string, ScreenLayoutArea>(true);
        MultiDictionary<string, ScreenLayoutArea> regions = new MultiDictionary<string, ScreenLayoutArea>(true);

        #endregion

        #region LayoutLibrary Methods

        public System.Collections.Generic.ICollection<ScreenLayoutArea> Layouts
        {
            // Values flattens the areas stored under every key into one collection.
            get { return layouts.Values; }
        }

        public System.Collections.Generic.ICollection<ScreenLayoutArea> Rows
        {
            get { return rows.Values; }
        }

        public System.Collections.Generic.ICollection<ScreenLayoutArea> Columns
        {
            get { return columns.Values; }
        }

        public System.Collections.Generic.ICollection<ScreenLayoutArea> Regions
        {
            get { return regions.Values; }
        }

        /// <summary>
        /// Builds a new list on each read, in the order layouts, rows, columns, regions, so
        /// changing the returned list does not change the library.
        /// </summary>
        public System.Collections.Generic.ICollection<ScreenLayoutArea> Areas
        {
            get
            {
                List<ScreenLayoutArea> areas = new List<ScreenLayoutArea>();

                areas.AddRange(Layouts);
                areas.AddRange(Rows);
                areas.AddRange(Columns);
                areas.AddRange(Regions);

                return areas;
            }
        } 

        public void AddLayout(ScreenLayout layout)
        {
            AddArea(layout);
        }

        public void AddRegion(ScreenLayoutRegion region)
        {
            // Regions are sections rather than top-level areas, so they go through AddSection,
            // where the region branch stores them without walking their contents.
            AddSection(region);
        }

        public void AddRow(ScreenLayoutRow row)
        {
            AddArea(row);
        }

        public void AddColumn(ScreenLayoutColumn column)
        {
            AddArea(column);
        }

        /// <summary>
        /// Column is tested before row. An area that is none of the three kinds is not indexed
        /// itself, but its contents are still walked and registered.
        /// </summary>
        private void AddArea(ScreenLayoutArea area)
        {
            if (area is ScreenLayout)
            {
                layouts.Add(area.Id, area as ScreenLayout);
            }
            else if (area is ScreenLayoutColumn)
            {
                columns.Add(area.Id, area as ScreenLayoutColumn);
            }
            else if (area is ScreenLayoutRow)
            {
                rows.Add(area.Id, area as ScreenLayoutRow); 
            }

            // Recursion through AddSection means areas nested at any depth, including those inside
            // sets, end up in the indexes.
            foreach (ScreenLayoutSection section in area.GetAllContents())
            {
                AddSection(section);
            }
        }

        /// <summary>
        /// Order matters here: the region test comes before the general area test, so a region is
        /// stored in the regions index and never reaches AddArea.
        /// </summary>
        private void AddSection(ScreenLayoutSection section)
        {
            if (section is ScreenLayoutSet)
            {
                ScreenLayoutSet set = section as ScreenLayoutSet;
                foreach (ScreenLayoutArea areaInSet in set.Areas)
                {
                    AddArea(areaInSet);
                }
            }
            else if (section is ScreenLayoutRegion)
            {
                regions.Add(section.Id, section as ScreenLayoutRegion);
            }
            else if (section is ScreenLayoutArea)
            {
                AddArea(section as ScreenLayoutArea);
            }
        }

        /// <summary>
        /// The id is looked up only among layouts; the cast yields null when nothing matches.
        /// </summary>
        public ScreenLayout FindLayout(string id, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
        {
            return FindSection(id, screenGroup, screenIndex, skipDefinitions, skipReferences, layouts) as ScreenLayout;
        }

        /// <summary>
        /// Only the reference's runtime type, which picks the dictionary, and its Id are used. A
        /// section of any other type returns null.
        /// </summary>
        public ScreenLayoutSection FindSection(ScreenLayoutSection reference, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
        {
            if (reference is ScreenLayout)
            {
                return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, layouts);
            }
            else if (reference is ScreenLayoutRow)
            {
                return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, rows);
            }
            else if (reference is ScreenLayoutColumn)
            {
                return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, columns);
            }
            else if (reference is ScreenLayoutRegion)
            {
                return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, regions);
            }

            return null;
        }

        /// <summary>
        /// Match priority runs as follows: an area whose group and index both equal the request is
        /// returned at once. Otherwise an area in the same group with index -1 is chosen. Failing
        /// that, an area with this id bound to no group (null) and index -1 is chosen. Failing
        /// that, the search is repeated with a null id. For example, with id "main", group "A" and
        /// index 2, where X (group A, index -1) and Y (group null, index -1) are both stored under
        /// "main", X becomes anyScreen, Y becomes exactMatch, and X is returned.
        /// </summary>
        private ScreenLayoutSection FindSection(String id, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences, MultiDictionary<string, ScreenLayoutArea> dictionary)
        {
            #region Find all the layouts that match the id and group and index

            ICollection<ScreenLayoutArea> layoutSet;

            // Found the layout based on ref or layout ScreenIndex is useless it should be based on name
            if (id != null && dictionary.ContainsKey(id))
            {
                // Restricts the scan to the areas registered under this id. An unknown id or a
                // null id falls through to scanning every area.
                layoutSet = dictionary[id];
            }
            else
            {
                layoutSet = dictionary.Values;
            }

            ScreenLayoutSection exactMatch = null;
            ScreenLayoutSection anyScreen = null;

            //Go through the entire list to find the one that is the best match
            foreach (ScreenLayoutArea area in layoutSet)
            {
                // Ignore it if not visible
                if (!area.Visible)
                {
                    continue;
                }

                // Ignore it if we are skipping all references and it isn't a definition
                if (skipReferences && !area.Definition)
                {
                    continue;
                }

                // Test for skipping over definitions but only if it is a definition
                if (skipDefinitions && area.Definition)
                {
                    continue;
                }

                // An area qualifies for group matching if it has no user id, if its id equals the
                // one requested, or if references are allowed at all. The group comparison uses
                // ==, so a null screenGroup matches only areas whose group is null.
                if (!area.HasUserId || id == area.Id || !skipReferences)
                {
                    if (area.ScreenGroup == screenGroup)
                    {
                        if (area.ScreenIndex == screenIndex)
                        {
                            return area;
                        }

                        if (area.ScreenIndex == -1)
                        {
                            // If several group-wide areas qualify, the last one scanned wins.
                            anyScreen = area;
                        }
                    }
                }

                // Only an area with exactly this id that is unbound to both group and index can
                // become exactMatch. As with anyScreen, the last one scanned wins.
                if (id != area.Id || area.ScreenGroup != null || area.ScreenIndex != -1)
                {
                    continue;
                }

                exactMatch = area;
            }

            // Return the screen group match for any screen index if there is one
            if (anyScreen != null)
            {
                return anyScreen;
            }

            // Otherwise return the area with this id that is not bound to a screen group or index
            if (exactMatch != null)
            {
                return exactMatch;
            }

            // If we are looking for an id or wanting an areas definition and we didn't find it with an id then we should try looking for AnyScreen definition
            if (id != null)
            {
                // The retry passes a null id, which cannot trigger another retry, so the recursion
                // is at most one level deep.
                return FindSection(null, screenGroup, screenIndex, skipDefinitions, skipReferences, dictionary);
            }
            #endregion

            // Return we cannot find a registered 
            return null;
        }


        /// <summary>
        /// Dispatches on the reference's type in the same way as FindSection. The caller's stack
        /// accumulates the references found along the way.
        /// </summary>
        public ScreenLayoutSection FindReferencesAndDefinition(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
        {
            if (reference is ScreenLayout)
            {
                return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, layouts);
            }
            else if (reference is ScreenLayoutRow)
            {
                return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, rows);
            }
            else if (reference is ScreenLayoutColumn)
            {
                return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, columns);
            }
            else if (reference is ScreenLayoutRegion)
            {
                return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, regions);
            }

            return null;
        }

        /// <summary>
        /// Unlike FindSection, this method has no skip flags. A reference that matches group and
        /// index exactly is pushed and the scan continues, while a definition that matches exactly
        /// is returned immediately. References pushed before a definition is found stay on the
        /// stack.
        /// </summary>
        private ScreenLayoutSection FindReferencesAndDefinition(String id, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references, MultiDictionary<string, ScreenLayoutArea> dictionary)
        {
            #region Find all the layouts that match the id and group and index

            ICollection<ScreenLayoutArea> layoutSet;

            // Found the layout based on ref or layout ScreenIndex is useless it should be based on name
            if (id != null && dictionary.ContainsKey(id))
            {
                layoutSet = dictionary[id];
            }
            else
            {
                layoutSet = dictionary.Values;
            }

            ScreenLayoutSection filteredAreaFromScreenGroup = null;
            ScreenLayoutSection onlyNamedArea = null;

            //Go through the entire list to find the one that is the best match
            foreach (ScreenLayoutArea area in layoutSet)
            {
                // Ignore it if not visible
                if (!area.Visible)
                {
                    continue;
                }

                // An area qualifies for group matching if it has no user id, if its id equals the
                // one requested, or if it is not a definition.
                if (!area.HasUserId || id == area.Id || !area.Definition)
                {
                    if (area.ScreenGroup == screenGroup)
                    {
                        if (area.ScreenIndex == screenIndex)
                        {
                            if (area.Definition)
                            {
                                return area;
                            }

                            references.Push(area);
                        }
                        else if (area.ScreenIndex == -1)
                        {
                            filteredAreaFromScreenGroup = area;
                        }
                    }
                }

                if (id != area.Id || area.ScreenGroup != null || area.ScreenIndex != -1)
                {
                    continue;
                }

                onlyNamedArea = area;
            }

            // Only one fallback is used: a group-wide area takes precedence over an unbound named
            // area. If the chosen fallback is a reference, it is pushed, and the null-id retry
            // below still runs to look for a definition.
            if (filteredAreaFromScreenGroup != null)
            {
                if (filteredAreaFromScreenGroup.Definition)
                {
                    return filteredAreaFromScreenGroup;
                }
                else
                {
                    references.Push(filteredAreaFromScreenGroup);
                }
            }             
            else if (onlyNamedArea != null)
            {
                if (onlyNamedArea.Definition)
                {
                    return onlyNamedArea;
                }
                else
                {
                    references.Push(onlyNamedArea);
                }
            }            

            // If we are looking for an id or wanting an areas definition and we didn't find it with an id then we should try looking for AnyScreen definition
            if (id != null)
            {
                return FindReferencesAndDefinition(null, screenGroup, screenIndex, references, dictionary);
            }
            #endregion

            // Return we cannot find a registered 
            return null;
        }

        # endregion
    }
}
