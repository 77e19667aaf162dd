/*
 * Lists output stream choices; implicit values run from Live = 0, so StreamCount equals 3.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwOutputStream
	{
		Live, Blind, AB, StreamCount, NoStream, OutputStream,
		Assert, KeepAlive, Indicator, Both, Remote, All, KeyFrame
	}
}
