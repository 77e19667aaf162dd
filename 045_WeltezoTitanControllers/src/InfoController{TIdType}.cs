/*
 * Fixes the info type of the two-parameter InfoController to StateInfo, passing startThread on.
 */
namespace Weltezo.Titan.Controllers
{
    using Weltezo.Titan.Controllers.Info;

    public abstract class InfoController<TIdType> : InfoController<TIdType, StateInfo>
    {
        public InfoController(bool startThread) : base(startThread)
        {
        }
    }
}
