/*
 * Lists fader control options for a cue list; NotSet is value zero and so the default.
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaCueListFaderControl
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaCueListFaderControl
	{
		NotSet,
		Normal,
		KillByFader,
		Manual
	}
	
	#endregion
}
