/*
 * Adds helpers that invert IsFiltered and use it to keep the view models a filter lets through,
 * lazily and in input order.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
    public static class PatchViewFilterExtensions
    {
        public static bool IsNotFiltered(this IPatchViewFilter filter, HandleViewModel model)
        {
            return !filter.IsFiltered(model);
        }
        public static IEnumerable<HandleViewModel> Filter(this IPatchViewFilter filter, IEnumerable<HandleViewModel> models)
        {
            return models.Where(filter.IsNotFiltered);
        }
    }
}
