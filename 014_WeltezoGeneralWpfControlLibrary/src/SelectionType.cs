/*
 * Names four selection modes: single, multiple, extended and lasso.
 */
using System;

namespace Weltezo.General.WpfControlLibrary
{
	public enum SelectionType
	{
		Single,
		Multiple,
		Extended,
		Lasso
	}
}
