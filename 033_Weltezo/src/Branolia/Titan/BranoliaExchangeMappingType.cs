/*
 * Mapping types used by exchange, numbered 0 to 4; NoMappingType is zero and so the default value.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaExchangeMappingType

    /// <summary>
    /// Mapping Types for Exchange
    /// </summary>
    public enum BranoliaExchangeMappingType
    {
        NoMappingType           = 0,
        NormalMappingType       = 1,
        MultiSourceMappingType  = 2,
        SpecificRangeMappingType= 3,
        RGBColourMappingType    = 4,
    }
    #endregion
}
