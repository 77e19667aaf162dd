using System.Drawing;

namespace Weltezo.Personality.Builder.Editors
{
	/// <summary>
	/// Interface for the ColourUIEditor that allows an external program feature to launch this control and provide some view and method for party to
	/// request a colour for the value.
	/// </summary>
	public interface IColourUIProvider
	{
		/// <summary>
		/// Allows external code to request the colour from the UI specified
		/// </summary>
		bool RequestColour(out Color colour);			
	}
}
