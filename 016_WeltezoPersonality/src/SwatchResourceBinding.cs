using System;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality
{
	/// <summary>
	/// A binding between a fixture resource item (Swatch) and a fixture, layer, or Intensity palette
	/// </summary>
	[Serializable]
	public class SwatchResourceBinding : FixtureResourceBinding<Swatch>
	{
		/// <summary>
		/// Empty constructor used internally during import/export
		/// </summary>
		public SwatchResourceBinding() : base(string.Empty) { }
	}
}
