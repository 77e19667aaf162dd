namespace Weltezo.Acw.Titan
{ 
	/// <summary>
	/// Implicit values run up from 0; a default-initialised field is None.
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
	}
}
