/*
 * Fade direction as a sign: Down is -1, None 0, Up 1.
 */
namespace Weltezo.Branolia.Titan
{
    #region Fade Direction

    public enum BranoliaFadeDirection
    {
        Down    = -1,
        None    =  0,
        Up      =  1
    }

    #endregion
}
