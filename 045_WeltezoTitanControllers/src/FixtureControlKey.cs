/*
 * Composite keys for lookup and sorting by fixture and control, with a subclass that adds a
 * control attribute. Ordering is by fixture id, then control id, then attribute, and equality
 * compares the same fields. Each key caches its hash when constructed or when a property setter
 * changes a field, and GetHashCode returns that cached value.
 */
using System;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Key ordered by fixture, then control; its hash is cached in the hash field, so every field setter must
	/// call GenerateHashCode.
	/// </summary>
	public class FixtureControlKey: IComparable
	{
		protected int fixtureId;
		protected int controlId;
		/// <summary>
		/// Cached result of GenerateHashCode; code that writes the id fields directly must call it
		/// again.
		/// </summary>
		protected int hash;
		
		protected FixtureControlKey ()
		{
		}		
		public FixtureControlKey(int fixtureId, int controlId)
		{
			this.fixtureId = fixtureId;
			this.controlId = controlId;
			this.GenerateHashCode();
		}	
		
		public FixtureControlKey(FixtureControlKey original)
		{
			fixtureId = original.FixtureId;
			controlId = original.ControlId;
			this.GenerateHashCode();
		}
		
		public int FixtureId
		{
			get { return fixtureId; }
			set 
			{ 
				fixtureId = value; 
				GenerateHashCode();
			}
		}
		
		public int ControlId
		{
			get { return controlId; }
			set
			{
				controlId = value;
				GenerateHashCode();
			}
		}
		
		#region IComparable implementation
		public virtual int CompareTo (object obj)
		{
			// Null or any other type is rejected with ArgumentException rather than sorted.
			FixtureControlKey kObj = obj as FixtureControlKey;
			if (kObj == null)
			{
				throw new ArgumentException ("Can't compare non PlaybackCueFixtureControlKey");	
			}
			
			int result = fixtureId.CompareTo(kObj.FixtureId);
			if (result != 0)
				return result;
			return controlId.CompareTo(kObj.ControlId);
		}
		#endregion
		
		public override bool Equals (object obj)
		{
			if (obj is FixtureControlKey)
			{
				FixtureControlKey compare = (FixtureControlKey)obj;
				return compare.FixtureId == fixtureId && compare.ControlId == controlId;
			}
			else
			{
				// For anything that is not a key this is object.Equals, which is reference
				// equality.
				return base.Equals (obj);
			}
		}
	
		protected virtual void GenerateHashCode()
		{
			// Shift binds tighter than XOR: fixture 3, control 2 gives 3 ^ 131072 = 131075.
			hash = (fixtureId ^ controlId<<16);
		}		
		
		public override int GetHashCode ()
		{
			return hash;
		}
	}

	public class FixtureControlAttributeKey: FixtureControlKey
	{
		protected ControlAttribute attribute;
		/// <summary>
		/// Separate hash cache for this subclass; its GetHashCode reads this and not the base hash
		/// field.
		/// </summary>
		protected int hashcode;
		
		protected FixtureControlAttributeKey() : base()
		{			
		}
		
		/// <summary>
		/// The base constructor already runs the overridden GenerateHashCode while attribute still
		/// holds its default, so the hash is computed again once attribute is set.
		/// </summary>
		public FixtureControlAttributeKey(int fixtureId, int controlId, ControlAttribute attribute) : base(fixtureId,controlId)
		{
			this.attribute = attribute;
			this.GenerateHashCode();
		}
		
		/// <summary>
		/// This uses the protected parameterless base constructor, so all three fields are copied
		/// here before hashing.
		/// </summary>
		public FixtureControlAttributeKey(FixtureControlAttributeKey original)
		{
			fixtureId = original.FixtureId;
			controlId = original.ControlId;
			attribute = original.attribute;
			this.GenerateHashCode();
		}
		
		public ControlAttribute Attribute
		{
			get { return attribute; }
			set 
			{ 
				attribute = value; 
				GenerateHashCode();
			}
		}
		
		#region IComparable implementation
		public override int CompareTo (object obj)
		{
			FixtureControlAttributeKey kObj = obj as FixtureControlAttributeKey;
			if (kObj == null)
			{
				throw new ArgumentException ("Can't compare non FixtureControlAttributeKey");	
			}
			
			int result = fixtureId.CompareTo(kObj.FixtureId);
			if (result != 0)
				return result;
			
			result = controlId.CompareTo(kObj.ControlId);
			if (result != 0)
				return result;

			// Fixture and control are equal, so the order falls to the attribute's own CompareTo.
			return attribute.CompareTo(kObj.Attribute);
		}
		#endregion
		
		public override bool Equals (object obj)
		{
			// A plain FixtureControlKey falls to the base Equals, which matches on fixture and
			// control only.
			if (obj is FixtureControlAttributeKey)
			{
				FixtureControlAttributeKey compare = (FixtureControlAttributeKey)obj;
				return compare.FixtureId == fixtureId && compare.ControlId == controlId && compare.Attribute == attribute;
			}
			else
			{
				return base.Equals (obj);
			}
		}
	
		protected override void GenerateHashCode ()
		{
			// Addition binds tighter than XOR, so this is fixtureId ^ ((controlId << 16) +
			// attribute): fixture 3, control 2, attribute value 1 gives 3 ^ 131073 = 131074.
			hashcode = fixtureId ^ (controlId<<16) + (int)attribute;
		}
		
		public override int GetHashCode ()
		{
			return hashcode;
		}
	}
}
