/*
 * Turns a FixtureStateInfo row into the text of one data grid cell. The binding's converter
 * parameter picks the control for the column, and the VisibleBehaviour property picks which
 * attribute of that control's ControlInfo is shown. Unset or inactive attributes show "-", and
 * anything that cannot be resolved shows an empty string. Conversion goes one way only, and
 * ConvertBack gives null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// This is a Value Converter to use with the data grid cells.
    /// It is needed to allow behaviours to create the required
    /// string to display
    /// </summary>
    public class AttributeBehaviourCellConverter : IValueConverter
    {
        /// <summary>
        /// Shared by every cell bound through this converter instance, so changing it switches the
        /// attribute shown in all columns at once; cells show the new text only when their bindings
        /// are evaluated again.
        /// </summary>
        private AttributeBehaviours visibleBehaviour;
        /// <summary>
        /// Gets or sets the visibile behaviour.
        /// </summary>
        /// <value>The visible behaviour.</value>
        public AttributeBehaviours VisibleBehaviour
        {
            get { return this.visibleBehaviour; }
            set { this.visibleBehaviour = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // parameter should be the control id for that column.
            string returnValue = string.Empty;
            if (value is FixtureStateInfo fixtureStateInfo)
            {
                // The parameter must be a boxed int, since unboxing null or a value of another
                // type throws. A value that is not a FixtureStateInfo, or a control id missing
                // from its ControlMap, leaves the result empty.
                if (fixtureStateInfo.ControlMap.TryGetValue((int)parameter, 
                    out FixtureControlStateInfo controlInfo))
                {
                    // A behaviour with no case here also leaves the result empty.
                    switch (this.VisibleBehaviour)
                    {
                        case AttributeBehaviours.Curve:
                            returnValue = controlInfo.ControlInfo.Curve;
                            if (String.IsNullOrEmpty(returnValue))
                                returnValue = "-";
                            break;
                        case AttributeBehaviours.UpperLimit:
                            // Negative limits show "-"; zero and above are rounded to two decimal
                            // places, so 0.4567 becomes "0.46", formatted with the current thread
                            // culture rather than the culture argument.
                            if (controlInfo.ControlInfo.UpperLimit >= 0)
                                returnValue = Math.Round((double)controlInfo.ControlInfo.UpperLimit, 2).ToString();
                            else
                                returnValue = "-";
                            break;
                        case AttributeBehaviours.LowerLimit:
                            if (controlInfo.ControlInfo.LowerLimit >= 0)
                                returnValue = Math.Round((double)controlInfo.ControlInfo.LowerLimit, 2).ToString();
                            else
                                returnValue = "-";
                            break;
                        case AttributeBehaviours.Invert:
                            if (controlInfo.ControlInfo.Inverted)
                                returnValue = "On";
                            else
                                returnValue = "-";
                            break;
                        case AttributeBehaviours.Offset:
                            // Unlike the limits, only an offset of exactly zero shows "-", so a
                            // negative offset such as -1.234 displays as "-1.23".
                            if (controlInfo.ControlInfo.Offset != 0)
                                returnValue = Math.Round((double)controlInfo.ControlInfo.Offset, 2).ToString();
                            else
                                returnValue = "-";
                            break;
                        case AttributeBehaviours.Freeze:
                            if (controlInfo.ControlInfo.Frozen)
                                returnValue = "On";
                            else
                                returnValue = "-";
                            break;
                    }
                }
            }

            // A null result is turned into an empty string, so the cell never receives null.
            if (!String.IsNullOrEmpty(returnValue))
                return returnValue;
            else
                return string.Empty;
        }

        /// <summary>
        /// No reverse conversion exists; null is returned for any input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
