/*
 * Internal contract with a Reset call and an InitialiseShow call.
 */
namespace Weltezo.Titan.Controllers
{
    internal interface IReset
    {
        void Reset();

        void InitialiseShow();
    }
}
