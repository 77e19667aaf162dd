/*
 * Holds state for one fixture control: its ids, control information, default values and a function
 * table keyed by int. Replacing ControlInfo with a value that differs under != raises OnUpdated,
 * while the DefaultValues and Functions setters raise nothing. ControlFunctionsChanged fires only
 * through RaiseControlFunctionsChanged, carrying the list the caller passes.
 */
namespace Weltezo.Titan.Controllers.Info
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan;

    public class FixtureControlStateInfo : StateInfo, IControlStateInfo
    {
        private Weltezo.Acw.Titan.FixtureControlInformation controlInfo;
        private Weltezo.Acw.Titan.ControlDefaultValues defaultValues;
        /// <summary>
        /// Created up front, so Functions is non-null unless a subclass replaces it.
        /// FixtureControlController treats an empty table as not yet loaded.
        /// </summary>
        private Dictionary<int, Weltezo.Acw.Titan.FixtureControlFunctionInformation> functions = new Dictionary<int, Weltezo.Acw.Titan.FixtureControlFunctionInformation>();

        public event EventHandler<List<int>> ControlFunctionsChanged;

        public int FixtureId { get; set; }

        public int ControlId { get; set; }

        public Weltezo.Acw.Titan.FixtureControlInformation ControlInfo
        {
            get { return controlInfo; }
            set
            {
                // Assigning a value equal under != to the current one changes nothing and raises
                // no update.
                if (controlInfo != value)
                {
                    this.controlInfo = value;
                    this.OnUpdated();
                }
            }
        }

        public Weltezo.Acw.Titan.ControlDefaultValues DefaultValues
        {
            get { return this.defaultValues; }
            set
            {
                this.defaultValues = value;
            }
        }

        public Dictionary<int, FixtureControlFunctionInformation> Functions
        {
            get { return this.functions; }
            protected set
            {
                if (this.functions != value)
                {
                    this.functions = value;
                }
            }
        }

        /// <summary>
        /// Passes the caller's list straight to subscribers, with this item as sender, and does
        /// nothing when there are no subscribers.
        /// </summary>
        public void RaiseControlFunctionsChanged(List<int> visibleFunctions)
        {
            if (this.ControlFunctionsChanged != null)
            {
                this.ControlFunctionsChanged(this, visibleFunctions);
            }
        }

    }
}
