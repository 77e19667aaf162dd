/*
 * Identifies one fixture as an RDM UID plus a 16-bit fixture number, written as the UID text
 * followed by ":" and four upper-case hex digits. Equality compares both parts; hashing uses only
 * the UID part, which stays consistent with Equals.
 */
using Acn.Rdm;
using System;
using System.Globalization;

namespace Weltezo.Citp.ActiveFixture
{
	public class FixtureId : UId
	{

		readonly ushort _fixture;

        public FixtureId() : base() { }
	
		public FixtureId(ushort manufacturer, uint device, ushort fixture) :
			base(manufacturer, device)
		{
			_fixture = fixture;
		}

        public FixtureId(UId deviceID, ushort fixture) :
            base(deviceID)
        {
            _fixture = fixture;
        }
	
		public ushort Fixture
		{
			get { return _fixture; }
		}
	
		/// <summary>
		/// The base parses the whole string first. Then the third colon-separated part is read as
		/// hex, so "…:000A" gives fixture 10. Fewer than three parts throws ArgumentException.
		/// </summary>
		public FixtureId(string id) :
			base(global::Acn.Rdm.UId.Parse(id))
		{
			var x = id.Split(':');
			if (x.Length < 3)
				throw new ArgumentException("The fixture id must be in the form ##:####:####");
	
			_fixture = Convert.ToUInt16(@"0x" + x[2], 16);
		}
	
		/// <summary>
		/// Hides rather than overrides the base method, so the fixture suffix appears only when
		/// called through a FixtureId reference.
		/// </summary>
		public new string ToString()
		{
			return base.ToString() + @":" + string.Format("{0:x4}", _fixture).ToUpper(CultureInfo.InvariantCulture);
		}
	
		/// <summary>
		/// Throws for a null argument instead of returning false.
		/// </summary>
		public bool Equals(FixtureId other)
		{
			if (ReferenceEquals(other, null))
				throw new ArgumentNullException("other");
	
			if (base.Equals(other) && _fixture == other._fixture)
				return true;

			return false;
		}
	
		/// <summary>
		/// A non-FixtureId argument is compared by the base UID equality alone.
		/// </summary>
		public override bool Equals(object obj)
		{
			var x = obj as FixtureId;
			if (!ReferenceEquals(x, null))
				return Equals(x);
			
			return base.Equals(obj);
		}
	
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Two nulls are equal; one null is never equal to an instance.
		/// </summary>
		public static bool operator ==(FixtureId a, FixtureId b)
		{
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return ReferenceEquals(a, b);

			return a.Equals(b);
		}

		public static bool operator !=(FixtureId a, FixtureId b)
		{
			return !(a == b);
		}
	}

}
