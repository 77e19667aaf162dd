namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Whether controls expose automation peers for UI tests. Off by default; the console turns it
	/// on when it runs under test.
	/// </summary>
	public static class CodedUITestHelper
	{
		public static bool Automatable { get; set; }
	}
}
