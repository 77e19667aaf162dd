using System;

namespace Weltezo.Titan.Controllers.CommandParser
{
	/// <summary>
	/// Holds three independent selections. Each range property is null until it is assigned,
	/// because nothing in this class sets a value.
	/// </summary>
	internal class FixtureSelectionCommand
	{
        /// <summary>
        /// Source for grabbing selected fixtures - defaults to selected fixtures in programmer
        /// </summary>
        public SelectionSource FixtureSource
        {
            get;
            set;
        }
        
        /// <summary>
        /// Fixture selection information - used when specifying fixtures on the command line, 
        /// for example NEW FIXTURE 4 ... which would produce a range of 4 to 4, or signify that
        /// no range was explicitly given
        /// </summary>
        public FixtureRange<Int32> FixtureSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Sub-fixture selection information - used when specifying a range of sub fixtures using 
        /// the command line SUB XX THRO YY - defaults to all sub fixtures
        /// </summary>
        public FixtureRange<Int32> SubFixtureSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Selection filter for two part fixture ids (should really be in the above, but chances might be that we dont need 
        /// to use this in the same way)
        /// </summary>
        public FixtureRange<MajorMinorValue> TwoPartFixtureSelection
        {
            // Uses MajorMinorValue indexes instead of Int32, so it cannot share the Int32 ranges
            // above.
            get;
            set;
        }
    }
}
