/*
 * A hierarchical zone path whose first segment is always "System", followed by the given names
 * such as table, key and property. The "/"-joined path is built on first use and cached. It alone
 * decides equality and hash codes, so zones with the same segments are interchangeable as
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Weltezo.Data.DbProperties;

namespace Weltezo.Data.Undo
{
	[DataContract]
	public class UndoZone
	{
		[DataMember]
        private String[] zones;
        public const string SystemZoneName = "System";
		/// <summary>
		/// With no names this is the root zone, path "/System".
		/// </summary>
		public static readonly UndoZone System = new UndoZone();
		/// <summary>
		/// Cached path text. It is not a data member, so a deserialised zone rebuilds it on first
		/// access.
		/// </summary>
		private string rendered;

		protected string FullPath {
			get {
				if (rendered == null)
				{
					BuildFullPathString();
				}

				return rendered;
			}
		}

		public UndoZone(params String[] zoneNames)
		{
			zones = new String[zoneNames.Length + 1];
		    zones[0] = UndoZone.SystemZoneName;
			zoneNames.CopyTo(zones, 1);
		}

		public UndoZone(IDbObject target) : this(target.TableId, target.GetKey().ToString())
		{
		}

		public UndoZone(IDbObject target, string propertyId) : this(target.TableId, target.GetKey().ToString(), propertyId)
		{
		}

		private void BuildFullPathString()
		{
			// Example: segments System, items, 7 give "/System/items/7".
			var sb = new StringBuilder(zones.Length * 10);
			foreach (string zone in zones)
			{
				sb.Append("/");
				sb.Append(zone);
			}

			rendered = sb.ToString();
		}

		public override string ToString()
		{
			return FullPath;
		}

		public override int GetHashCode()
		{
			return FullPath.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is UndoZone)
			{
				return FullPath == ((UndoZone)obj).FullPath;
			}

			// Objects that are not zones fall back to reference equality.
			return base.Equals(obj);
		}

		/// <summary>
		/// Index 0 is always "System"; given names start at 1.
		/// </summary>
		public string this[int index]
		{
			get { return zones[index]; }
		}

		/// <summary>
		/// The last segment: the property id for zones built with one, otherwise the key or the
		/// last given name.
		/// </summary>
		public String PropertyId { get { return zones[zones.Length - 1]; } }
    }
}
