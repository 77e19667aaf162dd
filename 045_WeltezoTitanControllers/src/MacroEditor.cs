/*
 * Lists and fires macros for the fixtures in the current selection, through two menu actions.
 * ListOfMacros walks each selected fixture's model info, counts how often each macro id occurs,
 * and turns the counts into menu items. FireMacro hands a chosen id, with every selected fixture
 * id, to the fixture controller. The constructor registers this editor with the provider and then
 * resets, which only runs an empty properties refresh.
 */
namespace Weltezo.Titan.Controllers 
{    

    using Weltezo.Acw.Ai;
	using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;

    using System;
	using System.Collections.Generic;

	using Weltezo.Acw;
	using Weltezo.Acw.Titan;
	using Weltezo.Titan.Controllers.Info;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Editor.Selection;
    
    using Wintellect.PowerCollections;

	[MenuProvider("Fixtures.Macros")]
    public class MacroEditor : ProgrammerEditorItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MacroEditor"/> class.
        /// </summary>
        /// <param name="fixtures">The fixtures.</param>
        /// <param name="selection">The selection.</param>
        public MacroEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection)
            : base(fixtures, selection)
        {
            RegisterInterfaces();
            Reset();
        }

        /// <summary>
        /// Registers the interfaces to the provider.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        [MenuAction("ListOfMacros", typeof(MenuItemsHandler), null, false, MenuAPIVisibility.None)]
        public List<MenuItem> ListOfMacros()
        {
            // Maps each macro id to how many times it appears across the selection; a fixture
            // listing the same id twice counts twice.
            var macroFrequency = new Dictionary<string, int>();

            var menuItems = new List<MenuItem>();

            foreach (var fixture in this.Selection.SelectedFixtures)
            {
                var fixtureInfo = fixture.Info;
                if (fixtureInfo != null)
                {
                    var fixtureModelInfo = fixtureInfo.FixtureModelModeInfo;
                    if (fixtureModelInfo != null)
                    {
                        var acwInfo = fixtureModelInfo.Info;
                        // Fixtures without info, model info or a macro list add nothing, so an
                        // empty selection yields an empty menu.
                        if (acwInfo.Macros != null)
                        {
                            foreach (var macroInformation in acwInfo.Macros)
                            {
                                if (macroFrequency.ContainsKey(macroInformation.Id))
                                {
                                    var frequency = macroFrequency[macroInformation.Id];
                                    macroFrequency[macroInformation.Id] = frequency+1;
                                }
                                else
                                {
                                    macroFrequency[macroInformation.Id] = 1;
                                }
                            }
                        }
                    }
                }
            }
                
            // Items come out in the dictionary's key enumeration order, not in selection order.
            foreach (string nextKey in macroFrequency.Keys)
            {
                // Example: three selected fixtures offering "Strobe" and one offering "Reset" give
                // the labels "Strobe (3)" and "Reset"; the first two constructor arguments stay
                // the bare id either way.
                if (macroFrequency[nextKey] == 1)
                {
                    menuItems.Add(new MenuItem(nextKey, nextKey, nextKey));
                }
                else
                {
                    menuItems.Add(new MenuItem(nextKey, nextKey, nextKey + " (" + macroFrequency[nextKey] + ")"));
                }
            }

            return menuItems;
        }

        [MenuAction("FireMacro", typeof(StringHandler), null, false, MenuAPIVisibility.None)]
        public void FireMacro(String id)
        {
            // The id goes to all selected fixtures at once, with no check here that each fixture's
            // model lists that macro.
            Fixtures.FireMacro(id, Selection.GetSelectedFixtureIds());
        }
	
        /// <summary>
        /// Refreshes the Properties.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }
    }
}
