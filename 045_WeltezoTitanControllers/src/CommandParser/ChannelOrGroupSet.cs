/*
 * Holds one parsed selection term: its kind from Types, its numeric ids and a selection pattern,
 * all freely settable.
 */
using Weltezo.Acw.Titan;
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.CommandParser {
	internal class ChannelOrGroupSet {

		#region Types enum

		public enum Types {
			Unassinged,
			Group,
			Channel,
			SubFixtureChannel
		}

		#endregion

		/// <summary>
		/// Defaults to Unassinged, the enum's first value.
		/// </summary>
		private Types type;
		public Types Type {
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Null until assigned, unlike Pattern, which starts as a fresh SelectionPattern.
		/// </summary>
		private List<int> ids;
		public List<int> Ids {
			get { return ids; }
			set { ids = value; }
		}

		private SelectionPattern pattern = new SelectionPattern();
		/// <summary>
		/// Gets/Sets the pattern.
		/// </summary>
		public SelectionPattern Pattern {
			get { return pattern; }
			set { pattern = value; }
		}
	}
}
