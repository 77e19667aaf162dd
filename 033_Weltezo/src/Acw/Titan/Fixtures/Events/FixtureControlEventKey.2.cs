using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Agents;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
	/// <summary>
	/// Key used for the FixtureEvents.FixtureControlChanged event.
	/// </summary>
	[DataContract]
	public struct FixtureControlEventKey
	{
		[DataMember]
		private readonly int hashcode;

		[DataMember]
		private readonly int controlId;

		[DataMember]
		private readonly int fixtureId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fixtureId"></param>
		/// <param name="controlId"></param>
		public FixtureControlEventKey(int fixtureId, int controlId)
		{
			this.fixtureId = fixtureId;
			this.controlId = controlId;
			// Cached so the key hashes cheaply; controlId is moved to the high 16 bits, e.g.
			// fixture 5, control 2 gives 5 ^ 131072 = 131077. Fixture ids at or above 65536 can
			// overlap control bits and collide, which only costs hash spread since Equals compares
			// both ids.
			this.hashcode = fixtureId ^ (controlId << 16);
		}

		/// <summary>
		/// Gets the fixture id.
		/// </summary>
		public int FixtureId
		{
			get
			{
				return this.fixtureId;
			}
		}

		/// <summary>
		/// Gets the control id.
		/// </summary>
		public int ControlId
		{
			get
			{
				return this.controlId;
			}
		}

		/// <summary>
		/// Returns if equal.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj is FixtureControlEventKey)
			{
				var key = (FixtureControlEventKey)obj;
				// Equality uses both ids, not the cached hash.
				return (key.FixtureId == this.fixtureId && key.ControlId == this.controlId);
			}

			// Any other type falls through to the ValueType comparison.
			return base.Equals(obj);
		}

		/// <summary>
		/// Gets the hashcode.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.hashcode;
		}

	} // public struct FixtureControlEventKey
} // namespace Weltezo.Acw.Titan.Fixtures.Events
