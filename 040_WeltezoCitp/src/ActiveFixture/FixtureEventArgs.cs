/*
 * Event data that carries the FixtureId of the fixture an event concerns.
 */
using System;
namespace Weltezo.Citp.ActiveFixture
{
	public class FixtureEventArgs : EventArgs
	{
		FixtureId fixtureID;

		public FixtureEventArgs(FixtureId fixtureID)
		{
			FixtureID = fixtureID;
		}

		public FixtureId FixtureID
		{
			get { return fixtureID; }
            set { fixtureID = value; }
		}
	}
}
