/*
 * A single event kind, LineChanged, which is also the zero default value.
 */
namespace Weltezo.Acw.Titan
{
	public enum DmxEvents
	{
		LineChanged
	}
}
