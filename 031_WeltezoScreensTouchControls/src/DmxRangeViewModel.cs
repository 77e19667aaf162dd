/*
 * Holds one range of the patch screen's DMX usage bar for binding. Fill copies a RangeInfo into
 * private-set properties, each of which raises a change notification, and picks the range's type
 * and colour from its fixtures. Fill never leaves Fixtures null, since it swaps a null list for an
 * empty one.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System.Collections.Generic;
    using Weltezo.Acw;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Screens.Touch.Controls.PatchDisplay;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles.Custom;

    /// <summary>
    /// One range of the patch screen's DMX usage bar (see RangeInfo), coloured by the type of its
    /// fixtures.
    /// </summary>
    public class DmxRangeViewModel : ViewModelBase
    {
        private DmxRangeType type;
        private DmxAssignment startAddress;
        private int rangeLength;
        private List<FixtureHandle> fixtures = new List<FixtureHandle>();
        private AcwColour colour;

        public DmxRangeType Type
        {
            get { return type; }
            private set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        public DmxAssignment StartAddress
        {
            get { return startAddress; }
            private set
            {
                // Unlike Type and RangeLength, this setter raises a notification even when the
                // value is unchanged, so every Fill refreshes the bindings to it; Fixtures and
                // Colour behave the same way.
                startAddress = value;
                OnPropertyChanged(nameof(StartAddress));
            }
        }

        public int RangeLength
        {
            get { return rangeLength; }
            private set
            {
                if (rangeLength != value)
                {
                    rangeLength = value;
                    OnPropertyChanged(nameof(RangeLength));
                }
            }
        }

        public List<FixtureHandle> Fixtures
        {
            get { return fixtures; }
            private set
            {
                fixtures = value;
                OnPropertyChanged(nameof(Fixtures));
            }
        }

        public AcwColour Colour
        {
            get { return colour; }
            private set
            {
                colour = value;
                OnPropertyChanged(nameof(Colour));
            }
        }

        /// <summary>
        /// A range without fixtures is free; a range of fixtures takes the colour of its first
        /// fixture's type.
        /// </summary>
        public void Fill(RangeInfo info, IFixtureTypeColourProvider colours)
        {
            // A line break wins over everything else; otherwise a null or empty fixture list makes
            // the range Free, and any fixture makes it Normal. For example, IsLineBreak false with
            // two fixtures gives Normal.
            Type = info.IsLineBreak ? DmxRangeType.LineBreak : info.Fixtures == null || info.Fixtures.Count == 0 ? DmxRangeType.Free : DmxRangeType.Normal;
            StartAddress = info.StartAddress;
            RangeLength = info.RangeLength;
            Fixtures = info.Fixtures ?? new List<FixtureHandle>();
            // Type is read back after it was set above, so Fixtures[0] is reached only for Normal
            // ranges, which hold at least one fixture. Free and line-break ranges, or a missing
            // colour provider, get a null colour.
            Colour = Type == DmxRangeType.Normal && colours != null ? colours.GetFixtureTypeColour(Fixtures[0].Info.Model) : null;
        }
    }
}
