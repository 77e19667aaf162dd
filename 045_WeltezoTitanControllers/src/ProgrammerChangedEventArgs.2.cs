/*
 * Carries the details of a programmer change: its kind, the new and previous programmer pairs, and
 * the copy selection type.
 */
using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
	public class ProgrammerChangedEventArgs : EventArgs
	{
		public ProgrammerChangeEventTypes ChangeType { get; set; }
		public AcwProgrammerIdPair Programmer { get; set; }
		public AcwProgrammerIdPair PreviousProgrammer { get; set; }
		public CopySelectionType CopySelectionType { get; set; }
	}
}
