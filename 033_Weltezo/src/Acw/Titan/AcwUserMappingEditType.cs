/*
 * Lists the kinds of edit on a user mapping, numbered implicitly from Reset = 0 to EditControl =
 * 11, so a default-initialised field holds Reset.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwUserMappingEditType
	{   
		Reset,              
        ControlMake,        
        ControlMakeRGBToColourWheel,
		ControlBreak,
        FunctionMake,
		FunctionMakeFixedPoint,
		FunctionMakeMultiSource,
        FunctionBreak,
		FunctionBreakRGB,
		RangeEditDest,      
		FixedRangeEdit,
		EditControl,
	}
}
