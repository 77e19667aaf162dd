/*
 * Global is 0 and so the default, ahead of Off (1) and On (2).
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwShapeLTPType
	{
		Global,
		Off,
		On
	}
}
