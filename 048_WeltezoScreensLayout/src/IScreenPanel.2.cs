/*
 * Contract for a panel exposing a map from integer keys to area Guids.
 */
#region Using Directives
using System;
using System.Collections.Generic;


using Weltezo.Menus;



#endregion

namespace Weltezo.Screens.Layout
{
	public interface IScreenPanel
	{
        Dictionary<int, Guid> AreaIds { get; }
	}
}
