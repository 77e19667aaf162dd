using System;
using System.Collections.Generic;

using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Fixture control state
    /// </summary>
    public class FixtureControlStateInfo : StateInfo, IControlStateInfo
    {
        #region Control Info

        /// <summary>
        /// Control info
        /// </summary>
        private FixtureControlInformation controlInfo;

        /// <summary>
        /// Gets/sets the fixture id.
        /// </summary>
        /// <value>The fixture id.</value>
        /// <remarks>Combination of fixture id and control id is the case sensitive key.</remarks>
        public int FixtureId { get; set; }

        /// <summary>
        /// Gets/sets the control id.
        /// </summary>
        /// <value>The control id.</value>
        /// <remarks>Combination of fixture id and control id is the case sensitive key.</remarks>
        public int ControlId { get; set; }

        /// <summary>
        /// Gets the Control information
        /// </summary>
        /// <value></value>
        public Acw.Titan.FixtureControlInformation ControlInfo
        {
            get { return this.controlInfo; }
            set 
            {
                // Updated is raised only when the value changes, so assigning the current instance
                // again stays silent.
                if ( this.controlInfo != value )
                {
                    this.controlInfo = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Control default values
        /// </summary>
        private ControlDefaultValues defaultValues;

        /// <summary>
        /// Gets/sets the control default values
        /// </summary>
        /// <value></value>
        public Acw.Titan.ControlDefaultValues DefaultValues
        {
            get { return this.defaultValues; }
            set
            {
                // Unlike ControlInfo, this setter raises no Updated, so listeners are not told
                // when defaults change.
                this.defaultValues = value;
            }
        }

        /// <summary>
        /// A map of functions
        /// </summary>
        private Dictionary<int, FixtureControlFunctionInformation> functions = new Dictionary<int, FixtureControlFunctionInformation>();

        /// <summary>
        /// Gets the map of control functions.
        /// </summary>
        /// <value>The control functions map.</value>
        public Dictionary<int, FixtureControlFunctionInformation> Functions
        {
            get
            {
                return functions;
            }

            // Only derived classes can replace the map. Other callers can still add and remove
            // entries through the dictionary the getter returns.
            protected set
            {
                if (functions != value)
                {
                    this.functions = value;
                }
            }
        }

        /// <summary>
        /// To be called by the control when its visible function list changes
        /// </summary>
        public void RaiseControlFunctionsChanged(List <int> visibleFunctions)
        {
            // Handlers receive the caller's list instance itself, so later changes to that list
            // are visible to them.
            if (this.ControlFunctionsChanged != null)
            {
                ControlFunctionsChanged(this, visibleFunctions);
            }
        }

        /// <summary>
        /// Raised when our control's functions change
        /// </summary>
        public event EventHandler<List <int>> ControlFunctionsChanged;
        #endregion
    }
}
