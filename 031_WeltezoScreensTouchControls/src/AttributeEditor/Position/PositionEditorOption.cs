/*
 * Carries the matched pan control, tilt control and per-fixture ghost groups from
 * PositionModule.MatchControls to CreateViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Position
{
    public class PositionEditorOption : AttributeEditorOption
    {
        public FixtureControlStateInfo Pan { get; set; }
        public FixtureControlStateInfo Tilt { get; set; }
        public IEnumerable<IGrouping<int, FixtureControlStateInfo>> GhostPanTilts { get; set; }
    }
}
