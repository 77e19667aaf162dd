/*
 * Offers the macros of the currently selected fixtures as menu entries and fires a chosen macro on
 * every selected fixture. ListOfMacros walks each selected fixture's model mode information and
 * counts how many selected fixtures provide each macro id. FireMacro passes the chosen id and the
 * selected fixture ids to the fixture controller. The editor registers itself as a menu provider
 * when constructed.
 */
using System.Collections.Generic;


using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Events;

using Weltezo.Titan.Controllers.Attributes;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Keys;
using Weltezo.Titan.Controllers.Editor.Faders;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Registers;
using Weltezo.Titan.Controllers.StoreProviders;

using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Lists and fires the macros of the currently selected fixtures
    /// </summary>
    [MenuProvider("Fixtures.Macros")]
    public class MacroEditor : ProgrammerEditorItem
    {
        /// <summary>
        /// Registers as a menu provider before Reset so the menu actions are available as soon as
        /// the editor exists.
        /// </summary>
        public MacroEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection)
            : base(fixtures, selection)
        {
            RegisterInterfaces();

            Reset();
        }

        #region IProvider Members

        /// <summary>
        /// Register this menu Provider
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Provides the list of macros based in the curerntly selected fixtures
        /// </summary>
        [MenuAction("ListOfMacros", typeof(MenuItemsHandler))]
        public List<MenuItem> ListOfMacros()
        {
            // Counts, per macro id, how many macro entries the selected fixtures provide; fixtures
            // without state, model mode or a macro list are skipped.
            Dictionary<string, int> totals = new Dictionary<string, int>();
            List<MenuItem> list = new List<MenuItem>();

            foreach (FixtureHandle fixture in Selection.SelectedFixtures)
            {
                FixtureStateInfo info = fixture.Info;
                if (info != null)
                {
                    FixtureModelModeStateInfo modelMode = info.FixtureModelModeInfo;
                    if (modelMode != null)
                    {
                        AcwFixtureModelModeInformation description = modelMode.Info;
                        if (description.Macros != null)
                        {
                            foreach (MacroInformation macro in description.Macros)
                            {
                                if (totals.ContainsKey(macro.Id))
                                    totals[macro.Id]++;
                                else
                                    totals[macro.Id] = 1;
                            }
                        }
                    }
                }
            }

            // A count of 1 shows the bare id; otherwise the count is appended, so an id provided
            // by three selected fixtures is labelled "id (3)".
            foreach (string id in totals.Keys)
            {
                if (totals[id] == 1)
                    list.Add(new MenuItem(id, id, id));
                else
                    list.Add(new MenuItem(id, id, id + " (" + totals[id] + ")"));
            }

            return list;
        }

        /// <summary>
        /// Calls macro base on the macro Id on all the selected fixtures
        /// </summary>
        [MenuAction("FireMacro",typeof(StringHandler))]
        public void FireMacro(string id)
        {
            // Sends the id with every selected fixture id; the controller receives even fixtures
            // that do not list this macro.
            Fixtures.FireMacro(id, Selection.GetSelectedFixtureIds());
        }
        
        #endregion

        #region Helper functions
        /// <summary>
        /// Holds no cached properties, since the macro list is built on each call to ListOfMacros.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Reset the properties
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

        #endregion
    }
}
