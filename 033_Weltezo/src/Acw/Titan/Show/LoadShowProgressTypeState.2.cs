/*
 * Outcome of a load progress stage, from NotStarted at 0 to three finished variants.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum LoadShowProgressTypeState
    {
        NotStarted = 0,

        Finished = 1, 

        FinishedWithWarning = 2,

        FinishedWithError = 3
    }
}
