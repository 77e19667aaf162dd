using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// An exception thrown when a timeline was not found.
	/// </summary>
	[DataContract]
	public class TitanTimelineNotFoundException : TitanNotFoundException
	{
		/// <summary>
		/// Not a data member itself; the value travels under the property name TimelineId, so
		/// renaming the property changes the contract.
		/// </summary>
		private Int32 timelineId;

		/// <summary>
		/// TimelineId stays 0 here.
		/// </summary>
		public TitanTimelineNotFoundException()
		{ }

		/// <summary>
		/// Constructor of <see cref="TitanTimelineNotFoundException"/>
		/// </summary>
		/// <param name="message">The message we want to use.</param>
		/// <param name="timelineId">The timeline identifier we have logged for.</param>
		public TitanTimelineNotFoundException(string message, int timelineId)
			: base(message)
		{
			TimelineId = timelineId;
		}

		/// <summary>
		/// Gets or sets the Timeline identifier we have requested.
		/// </summary>
		[DataMember]
		public Int32 TimelineId
		{
			get
			{
				return timelineId;
			}
			set
			{
				timelineId = value;
			}
		}
	}
}
