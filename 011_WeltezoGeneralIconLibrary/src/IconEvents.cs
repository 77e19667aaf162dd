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
		/// <summary>
		/// The name a refresh request is signalled under; watchers wait on RefreshIconLibrary.
		/// </summary>
		RefreshIcons = RefreshIconLibrary,
		/// <summary>
		/// The name a library change is signalled under; watchers wait on NewIcon.
		/// </summary>
		IconLibraryChanged = NewIcon,
	}
}
