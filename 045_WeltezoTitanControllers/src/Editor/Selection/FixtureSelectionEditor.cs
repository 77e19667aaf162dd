using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// Exposes the shared selection editor under each listed menu namespace. All behaviour comes
    /// from SelectionEditorBase, and the constructor passes its arguments through unchanged.
    /// </summary>
    [MenuProvider("PatchSelection")]
    [MenuProvider("AlignSelection")]
    [MenuProvider("GroupOrderSelection")]
    [MenuProvider("PlaybackFixtureOrderStep")]
    [MenuProvider("KeyFrameShapeFixtureSelection")]
    [MenuProvider("ShapeFixtureOrder")]
    [MenuProvider("GroupEditSelection")]
    [MenuProvider("Programmer.Include.Selection")]
    [MenuProvider("Programmer.OnOff.Selection")]
    [MenuProvider("PatchSelection")]
    [MenuProvider("Bob")]
    public class FixtureSelectionEditor : SelectionEditorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureSelectionEditor"/> class.
        /// </summary>
        /// <param name="rootNamespace">The root namespace for sub-classing selection editors.</param>
        /// <param name="handles">The handle controller instance.</param>
        /// <param name="fixtures">Controller containing all fixtures within the show.</param>
        /// <param name="history">Controller responsible for recording undo commands.</param>
        public FixtureSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history) : base(rootNamespace, handles, fixtures, history)
        {
        }
    }
}
