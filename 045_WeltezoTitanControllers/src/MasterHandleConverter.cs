/*
 * Shows a MasterHandle by its HandleLocation, or "None" for null or any value that is not a
 * MasterHandle. Converting back is not supported.
 */
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    public class MasterHandleConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            var master = value as MasterHandle;
            if (master == null) {
                return "None";
            }
            // string.Format uses the location's own text, and gives empty text when HandleLocation
            // is null.
            return string.Format("{0}", master.HandleLocation);
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            throw new System.NotSupportedException();
        }
    }
}
