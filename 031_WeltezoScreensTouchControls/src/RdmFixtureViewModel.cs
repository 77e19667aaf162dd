/*
 * View model for an RDM fixture. On each info update it copies manufacturer, model, mode,
 * footprint, address, patch inclusion, conflict and personality state from the RdmStateInfo into
 * properties. Each property raises a change notification only when its value actually changes.
 * PatchInclude also writes back into the info object.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan.RDM;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Rdm;

namespace Weltezo.Screens.Touch.Controls
{
    public class RdmFixtureViewModel : HandleViewModel
    {
        private string manufacturer = string.Empty;
        private string model = string.Empty;
        private string mode = string.Empty;
        private DmxAssignment dmxAddress = DmxAssignment.Zero;

        /// <summary>
        /// The base update runs first. The setters then notify only for the fields that differ from
        /// the previous update.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            Manufacturer = Info.RdmInfo.Manufacturer;
            Model = Info.RdmInfo.Model;
            Mode = Info.RdmInfo.ModeName;
            ChannelCount = Info.RdmInfo.DmxFootprint;            
            DmxAddress = Info.RdmInfo.DmxAddress;
            PatchInclude = Info.IncludeInPatch;
            DmxAddressConflict = Info.DmxAddressConflict;
            HasPersonality = Info.HasPersonality;
        }

        /// <summary>
        /// Hides the base Info with the RDM type; the cast throws if the base info is of another
        /// type.
        /// </summary>
        public new RdmStateInfo Info => (RdmStateInfo)base.Info;

        /// <summary>
        /// Read live from the current info, not cached.
        /// </summary>
        public AcwUId TitanId => Info.RdmInfo.Id;

        private bool hasPersonality;

        public bool HasPersonality
        {
            get { return hasPersonality;}
            set
            {
                if (value != hasPersonality)
                {
                    hasPersonality = value;
                    OnPropertyChanged(nameof(HasPersonality));
                }
            }
        }

        private bool patchInclude;

        public bool PatchInclude
        {
            get => patchInclude;
            set
            {
                if (patchInclude != value)
                {
                    // Writes both the field and Info.IncludeInPatch. When OnInfoUpdated later
                    // copies the same value back, the equal check skips a second notification.
                    patchInclude = Info.IncludeInPatch = value;
                    OnPropertyChanged(nameof(PatchInclude));
                }
            }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            protected set
            {
                // Compares through the getter, which returns the same field.
                if (Manufacturer != value)
                {
                    manufacturer = value;
                    OnPropertyChanged(nameof(Manufacturer));
                }
            }
        }

        public string Model
        {
            get { return model; }
            set
            {
                if (model != value)
                {
                    model = value;
                    OnPropertyChanged(nameof(Model));
                }
            }
        }

        public string Mode
        {
            get { return mode; }
            set
            {
                if (mode != value)
                {
                    mode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        private int channelCount;

        public int ChannelCount
        {
            get { return channelCount; }
            set
            {
                if (channelCount != value)
                {
                    channelCount = value;
                    OnPropertyChanged(nameof(ChannelCount));
                }
            }
        }

        public DmxAssignment DmxAddress
        {
            get { return dmxAddress; }
            // Set only from within the type hierarchy, here on each info update.
            protected set
            {
                if (dmxAddress != value)
                {
                    dmxAddress = value;
                    OnPropertyChanged(nameof(DmxAddress));
                }
            }
        }

        private bool dmxAddressConflict;

        public bool DmxAddressConflict
        {
            get => dmxAddressConflict;
            protected set
            {
                if (dmxAddressConflict != value)
                {
                    dmxAddressConflict = value;
                    OnPropertyChanged(nameof(DmxAddressConflict));
                }
            }
        }
    }
}
