/*
 * Group view for a row of fader slots: CreateAllViews builds one FaderHandleView per slot, and
 * both property change hooks are overridden to do nothing.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class FaderHandleGroupView : HardwareHandleGroupView
    {
        public FaderHandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage, int startIndex, LedView.HardwareGroup.InputSocket outputRenderSocket)
            : base(controller, group, page, followCurrentPage, startIndex, outputRenderSocket)
        {
        }

        protected override void OnPropertiesChildChanged(Weltezo.Menus.ActionParameterChangedEventArgs e) { }

        protected override void OnPropertiesChanged() { }

        internal override void CreateAllViews(int handlesAcrossWidth)
        {
            FaderHandleView[] newHandleViews = new FaderHandleView[handlesAcrossWidth];

            // Slots are filled from last to first. Slot i gets handle index i + StartIndex, so
            // with StartIndex 10 and width 4 the views cover indexes 10 to 13.
            for (var i = handlesAcrossWidth - 1; i >= 0; i--)
            {
                newHandleViews[i] = new FaderHandleView(this, Page, i + StartIndex, FollowCurrentPage);
            }

            HandleViews = newHandleViews;
        }
    }
}
