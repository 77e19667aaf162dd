using System.Runtime.CompilerServices;

namespace Weltezo.Personality
{
	/// <summary>
	/// An element of a fixture personality that is linked to its parent element.
	/// </summary>
	public interface IFixtureElement
	{
		IFixtureElement Parent { get; }

		string Name { get; }

		IFixtureElement Remove();

		/// <summary>
		/// CallerMemberName fills in the calling property's name when none is given.
		/// </summary>
		void RaisePropertyChanged(object source, [CallerMemberName] string propertyName = "");
	}
}
