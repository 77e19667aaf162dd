/*
 * Turns a handle's fixture state into a patch row's address, mode and model name. FillPatch
 * rereads them whenever the handle's info updates or the parked-address switch changes, and each
 * setter raises its notice only when the value differs.
 */
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// A fixture's handle as a row of the patch screens: its address, type and mode. A parked
    /// fixture shows its address only while ShowingParkedAddress is set.
    /// </summary>
    public class FixtureGenericPatchViewModel : HandleViewModel
    {
        private DmxAssignment dmxAddress;
        private string fixtureMode = string.Empty;
        private string fixtureName = string.Empty;
        private bool parkedModel;
        private bool showingParkedAddress;

        /// <summary>
        /// This is null when the handle's info is of another state type, and FillPatch then clears
        /// the row.
        /// </summary>
        public FixtureStateInfo FixtureInfo => Info as FixtureStateInfo;

        public FixtureStateInfo Fixture => FixtureInfo;

        public virtual DmxAssignment DmxAddress
        {
            get { return dmxAddress; }
            set
            {
                if (dmxAddress != value)
                {
                    dmxAddress = value;
                    OnPropertyChanged(nameof(DmxAddress));
                }
            }
        }

        public string FixtureMode
        {
            get { return fixtureMode; }
            set
            {
                if (fixtureMode != value)
                {
                    fixtureMode = value;
                    OnPropertyChanged(nameof(FixtureMode));
                }
            }
        }

        public string FixtureName
        {
            get { return fixtureName; }
            set
            {
                if (fixtureName != value)
                {
                    fixtureName = value;
                    OnPropertyChanged(nameof(FixtureName));
                }
            }
        }

        public bool ParkedModel
        {
            get { return parkedModel; }
            set
            {
                if (parkedModel != value)
                {
                    parkedModel = value;
                    OnPropertyChanged(nameof(ParkedModel));
                }
            }
        }

        public bool ShowingParkedAddress
        {
            get { return showingParkedAddress; }
            set
            {
                if (showingParkedAddress != value)
                {
                    showingParkedAddress = value;
                    OnPropertyChanged(nameof(ShowingParkedAddress));
                    // The address is recomputed at once, so switching this on a parked fixture
                    // shows or hides its address without waiting for an info update.
                    FillPatch();
                }
            }
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();
            FillPatch();
        }

        private void FillPatch()
        {
            var info = FixtureInfo;
            // With no fixture state or no fixture record, the row is reset to its empty values, so
            // a handle that loses its fixture doesn't keep the last one's address.
            if (info?.FixtureInfo == null)
            {
                DmxAddress = null;
                ParkedModel = false;
                FixtureMode = string.Empty;
                FixtureName = string.Empty;
                return;
            }

            // ParkedModel is set before the address because the next line reads it.
            ParkedModel = info.FixtureInfo.Parked;
            // For example, a parked fixture with ShowingParkedAddress false gets null and shows no
            // address. Once the switch is set true, the fixture's own DmxAddress comes back.
            DmxAddress = ParkedModel && !ShowingParkedAddress ? null : info.DmxAddress;
            // Without a model and mode record, the mode and name keep their previous values rather
            // than being cleared.
            if (info.FixtureModelModeInfo?.Info != null)
            {
                FixtureMode = info.Mode;
                FixtureName = info.Model;
            }
        }
    }
}
