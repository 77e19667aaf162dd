/*
 * Holds the display state of a fixture mapped into a patch slot. SyncData copies a
 * FixtureInformation's legend, user number and DMX address, plus a caller-supplied model string,
 * into bindable properties, each of which raises OnPropertyChanged. Clearing the mapping, through
 * SyncData(null) or RemoveMappedFixture, goes through the MappedFixture setter, which resets every
 * other property to its empty or parked value. The legend getter falls back to the type text while
 * a fixture is mapped and its legend is empty.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus.Triggers;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Touch.Controls
{
    public class MappingFixtureViewModel : Weltezo.Screens.Touch.ViewModels.FixtureGenericPatchViewModel
    {
        #region Member variables

        /// <summary>
        /// Null while no fixture is mapped; the setter below uses the change to null to drive the
        /// reset of every derived field.
        /// </summary>
        FixtureInformation mappedFixture;
        string mappedFixtureType;
        string mappedFixtureLegend;
        AcwUserNumber mappedFixtureUserNumber;
        public DmxAssignment mappedFixtureDmxAddress;
        bool isFixtureMapped;

        #endregion

        #region Constructors

        public MappingFixtureViewModel()
        {
           
        }

        #endregion

        #region Properties

        public FixtureInformation MappedFixture
        {
            get { return mappedFixture; }
            // Private, so mapping changes go through SyncData or RemoveMappedFixture. The reset
            // runs only when the value actually changes to null, so assigning null while already
            // null resets nothing. Assigning a fixture leaves the other properties for SyncData to
            // fill.
            private set
            {
                if (mappedFixture != value)
                {
                    mappedFixture = value;

                    if(mappedFixture == null)
                    {
                        this.IsFixtureMapped = false;
                        this.MappedFixtureType = string.Empty;
                        this.MappedFixtureLegend = string.Empty;
                        this.MappedFixtureUserNumber = AcwUserNumber.Empty;
                        this.MappedFixtureDmxAddress = DmxAssignment.Parked;
                    }
                }
            }
        }

        public string MappedFixtureType
        {
            get { return mappedFixtureType; }
            set
            {
                mappedFixtureType = value;

                OnPropertyChanged("MappedFixtureType");
            }
        }

        public string MappedFixtureLegend
        {
            get
            {
                // Example: mapped with legend "" and type "Spot" gives "Spot". A null legend is
                // returned unchanged, because the check is against string.Empty. When unmapped,
                // the stored value is returned, which is empty after a reset.
                if (this.IsFixtureMapped && mappedFixtureLegend == string.Empty)
                {
                    return this.MappedFixtureType;
                }
                else
                {
                    return mappedFixtureLegend;
                }
            }

            set
            {
                mappedFixtureLegend = value;

                OnPropertyChanged("MappedFixtureLegend");
            }
        }

        public AcwUserNumber MappedFixtureUserNumber
        {
            get { return mappedFixtureUserNumber; }
            set
            {
                mappedFixtureUserNumber = value;

                OnPropertyChanged("MappedFixtureUserNumber");
            }
        }

        public DmxAssignment MappedFixtureDmxAddress
        {
            get { return mappedFixtureDmxAddress; }
            set
            {
                this.mappedFixtureDmxAddress = value;

                OnPropertyChanged("MappedFixtureDmxAddress");
            }
        }

        public bool IsFixtureMapped
        {
            get { return isFixtureMapped; }
            set
            {
                // Raises a notification only on a real change, so repeated SyncData calls with the
                // same state do not re-notify this flag.
                if (isFixtureMapped != value)
                {
                    isFixtureMapped = value;

                    OnPropertyChanged("IsFixtureMapped");
                }
            }
        }

        #endregion

        /// <summary>
        /// A null info clears the mapping through the MappedFixture setter. Otherwise
        /// IsFixtureMapped and the type are set before the legend, so a binding that reads
        /// MappedFixtureLegend on its change notification already sees the conditions its fallback
        /// depends on.
        /// </summary>
        internal void SyncData(FixtureInformation info, string model)
        {
            if (info != null)
            {
                this.MappedFixture = info;
                this.IsFixtureMapped = true;
                this.MappedFixtureType = model;
                this.MappedFixtureLegend = info.Legend;
                this.MappedFixtureUserNumber = info.UserNumber;
                this.MappedFixtureDmxAddress = info.DmxAddress;
            }
            else
            {
                this.MappedFixture = null;
            }
        }

        /// <summary>
        /// Has the same effect as SyncData(null).
        /// </summary>
        internal void RemoveMappedFixture()
        {
            MappedFixture = null;
        }
    }
}
