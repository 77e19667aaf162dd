namespace Weltezo.Acw.Titan
{ 
	/// <summary>
	/// Implicit values run 0 to 5; a default-initialised field is None.
	/// </summary>
	public enum AcwReleaseOverride
	{
		None,
		NoneWithHome,
		On,
		Off,
		HTP,
		OnWithHome,
		Default,
		Clear,
		ClearSequence,
		ClearSequenceFadeTime,
		FadeTime,
		FadeToHome,
		FadeToNull,
		ReleaseToHomeFadeTime,
		ReleaseToHome = NoneWithHome,
		Home = OnWithHome
	}
}
