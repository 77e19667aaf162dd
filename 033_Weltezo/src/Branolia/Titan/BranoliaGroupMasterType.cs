/*
 * Group master types; Disabled is -1, so the default value is ScaleMaster.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaGroupMasterType

	public enum BranoliaGroupMasterType
	{
		Disabled	= -1,
		ScaleMaster	= 0,
		HTP			= 1,
		Limit		= 2,
		TakeOver	= 3
	}

    #endregion
}
