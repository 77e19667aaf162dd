using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System.Runtime.CompilerServices;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// This is a <see cref="HandleViewModel"/> extension for <see cref="FixtureHandle"/>s and integrates <see cref="FixtureStateInfo"/>.
    /// </summary>
    public class FixtureHandleViewModel : HandleViewModel
    {
        private float intensity;
        private float fixtureOrderNumber = -2;
        private bool editingFixtureOrder;
        private DmxAssignment fixtureAddress;
        private bool showDmxAddress = true;
        private AcwRecordMask? timeGroups;
        private bool isInProgrammer;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureHandleViewModel"/> class.
        /// </summary>
        public FixtureHandleViewModel()
        {
            this.InfoSubscriptionRequired = false;
        }

        /// <summary>
        /// Gets or sets the <see cref="ProgrammerController"/> used to format and output data based on the preview fixture being handled.
        /// </summary>
        public ProgrammerController Programmers
        {
            get;set;
        }

        /// <summary>
        /// Gets the <see cref="FixtureStateInfo"/> currently set as the <see cref="HandleViewModel.Info"/>.
        /// </summary>
        public FixtureStateInfo FixtureInfo
        {
            get
            {
                // This is a hard cast: Info of any other type throws InvalidCastException, while a
                // null Info yields null.
                return (FixtureStateInfo)this.Info;
            }
        }

        /// <summary>
        /// Fires when new fixture state information becomes available.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            // Values are copied only when both the state info and its nested fixture info are
            // present. Otherwise the previous values stay displayed.
            if (this.FixtureInfo != null)
            {
                if (this.FixtureInfo.FixtureInfo != null)
                {
                    this.Intensity = this.FixtureInfo.FixtureInfo.Intensity;
                    // Time groups, order number and editing flag come from the outer state info.
                    // Intensity, programmer membership and address come from the nested fixture
                    // info.
                    this.TimeGroups = this.FixtureInfo.TimeGroups;
                    this.FixtureOrderNumber = this.FixtureInfo.FixtureOrderNumber;
                    this.EditingFixtureOrder = this.FixtureInfo.EditingFixtureOrder;
                    this.IsInProgrammer = this.FixtureInfo.FixtureInfo.IsInContextProgrammer;
                    this.FixtureAddress = this.FixtureInfo.FixtureInfo.DmxAddress;
                }
            }

            // FixtureInfo is announced on every update, even when nothing was copied.
            this.OnPropertyChanged("FixtureInfo");

            // The base handling runs after all fields are set.
            base.OnInfoUpdated();
        }

        /// <summary>
        /// Overrides the parent GetHandleState to include the InProgrammer state.
        /// </summary>
        /// <returns>A <see cref="HandleState"/>.</returns>
        protected override HandleState GetHandleState()
        {
            HandleState handleState = base.GetHandleState();

            // InProgrammer only replaces Normal, so highlight, preview and selection states still
            // take precedence.
            if (handleState == HandleState.Normal && this.IsInProgrammer)
            {
                handleState = HandleState.InProgrammer;
            }

            return handleState;
        }

        /// <summary>
        /// Gets or sets the intensity of the fixture.
        /// </summary>
        public float Intensity
        {
            get
            {
                return this.intensity;
            }
            set
            {
                if (this.intensity != value)
                {
                    this.intensity = value;
                    this.OnPropertyChanged("Intensity");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the order of the fixture. This is generally used for displaying short numbers
        /// that can be used to assign fixtures into.
        /// </summary>
        public float FixtureOrderNumber
        {
            get
            {
                return this.fixtureOrderNumber;
            }
            set
            {
                if (this.fixtureOrderNumber != value)
                {
                    this.fixtureOrderNumber = value;
                    this.OnPropertyChanged("FixtureOrderNumber");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fixture is currently being edited for order.
        /// </summary>
        public bool EditingFixtureOrder
        {
            get { return this.editingFixtureOrder; }
            set
            {
                if (editingFixtureOrder != value)
                {
                    editingFixtureOrder = value;
                    this.OnPropertyChanged("EditingFixtureOrder");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="DmxAssignment"/> for this fixture.
        /// </summary>
        public DmxAssignment FixtureAddress
        {
            get
            {
                return this.fixtureAddress;
            }
            set
            {
                if (this.fixtureAddress != value)
                {
                    this.fixtureAddress = value;
                    this.OnPropertyChanged("FixtureAddress");
                }
            }
        }

        /// <summary>
        /// Gets or sets a combined set of <see cref="AcwRecordMask"/> for the attributes of the fixture.
        /// </summary>
        public AcwRecordMask? TimeGroups
        {
            get
            {
                return this.timeGroups;
            }
            set
            {
                // Because the value is nullable, null and any mask value count as different.
                if (this.timeGroups != value)
                {
                    this.timeGroups = value;
                    this.OnPropertyChanged("TimeGroups");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fixture is in the current programmer.
        /// </summary>
        public bool IsInProgrammer
        {
            get
            {
                return this.isInProgrammer;
            }
            set
            {
                if (this.isInProgrammer != value)
                {
                    this.isInProgrammer = value;
                    // GetHandleState reads this flag, so the handle state is recomputed before the
                    // flag's own change is announced.
                    this.SetHandleState();
                    this.OnPropertyChanged("IsInProgrammer");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the DMX fixture address should be displayed with the preview fixture.
        /// </summary>
        public bool ShowDmxAddress
        {
            get
            {
                return this.showDmxAddress;
            }
            set
            {
                if (this.showDmxAddress != value)
                {
                    this.showDmxAddress = value;
                    this.OnPropertyChanged("ShowDmxAddress");
                }
            }
        }
    }
}
