namespace Weltezo.General.IconLibrary
{
	/// <summary>
	/// Provides an enumeration of events that can occur with the icon library.
	/// </summary>
	public enum IconEvents
	{
		/// <summary>
		/// A new icon has been added to the library.
		/// </summary>
		NewIcon,
		/// <summary>
		/// A poll has occurred on an icon in the library.
		/// </summary>
		Poll,
		/// <summary>
		/// The icon library is asked to refresh its icons.
		/// </summary>
		RefreshIconLibrary,
	}
}
