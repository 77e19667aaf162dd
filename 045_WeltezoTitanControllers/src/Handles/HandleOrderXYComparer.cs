using System.Collections.Generic;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// Comparer that sorts by grid position order
	/// </summary>
	/// <typeparam name="TPair">The type of the HandleOrderPair. Must derive from HandleOrderPair&lt;THandle&gt;</typeparam>
	/// <typeparam name="THandle">The type of handle in the pair. Must derive from Handle</typeparam>
	public class HandleOrderXYComparer<TPair, THandle> : IComparer<TPair> where TPair : HandleOrderPair<THandle> where THandle : Handle
    {
        public int Compare(TPair a, TPair b)
        {
            // Sorts by OrderX, and by OrderY only when the OrderX values are equal within IsZero.
            // Returns the sign of the difference, e.g. OrderX 3.0 against 1.5 gives 1.
            float y = a.OrderX - b.OrderX;
            if (y.IsZero())
            {
                return a.OrderY.CompareTo(b.OrderY);
            }
            
            return y < 0f ? -1 : 1;
        }
    }
}
