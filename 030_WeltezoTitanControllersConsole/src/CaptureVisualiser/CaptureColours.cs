/*
 * Holds a shared colour value for capture display, written as a packed integer.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    using Weltezo.Acw;
    using System.Windows;
    public class CaptureColours
    {
		public static AcwColour InProgrammer = new AcwColour(unchecked((int)(0xFF92A7B4)));
    }
}
