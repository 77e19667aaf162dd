/*
 * Internal fixture attribute edit contract: set a level directly, increment the function using a
 * time delta, or step to the next or previous function.
 */
namespace Weltezo.Titan.Controllers
{
    internal interface IFixtureAttributeEdit
    {
        void SetLevel(float level);

        void IncrementFunction(float value, double timeDelta, bool shiftEnabled);

        void NextFunction(bool ignoreRange);

        void PreviousFunction(bool ignoreRange);
    }
}
