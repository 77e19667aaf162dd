using System.Collections.Generic;
using System.Linq;
using Weltezo.Personality.Conditions;

namespace Weltezo.Personality
{
	/// <summary>
	/// Each Condition is itself enumerable; a condition matches when any of its items has the given
	/// function ID.
	/// </summary>
	public static class ConditionExtensions
	{
		/// <summary>
		/// Filter a IEnumerable collection of Conditions to return ones that reference a function Id
		/// </summary>
		public static IEnumerable<Condition> FindFromFunction(this IEnumerable<Condition> list, int functionId)
		{
			var retVal =
					from c in list
					where c.Any(f => f.Id == functionId)
					select c;
			return retVal;
		}
	}
}
