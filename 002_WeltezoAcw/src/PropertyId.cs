/*
 * Base for string-keyed identifiers in which each subclass passes itself as TProperties, so every
 * subclass gets its own static registry of instances by key.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Weltezo.Acw
{
	[DataContract]
	public class PropertyId<TProperties>
		where TProperties : PropertyId<TProperties>
	{
		protected static Dictionary<string, TProperties> instanceMap = new Dictionary<string, TProperties>();

		protected PropertyId(string key)
		{
			Key = key;
			// Because of this registration, an id can be cast from its string only after its
			// constructor has run. A later instance with the same key replaces the earlier one.
			instanceMap[key] = (TProperties)this;
		}

		#region Public Properties

		[DataMember]
		public string Key { get; private set; }

		#endregion

		#region Public Methods

		public override string ToString()
		{
			return Key;
		}

		#endregion

		#region TypeCasting

		public static implicit operator string(PropertyId<TProperties> a)
		{
			if (a == null)
				return null;

			return a.Key;
		}

		public static implicit operator PropertyId<TProperties>(string a)
		{
			TProperties property = default(TProperties);
			if (instanceMap.TryGetValue(a, out property) == false)
				throw new InvalidCastException(string.Format("Unable to cast '{0}' to '{1}'. No id exists with this name.", a, typeof(TProperties).Name));

			return property;
		}

		#endregion
	}
}
