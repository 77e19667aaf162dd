/*
 * A handle pane that keeps a list of target stack regions from its layout properties and passes
 * the list along with the input parameters it injects.
 */
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("workspace")]
    public class WorkspacePane : HandlePane
    {
        static WorkspacePane()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WorkspacePane),
                new FrameworkPropertyMetadata(typeof(WorkspacePane)));
        }

        public IEnumerable<string> TargetStackRegions { get; set; }


        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyId == "TargetStackRegions")
            {
                // The new value is read with as string, so a value of another type arrives as null
                // before it is split into the region list.
                this.TargetStackRegions = ActionParameter.SplitStringList(e.NewValue as string, true);
            }
        }
        protected override ActionParameter[] GetInjectInputParameters()
        {
            var targetStackRegionsParameter = new ActionParameter("targetStackRegions", this.TargetStackRegions);

            // The regions go out under the lowercase name targetStackRegions, after the base
            // parameters. Cast and ToArray turn the sequence back into the array this override
            // returns.
            var allParameters = base.GetInjectInputParameters().Append(targetStackRegionsParameter);
            return allParameters.Cast<ActionParameter>().ToArray();
        }
    }
}
