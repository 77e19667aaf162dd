/*
 * An exception type that adds nothing to ApplicationException.
 */
using System;
using Weltezo.VirtualPanel.Exceptions;

namespace Weltezo.VirtualPanel.Exceptions
{
	public class PanelLayoutException : System.ApplicationException
	{
	}
}
