/*
 * Holds the settings for a wheel view: the number of available wheels, a title, caption info, a
 * wide flag and a map from wheel index to MenuProperty. The constructor rejects more caption/value
 * pairs than there are wheels.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Layout;

namespace Weltezo.Titan.Controllers.TextInput
{
    public class WheelViewParameters : IWheelViewParameters
    {
		private readonly int wheelCount;
		private readonly String title;
		private readonly string info;
		private readonly bool wide;
		private IDictionary<int, MenuProperty> wheelValues;


		public WheelViewParameters(int count, string menuTitle, string captionInfo, bool wideView, IDictionary<int, MenuProperty> wheelCaptionsAndValues)
		{
			// For example, a count of 2 with three pairs throws, while a count equal to the number
			// of pairs is accepted.
			if (count < wheelCaptionsAndValues.Count)
				throw new ArgumentOutOfRangeException("wheelCaptionsAndValues", "There are fewer available wheels than there are provided caption/value pairs.");

			wheelCount = count;
			title = menuTitle;
			info = captionInfo;
			wide = wideView;
			// The dictionary is kept by reference, so later changes made by the caller show
			// through WheelValues.
			wheelValues = wheelCaptionsAndValues;
		}

		public int AvailableWheels { get { return wheelCount; } }

		public string Title { get { return title; } }

		public string Info { get { return info; } }

		public bool Wide { get { return wide; } }

		/// <summary>
		/// The explicit cast throws InvalidCastException for an IDictionary that does not also
		/// implement IReadOnlyDictionary; Dictionary&lt;TKey,TValue&gt; implements both.
		/// </summary>
		public IReadOnlyDictionary<int, MenuProperty> WheelValues { get { return (IReadOnlyDictionary<int, MenuProperty>)this.wheelValues; } }
    }
}
