namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Event Handler
	/// </summary>
	public delegate void ViewModelSelectionChangedEventHandler(object sender, ViewModelSelectionEventArgs e);
}
