/*
 * Run states for a show operation, None being the default 0.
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
        Failed,
    }
}
