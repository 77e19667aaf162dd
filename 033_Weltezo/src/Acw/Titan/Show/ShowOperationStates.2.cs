/*
 * Stages of a show operation; None is the zero default.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum ShowOperationStates
    {
        None,

        NotRun,

        Ready,

        Started,

        Finished,

        Failed
    }
}
