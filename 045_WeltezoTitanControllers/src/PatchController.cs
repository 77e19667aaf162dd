using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The fixture controller's patch state: the DMX address and user number the next fixture is
    /// patched at, the pending legend and the address range in conflict. It also finds fixtures by
    /// user number and DMX range for the command line.
    /// </summary>
    [MenuProvider("Fixtures.Patch")]
    public class PatchController : Controller, IFixtureTypeColourProvider
    {
        /// <summary>
        /// The colours that fixture types take in turn, in the order the types are first asked for.
        /// </summary>
        private static readonly AcwColour[] TypeColours =
        {
            new AcwColour(255, 225, 15, 0),
            new AcwColour(255, 234, 80, 0),
            new AcwColour(255, 197, 127, 0),
            new AcwColour(255, 185, 178, 0),
            new AcwColour(255, 91, 172, 18),
            new AcwColour(255, 16, 193, 74),
            new AcwColour(255, 16, 193, 158),
            new AcwColour(255, 30, 99, 179),
            new AcwColour(255, 136, 54, 249),
            new AcwColour(255, 177, 0, 154)
        };

        private readonly Dictionary<string, AcwColour> fixtureTypeColours = new Dictionary<string, AcwColour>();

        private readonly FixtureController fixtures;

        private TitanClientAdaptor<ICurveLibrary, INullInterface> titanCurveLibraryClient;

        [MenuProperty("CurrentDmxAssignment", false)]
        private readonly MenuProperty<ObservableDmxAssignment> currentDmxAssignment = new MenuProperty<ObservableDmxAssignment>(new ObservableDmxAssignment(0));

        [MenuProperty("CurrentUserNumber", false)]
        private readonly MenuProperty<AcwUserNumber> currentUserNumber = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty);

        [MenuProperty("CurrentDmxSpacingValid", false)]
        private readonly MenuProperty<bool> currentDmxSpacingValid = new MenuProperty<bool>(true);

        [MenuProperty("PendingLegend", false)]
        private readonly MenuProperty<string> pendingLegend = new MenuProperty<string>(string.Empty);

        [MenuProperty("ConflictingDmxAssignment", false)]
        private readonly MenuProperty<DmxAssignment> conflictingDmxAssignment = new MenuProperty<DmxAssignment>(null);

        /// <summary>
        /// Raised when a custom personality has been updated, so the fixture library is rescanned.
        /// </summary>
        public event EventHandler PersonalityUpdated;

        public PatchController(HandleController handleController, FixtureController fixtures, TitanEngineController titanEngineController)
        {
            this.fixtures = fixtures;
            this.RegisterInterfaces();
        }

        public override string XmlNodeName => "patchController";

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        public override void Reset()
        {
            base.Reset();
            this.RefreshProperties();
            this.titanCurveLibraryClient = null;
        }

        private IFixtures TitanFixtures => this.fixtures.TitanFixtures;

        /// <summary>
        /// The session of the fixture controller that this patch belongs to.
        /// </summary>
        public ITitanSession Session => this.fixtures.Session;

        /// <summary>
        /// The curve library of the fixtures' session, connected when first asked for.
        /// </summary>
        public ICurveLibrary TitanCurveLibrary
        {
            get
            {
                if (this.titanCurveLibraryClient == null && this.Session != null)
                {
                    this.titanCurveLibraryClient = this.Session.GetClient<ICurveLibrary>();
                }

                return this.titanCurveLibraryClient?.Client;
            }
        }

        /// <summary>
        /// The number of universes that may be patched.
        /// </summary>
        public int MaxDmxUniverse => this.TitanFixtures.MaxDmxUniverse;

        /// <summary>
        /// The address the next fixture is patched at.
        /// </summary>
        public ObservableDmxAssignment CurrentDmxAssignment
        {
            get { return this.currentDmxAssignment.Value; }
            set { this.currentDmxAssignment.Value = value; }
        }

        /// <summary>
        /// The user number the next fixture gets; empty lets the console number it.
        /// </summary>
        public AcwUserNumber CurrentUserNumber
        {
            get { return this.currentUserNumber.Value; }
            set { this.currentUserNumber.Value = value; }
        }

        public bool CurrentDmxSpacingValid
        {
            get { return this.currentDmxSpacingValid.Value; }
            set { this.currentDmxSpacingValid.Value = value; }
        }

        /// <summary>
        /// The legend the next patched fixture gets; empty for none.
        /// </summary>
        public string PendingLegend
        {
            get { return this.pendingLegend.Value ?? string.Empty; }
            set { this.pendingLegend.Value = value; }
        }

        /// <summary>
        /// The start of the address range that the user was last asked to clear.
        /// </summary>
        public DmxAssignment ConflictingDmxAssignment
        {
            get { return this.conflictingDmxAssignment.Value; }
            set { this.conflictingDmxAssignment.Value = value; }
        }

        #region Next address and user number

        /// <summary>
        /// Moves the next address to the first free slot of the given width at or after the given address,
        /// and the user number on to the next free one.
        /// </summary>
        public void RefreshNextPatchAddress(DmxAssignment searchStart, int channelCount)
        {
            DmxAssignment slot = this.TitanFixtures.NextAvailablePatchSlot(searchStart, channelCount);
            if (slot != null)
            {
                this.CurrentDmxAssignment = new ObservableDmxAssignment(slot.AbsoluteAddress());
            }

            this.RefreshNextUserNumber();
        }

        /// <summary>
        /// Moves the next address past the fixture just patched at the current address.
        /// </summary>
        public void RefreshNextPatchAddress(int channelCount)
        {
            this.RefreshNextPatchAddress(this.CurrentDmxAssignment, channelCount);
        }

        /// <summary>
        /// Moves the next address past a fixture of the given mode patched at the current address.
        /// </summary>
        public void RefreshNextPatchAddress(string manufacturer, string fixtureName, string mode)
        {
            this.RefreshNextPatchAddress(this.TitanFixtures.GetFixtureDmxChannelCount(manufacturer, fixtureName, mode));
        }

        /// <summary>
        /// Leaves a gap of the given number of channels after the current address before the next
        /// free slot.
        /// </summary>
        public void SetNextPatchAddress(int gap, int channelCount)
        {
            this.RefreshNextPatchAddress(new DmxAssignment(this.CurrentDmxAssignment.AbsoluteAddress() + gap), channelCount);
        }

        /// <summary>
        /// Moves a set user number on to the first one no fixture uses.
        /// </summary>
        public void RefreshNextUserNumber()
        {
            if (!this.CurrentUserNumber.IsEmpty)
            {
                this.CurrentUserNumber = this.TitanFixtures.GetNextAvailableFixtureNumber(this.CurrentUserNumber);
            }
        }

        #endregion

        /// <summary>
        /// Checks that a fixture of the given width fits at the address: a parked address always does,
        /// otherwise the fixture must lie within one universe that may be patched.
        /// </summary>
        public bool ValidatePatchAddress(DmxAssignment start, int channelCount, out string reason)
        {
            reason = string.Empty;
            if (start.IsParked())
            {
                return true;
            }

            if (start.Universe < 0 || start.Address < 0 || start.Address + channelCount > DmxAssignment.MaxUniverseAddress)
            {
                reason = "The fixture does not fit in the universe at " + start + ".";
                return false;
            }

            if (start.Universe >= this.MaxDmxUniverse)
            {
                reason = "Universe " + (start.Universe + 1) + " can't be patched.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parks the fixtures that use any channel of the range.
        /// </summary>
        public void ClearAddressRange(AcwTransactionToken token, DmxAssignment start, int channelCount)
        {
            this.TitanFixtures.ParkFixturesInDmxRange(token, new[] { start }, channelCount);
        }

        public void SetFixtureUserNumber(AcwTransactionToken token, int fixtureId, AcwUserNumber userNumber)
        {
            this.TitanFixtures.SetFixtureUserNumber(token, fixtureId, userNumber);
        }

        public void ParkFixture(int fixtureId)
        {
            this.TitanFixtures.ParkFixtures(this.Session.CreateToken(), new List<int> { fixtureId });
        }

        /// <summary>
        /// Moves the fixture to the address. With forcePark the fixtures on its new channels are
        /// parked first; otherwise a conflict is left to the engine.
        /// </summary>
        public void RepatchFixture(AcwTransactionToken token, int fixtureId, DmxAssignment address, bool forcePark)
        {
            if (forcePark)
                this.ClearAddressRange(token, address, this.fixtures.GetFixtureInfo(fixtureId).FixtureModelModeInfo.Info.ChannelCount);
            this.TitanFixtures.SetFixtureDmxAddress(token, fixtureId, address);
        }

        // An external dimmer is a DMX channel of the fixture's Dimmer control, as FixtureController adds it.
        public void RemoveFixtureDimmer(int fixtureId, DmxAssignment dimmerAddress)
        {
            this.TitanFixtures.RemoveControlDmxChannel(this.Session.CreateToken(), fixtureId, (int)FixtureControlId.Dimmer, dimmerAddress);
        }

        public void RepatchFixtureDimmer(AcwTransactionToken token, int fixtureId, DmxAssignment dimmerAddress, DmxAssignment address, bool forcePark)
        {
            if (forcePark)
                this.ClearAddressRange(token, address, 1);
            this.TitanFixtures.RemoveControlDmxChannel(token, fixtureId, (int)FixtureControlId.Dimmer, dimmerAddress);
            this.TitanFixtures.AddControlDmxChannel(token, fixtureId, (int)FixtureControlId.Dimmer, address);
        }

        #region Finding fixtures

        /// <summary>
        /// Gets the fixture with the user number, or null when no fixture has it.
        /// </summary>
        public FixtureInformation GetFixtureByUserNumber(AcwUserNumber userNumber)
        {
            return this.TitanFixtures.DoesUserNumberExist(userNumber) ? this.TitanFixtures.GetFixtureFromUserNumber(userNumber) : null;
        }

        /// <summary>
        /// Gets the ids of the fixtures with the given user numbers; numbers no fixture has are skipped.
        /// </summary>
        public IEnumerable<int> GetFixturesByUserNumbers(IEnumerable<AcwUserNumber> userNumbers)
        {
            return userNumbers.Select(this.GetFixtureByUserNumber).Where(info => info != null && info.Id >= 0).Select(info => info.Id).ToList();
        }

        /// <summary>
        /// Gets the ids of the fixtures numbered from the given user number on, up to the first number
        /// that no fixture has.
        /// </summary>
        public IEnumerable<int> GetConsecutiveFixturesFromUserNumber(AcwUserNumber userNumber)
        {
            var fixtureIds = new List<int>();
            for (FixtureInformation info = this.GetFixtureByUserNumber(userNumber); info != null && info.Id >= 0; info = this.GetFixtureByUserNumber(userNumber))
            {
                fixtureIds.Add(info.Id);
                userNumber = userNumber.IncrementToNextParentNumber();
            }

            return fixtureIds;
        }

        /// <summary>
        /// Gets the ids of the fixtures that use any channel from start to end, both included.
        /// </summary>
        public List<int> GetFixturesInAddressRange(DmxAssignment start, DmxAssignment end, bool returnSuperId)
        {
            return this.TitanFixtures.DmxRangeUsage(start, end, returnSuperId);
        }

        #endregion

        /// <summary>
        /// Gives each fixture type ("manufacturer model") the next colour in turn and keeps it.
        /// </summary>
        public AcwColour GetFixtureTypeColour(string value)
        {
            lock (this.fixtureTypeColours)
            {
                AcwColour colour;
                if (!this.fixtureTypeColours.TryGetValue(value, out colour))
                {
                    colour = TypeColours[this.fixtureTypeColours.Count % TypeColours.Length];
                    this.fixtureTypeColours.Add(value, colour);
                }

                return colour;
            }
        }
    }
}
