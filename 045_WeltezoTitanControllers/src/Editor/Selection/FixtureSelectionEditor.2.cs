/*
 * Fixture selection editor with no behaviour of its own: it passes its constructor arguments to
 * SelectionEditorBase and is listed under several menu provider names, so each of those menus gets
 * the base selection editing.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Managers;
using Weltezo.Titan.Controllers;
using Weltezo.Titan;


namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// The class provides a selection editor for fixtures.
    /// </summary>
	[MenuProvider("PatchSelection")]
	[MenuProvider("Programmer.OnOff.Selection")]
	[MenuProvider("PatchSelection")]
	[MenuProvider("GroupEditSelection")]
	[MenuProvider("GroupOrderSelection")]
	[MenuProvider("ShapeFixtureOrder")]
	[MenuProvider("Programmer.Include.Selection")]
	[MenuProvider("AlignSelection")]
	[MenuProvider("Bob")]
	[MenuProvider("KeyFrameShapeFixtureSelection")]
	[MenuProvider("PlaybackFixtureOrderStep")]
	public class FixtureSelectionEditor : SelectionEditorBase
	{
		public FixtureSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history)
			 : base (rootNamespace, handles, fixtures, history)
		{
		}
    }
}
