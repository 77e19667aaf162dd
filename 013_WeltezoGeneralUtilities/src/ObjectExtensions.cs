using System;

namespace Weltezo.General.Utilities
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The function's result for the value, so that a null-conditional call chain can go on through it.
        /// </summary>
        public static TResult Let<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }

        /// <summary>
        /// Runs the action on the value.
        /// </summary>
        public static void Do<T>(this T value, Action<T> action)
        {
            action(value);
        }
    }
}
