/*
 * Event data naming a changed distributed property, its show section and the client id behind the
 * change. These are plain get/set properties with no validation, so any of them may hold null or
 * its default when read.
 */
using System;

namespace Weltezo.Acw.Titan.Clients
{
	public class DistributedPropertyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The explicit null matches the default; showSection and clientId also start at their
		/// defaults.
		/// </summary>
		private Weltezo.Acw.Titan.DistributedProperties.AcwDistributedProperty distributedProperty = null;
		private string showSection;
		private Weltezo.Acw.Titan.AcwClientId clientId;

		public virtual Weltezo.Acw.Titan.DistributedProperties.AcwDistributedProperty DistributedProperty {
			get { return distributedProperty; }
			set { distributedProperty = value; }
		}
		public virtual string ShowSection {
			get { return showSection; }
			set { showSection = value; }
		}
		public virtual AcwClientId ClientId {
			get { return clientId; }
			set { clientId = value; }
		}
	}
}
