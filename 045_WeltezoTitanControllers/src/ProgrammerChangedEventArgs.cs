/*
 * Event data for a programmer change, carrying the new programmer alongside the previous one.
 */
using System;

using Weltezo.Acw.Ai;

using Weltezo.Acw.Titan;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
	public class ProgrammerChangedEventArgs : EventArgs
	{
		public ProgrammerChangeEventTypes ChangeType
		{ get; set; }

		public AcwProgrammerIdPair Programmer
		{ get; set; }

		/// <summary>
		/// Set independently of Programmer; nothing here keeps the two consistent.
		/// </summary>
		public AcwProgrammerIdPair PreviousProgrammer
		{ get; set; }

		public CopySelectionType CopySelectionType
		{ get; set; }
	}
}
