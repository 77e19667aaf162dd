/*
 * Update directions numbered 0 to 3, and Forwards is the default value.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwUpdateMode
	{
		Forwards, Backwards, Both, CueOnly
	}
}
