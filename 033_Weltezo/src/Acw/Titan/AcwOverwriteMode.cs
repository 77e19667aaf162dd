/*
 * Five overwrite options, numbered implicitly from 0, with OverwriteModeNone as the default value.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwOverwriteMode
	{
		OverwriteModeNone, 
		OverwriteModeMerge, 
		OverwriteModeReplace, 
		OverwriteModeMergeExisting,
		OverwriteReplaceByFixture
	}
}
