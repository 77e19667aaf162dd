/*
 * Tracks which fixture handles are claimed by which group handles, and keeps highlights, enabled
 * handles and the fixture selection in step with that mapping. Adding a group records its fixtures
 * in the shared map, highlights the group, disables the grouped fixtures and selects any that are
 * not yet selected. Removing or breaking groups deletes map entries and re-enables those fixtures.
 * The highlight-only methods read the map without changing it, and Reset reapplies the whole
 * visual state from it.
 */
using System.Collections.Generic;
using System.Linq;

using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public class ShapeEditorGroupSelection
    {
        HandleController handles;
        FixtureController fixtures;
        ContextFixtureSelectionEditor selection;
        GroupController groups;
        /// <summary>
        /// Maps each claimed fixture handle to its group handle, so a fixture belongs to at most
        /// one group at a time.
        /// </summary>
        Dictionary<FixtureHandle, GroupHandle> groupselection; 

        /// <summary>
        /// Private, so code outside this class must supply all four collaborators.
        /// </summary>
        ShapeEditorGroupSelection()
        {
        }

        public ShapeEditorGroupSelection(HandleController handles, ContextFixtureSelectionEditor selection, FixtureController fixtures, GroupController groups)
        {
            this.handles = handles;
            this.fixtures = fixtures;
            this.selection = selection;
            this.groups = groups;
            groupselection = new Dictionary<FixtureHandle,GroupHandle>();
        }

        public void AddGroup(GroupHandle handle)
        {
            handles.HighlightHandle(handle);
            var fixtures = this.fixtures.GetFixtureHandles(handle.Info.GroupInfo.FixtureIds);
            foreach (var fixture in fixtures)
            {
                // The indexer overwrites, so a fixture already mapped to another group moves to
                // this one.
                groupselection[fixture] = handle;
            }
            // The enabled set is recomputed from the whole map, so fixtures of earlier groups stay
            // disabled.
            DisableFixtureHandles(groupselection.Keys);
            selection.SelectFixtures(fixtures.Except(selection.AllSelectedFixtures));
        }

        public IEnumerable<FixtureHandle> Fixtures { get { return groupselection.Keys; } }

        public void RemoveGroup(GroupHandle handle)
        {
            handles.ClearHighlight(handle);            
            // ToList is needed because the query reads the dictionary lazily, and removing entries
            // during that enumeration would throw InvalidOperationException.
            var fixtures = GetGroupsFixturehandles(handle).ToList();
            foreach (var fixture in fixtures)
            {
                handles.ClearHighlight(fixture);
                groupselection.Remove(fixture);
            }
            DisableFixtureHandles(groupselection.Keys);
            selection.SelectFixtures(fixtures);
        }

        public void SelectShapeGroupsFromFixtureIds(IEnumerable<int> fixtureIds)
        {
            handles.ClearAllHighlights();
            // Keeps each map entry whose fixture TitanId is among the ids; the query is lazy and
            // runs again for each highlight call below.
            var results = groupselection.Join(fixtureIds, handle => handle.Key.TitanId, fixtureId => fixtureId, (handle, fixtureId) => { return handle;});
            handles.HighlightHandles(results.Select(fixture => fixture.Key));
            handles.HighlightHandles(results.Select(group => group.Value).Distinct());
        }

        public void BreakGroup(IEnumerable<FixtureHandle> fixtureHandles)
        {
            var result = groupselection.Join(fixtureHandles, groupfixturehandles => groupfixturehandles.Key, fixture => fixture,
                ((groupfixturehandle,fixturehandle) => { return groupfixturehandle;}));
            // This widens the match to every entry sharing a group with a matched fixture, so one
            // fixture breaks its whole group: if G owns A and B, passing A removes both.
            result = groupselection.Join(result, y => y.Value, x => x.Value, (groupselect, groupfix) => { return groupselect; });            
            // Materialised before removal, because both joins enumerate the dictionary. An entry
            // can appear more than once, and a repeated Remove on a missing key just returns
            // false.
            foreach (var dictitem in result.ToList())
            {
                handles.ClearHighlight(dictitem.Value);
                groupselection.Remove(dictitem.Key);
            }
            DisableFixtureHandles(groupselection.Keys);
        }

        public void BreakGroup(IEnumerable<int> fixtureIds)
        {
            var fixtureHandles = fixtures.GetFixtureHandles(fixtureIds);
            BreakGroup(fixtureHandles);
        }

        public void SelectShapeGroup(GroupHandle handle)
        {
            handles.ClearAllHighlights();
            handles.HighlightHandle(handle);
            var fixtureids = GetGroupsFixturehandles(handle);
            handles.HighlightHandles(fixtureids);
        }

        public void AddGroupsToHighlight(IEnumerable<int> groupIds)
        {
            foreach (int id in groupIds)
            {
                // Each group goes through AddGroup, so its fixtures are claimed in the map as well
                // as highlighted.
                GroupHandle groupHandle = groups.GetGroupHandle(id);
                AddGroup(groupHandle);
            }            
        }

        public void Reset()
        {
            handles.ClearAllHighlights();
            handles.HighlightHandles(groupselection.Values.Distinct());
            DisableFixtureHandles(groupselection.Keys);
            selection.SelectFixtures(groupselection.Keys.Except(selection.AllSelectedFixtures));
        }

        public void Clear() 
        {
            groupselection.Clear();
            handles.ClearAllHighlights();
            handles.ClearEnabledHandles();
            // The map was emptied first, so this passes an empty sequence.
            selection.SelectFixtures(groupselection.Keys.Except(selection.AllSelectedFixtures));
        }

        void DisableFixtureHandles(IEnumerable<FixtureHandle> fixtureHandles)
        {
            // The enabled handles become all handles from GetAllHandles(true) minus the given
            // fixtures; an empty argument enables all of them.
            handles.SetEnabledHandles(handles.GetAllHandles(true).Except(fixtureHandles));
        }
        
        public IEnumerable<FixtureHandle> GetGroupsFixturehandles(GroupHandle handle)
        {
            return
               groupselection.Where(groupSelect => groupSelect.Value == handle)
                    .Select(fixture => fixture.Key);
        }

        public void Dispose()
        {
            // After this, members that use these fields throw NullReferenceException.
            handles = null;
            fixtures = null;
            groupselection = null;
        }
    }
}
