using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.General.Utilities.EqualityHelper;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization;

namespace Weltezo.Acw
{
	[DataContract]
	public class AcwFixtureLocation : AcwLocation, IAcwLocation<AcwFixtureLocation>, IAcwIdEntity
	{
		private static AcwFixtureLocation empty = new AcwFixtureLocation();
		public static AcwFixtureLocation Empty { get { return empty; } }

		public AcwFixtureLocation()
		{
		}

		public AcwFixtureLocation(AcwFixtureLocation source)
		{
			Copy(source);
		}

		/// <summary>
		/// The source is typed as AcwLocation, so Copy(AcwFixtureLocation) is not chosen even when
		/// a fixture location is passed.
		/// </summary>
		public AcwFixtureLocation(int id, int groupId, AcwLocation source)
		{
			Id = id;
			GroupId = groupId;
			Copy(source);
		}

		public AcwFixtureLocation(int id)
		{
			Id = id;
		}

		public AcwFixtureLocation(int id, float x, float y)
			:base(x, y)
		{
			Id = id;
		}

		/// <summary>
		/// Copy another instance
		/// </summary>
		/// <param name="source">Source to copy</param>
		public void Copy(AcwFixtureLocation source)
		{
			this.Id = source.Id;
			this.GroupId = source.GroupId;
			// Each child is copied into a new instance, so later edits to the copy's children
			// leave the source untouched.
			if (source.SubLocations != null && source.SubLocations.Count > 0)
			{
				SubLocations = new Dictionary<int, AcwFixtureLocation>();
				foreach (KeyValuePair<int, AcwFixtureLocation> pair in source.SubLocations)
				{
					AcwFixtureLocation location = new AcwFixtureLocation();
					location.Copy(pair.Value);
					SubLocations.Add(pair.Key, location);
				}
			}
			base.Copy(source);
		}

		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public int GroupId { get; set; }

		/// <summary>
		/// Get a list of all the sublocations
		/// They are not edited by any applications, but rendered based on the
		/// scale factor inherited by the parent
		/// </summary>
		[DataMember]
		public Dictionary<int, AcwFixtureLocation> SubLocations { get; set; }

		/// <summary>
		/// Get the absolute sub locations
		/// The  real positions of any sub locations based on the scale factor
		/// </summary>
		/// <returns>Enumerable of sub locations</returns>
		public IEnumerable<AcwFixtureLocation> GetAbsoluteSubLocations()
		{
			if (SubLocations == null)
			{
				return Enumerable.Empty<AcwFixtureLocation>();
			}
			List<AcwFixtureLocation> locations = new List<AcwFixtureLocation>();
			foreach (AcwFixtureLocation location in this.SubLocations.Values)
			{
				// Children are stored relative to the parent and scaled by it. With scale 2,
				// parent (10, 5) and child (1, 3), the result is (12, 11). Only Id and position
				// are carried into the result.
				locations.Add(new AcwFixtureLocation()
				{
					Id = location.Id,
					XPosition = location.XPosition * this.SubLocationScale + this.XPosition,
					YPosition = location.YPosition * this.SubLocationScale + this.YPosition,
				});
			}
			return locations;
		}

		/// <summary>
		/// The cells the fixture covers: its own one-unit cell and those of its sub locations.
		/// </summary>
		public System.Drawing.Rectangle GetBounds()
		{
			var bounds = new System.Drawing.Rectangle((int)XPosition, (int)YPosition, 1, 1);
			foreach (AcwFixtureLocation location in GetAbsoluteSubLocations())
			{
				bounds = System.Drawing.Rectangle.Union(bounds, new System.Drawing.Rectangle((int)location.XPosition, (int)location.YPosition, 1, 1));
			}
			return bounds;
		}

		/// <summary>
		/// Get linear sublocations
		/// All sublocations sorted based on x,y positions and laid out on a straight line
		/// </summary>
		/// <param name="xPosition">xPosition to start laying out</param>
		/// <returns>Enumerable of sub locations</returns>
		public IEnumerable<AcwFixtureLocation> GetLinearSubLocations(ref int xPosition)
		{
			if (SubLocations == null)
			{
				return Enumerable.Empty<AcwFixtureLocation>();
			}
			List<AcwFixtureLocation> locations = new List<AcwFixtureLocation>();
			// The list is built before returning, so xPosition has already advanced when the
			// caller gets it back. For example, a start of 5 with three children gives X values 5,
			// 6 and 7 and leaves xPosition at 8, ready for the next fixture.
			foreach (AcwFixtureLocation location in this.SubLocations.Values.OrderBy(f => f, AcwLocation.XYComparer.Instance))
			{
				locations.Add(new AcwFixtureLocation()
				{
					Id = location.Id,
					XPosition = xPosition++,
					YPosition = 0,
				});
			}
			return locations;
		}

		protected internal override void Normalize(int width, int height)
		{
			base.Normalize(width, height);
			if (SubLocations != null)
			{
				// Children are divided by the same width and height as the parent, with no scale
				// applied.
				foreach (AcwFixtureLocation location in SubLocations.Values)
				{
					location.XPosition = location.XPosition / width;
					location.YPosition = location.YPosition / height;
				}
			}
		}

		/// <summary>
		/// Return a human readable string
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			// Produces forms such as "7 (1.5,2) @90", with ?? for an unknown coordinate and the
			// angle shown only when set.
			if (HasXPosition)
			{
				if (HasYPosition)
				{
					if (this.HasAngle)
					{
						return string.Format("{0} ({1},{2}) @{3}", Id, XPosition, YPosition, Angle);
					}
					else
					{
						return string.Format("{0} ({1},{2})", Id, XPosition, YPosition);
					}
				}
				else
				{
					if (this.HasAngle)
					{
						return string.Format("{0} ({1},??) @{3}", Id, XPosition, YPosition, Angle);
					}
					else
					{
						return string.Format("{0} ({1},??)", Id, XPosition, YPosition);
					}
				}
			}
			else
			{
				if (HasYPosition)
				{
					if (this.HasAngle)
					{
						return string.Format("{0} (??,{2}) @{3}", Id, XPosition, YPosition, Angle);
					}
					else
					{
						return string.Format("{0} (??,{2})", Id, XPosition, YPosition);
					}
				}
				else
				{
					if (this.HasAngle)
					{
						return string.Format("{0} (??,??) @{3}", Id, XPosition, YPosition, Angle);
					}
					else
					{
						return string.Format("{0}", Id);
					}
				}
			}
		}

		/// <summary>
		/// Id (4 bytes), X, Y and angle (3 floats), group (int) and scale (float) give 4 + 12 + 4 +
		/// 4 = 24 bytes, which must match the fields written by Write and read by Read.
		/// </summary>
		private static readonly int binaryWriteSize = 4 + (sizeof(float) * 3) + sizeof(int) + sizeof(float);
		/// <summary>
		/// Size in bytes of data written by <see cref="Write(BinaryWriter)"/>
		/// </summary>
		public static int BinaryWriteSize { get { return binaryWriteSize; } }

		/// <summary>
		/// Write data to a binary writer
		/// </summary>
		/// <param name="writer">BinaryWriter to write to</param>
		public override void Write(BinaryWriter writer)
		{
			// This field order is the binary layout that Read expects. Sub locations are not part
			// of the binary form.
			writer.Write(Id);
			writer.Write(XPosition);
			writer.Write(YPosition);
			writer.Write(Angle);
			writer.Write(GroupId);
			writer.Write(SubLocationScale);
		}

		/// <summary>
		/// Read data from binary
		/// </summary>
		/// <param name="reader">BinaryReader to read from</param>
		/// <returns>Acw location</returns>
		public static AcwFixtureLocation Read(BinaryReader reader)
		{
			// Object initializers run in the order written, so the property order here fixes which
			// bytes go to which field and must stay in step with Write.
			return new AcwFixtureLocation()
			{
				Id = reader.ReadInt32(),
				XPosition = reader.ReadSingle(),
				YPosition = reader.ReadSingle(),
				Angle = reader.ReadSingle(),
				GroupId = reader.ReadInt32(),
				SubLocationScale = reader.ReadSingle(),
			};
		}

		/// <summary>
		/// Xml node name data is read and written to
		/// </summary>
		public static string AcwLocationXmlNodeName = "FixtureLocation";

		/// <summary>
		/// Save location data to an Xml writer
		/// </summary>
		/// <param name="writer">Xml writer to save to</param>
		/// <param name="saveChildren">Save child fixtures</param>
		public override void SaveXml(XmlWriter writer, bool saveChildren = false)
		{
			writer.WriteStartElement(AcwLocationXmlNodeName);
			writer.WriteAttributeString("id", Id.ToString());
			// Invariant culture keeps "." as the decimal separator whatever the machine locale is,
			// matching how LoadXml parses.
			writer.WriteAttributeString("x", XPosition.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("y", YPosition.ToString(CultureInfo.InvariantCulture));
			// Angle, group and scale are written only when they differ from the defaults tested
			// here. LoadXml leaves a property untouched when its attribute is absent.
			if (Angle > 0)
			{
				writer.WriteAttributeString("angle", Angle.ToString(CultureInfo.InvariantCulture));
			}
			if (GroupId > 0)
			{
				writer.WriteAttributeString("group", GroupId.ToString());
			}
			if (SubLocationScale != 1.0f)
			{
				writer.WriteAttributeString("scale", SubLocationScale.ToString(CultureInfo.InvariantCulture));
			}
			if (saveChildren)
			{
				if (SubLocations != null && SubLocations.Count > 0)
				{
					writer.WriteStartElement("SubFixtures");
					foreach (AcwFixtureLocation location in SubLocations.Values)
					{
						// Children are saved without their own children, so only one level is
						// nested.
						location.SaveXml(writer);
					}
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Load location data from an xml node
		/// </summary>
		/// <param name="navigator">XPathNavigator to read from</param>
		/// <param name="defaultXPosition">Default X position</param>
		/// <param name="defaultYPosition">Default Y position</param>
		/// <param name="loadSubFixtures">Load child fixtures</param>
		/// <returns>True on success, false otherwise</returns>
		public override bool LoadXml(XPathNavigator navigator, float defaultXPosition, float defaultYPosition, bool loadSubFixtures = false)
		{
			bool ret = true;
			int intValue;
			float floatValue;
			// A missing or unreadable id marks the load as failed, but the remaining attributes
			// are still read.
			XPathNavigator attributeNavigator = navigator.SelectSingleNode("@id");
			if (attributeNavigator != null && int.TryParse(attributeNavigator.Value, out intValue))
			{
				Id = intValue;
			}
			else
			{
				ret = false;
			}
			attributeNavigator = navigator.SelectSingleNode("@x");
			// A missing or unreadable x falls back to the default and counts as a failure, while y
			// below falls back without affecting the result.
			if (attributeNavigator == null || !float.TryParse(attributeNavigator.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue))
			{
				ret = false;
				floatValue = defaultXPosition;
			}
			XPosition = floatValue;
			attributeNavigator = navigator.SelectSingleNode("@y");
			YPosition = (attributeNavigator != null && float.TryParse(attributeNavigator.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue)) ? floatValue : defaultYPosition;
			attributeNavigator = navigator.SelectSingleNode("@angle");
			if (attributeNavigator != null)
			{
				// When TryParse fails it sets floatValue to 0, so an unreadable angle becomes 0.
				// An unreadable group becomes 0 in the same way.
				float.TryParse(attributeNavigator.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue);
				Angle = floatValue;
			}
			attributeNavigator = navigator.SelectSingleNode("@group");
			if (attributeNavigator != null)
			{
				int.TryParse(attributeNavigator.Value, out intValue);
				GroupId = intValue;
			}

			// The scale is replaced only when it parses, so otherwise the current value stays.
			if (navigator.SelectSingleNode("@scale") != null)
			{
				if (float.TryParse(navigator.SelectSingleNode("@scale").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue))
				{
					SubLocationScale = floatValue;
				}
			}

			// Children are read only when this node loaded without failure. A missing SubFixtures
			// element still counts as success.
			if (ret == true && loadSubFixtures == true)
			{
				XPathNavigator subFixturesNavigator = navigator.SelectSingleNode("SubFixtures");
				if (subFixturesNavigator == null)
				{
					// Not an error
					return ret;
				}
				foreach (XPathNavigator subFixtureNavigator in subFixturesNavigator.Select(AcwLocationXmlNodeName))
				{
					// The dictionary is created only when a child element exists, so SubLocations
					// stays null otherwise.
					if (SubLocations == null)
					{
						SubLocations = new Dictionary<int, AcwFixtureLocation>();
					}
					AcwFixtureLocation location = new AcwFixtureLocation();
					// Children that fail to load are left out, and this child's result becomes the
					// return value.
					ret = location.LoadXml(subFixtureNavigator, defaultXPosition, defaultYPosition);
					if (ret == true)
					{
						// Dictionary.Add throws on a second child with the same id.
						SubLocations.Add(location.Id, location);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Equals ID IComparer implementation
		/// </summary>
		public class IDComparer : IEqualityComparer<AcwFixtureLocation>
		{
			/// <summary>
			/// This constructor is protected, so the class can be derived from, unlike the other
			/// comparers.
			/// </summary>
			protected IDComparer()
			{
			}

			private static IDComparer instance = new IDComparer();
			/// <summary>
			/// Singleton Instance
			/// </summary>
			public static IDComparer Instance
			{
				get { return instance; }
			}

			/// <summary>
			/// Equality test on Id
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If ids match</returns>
			public static bool Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return EqualityHelper.Equals<AcwFixtureLocation>(a, b,
					(AcwFixtureLocation c, AcwFixtureLocation d) =>
					{
						return c.Id == d.Id;
					}
				);
			}

			/// <summary>
			/// Implement IEqualityComparer
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If ids match</returns>
			bool IEqualityComparer<AcwFixtureLocation>.Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return Equals(a, b);
			}

			/// <summary>
			/// Get the hash code for the AcwFixtureLocation based on id
			/// </summary>
			/// <param name="obj">AcwFixtureLocation</param>
			/// <returns>The id as hash</returns>
			public int GetHashCode(AcwFixtureLocation obj)
			{
				return EqualityHelper.GetHashCode<AcwFixtureLocation>(obj,
					(AcwFixtureLocation o) =>
					{
						return o.Id;
					}
				);
			}
		}

		/// <summary>
		/// Equals ID, XY and angle IComparer implementation
		/// </summary>
		public class IDXYAngleComparer : IEqualityComparer<AcwFixtureLocation>
		{
			private IDXYAngleComparer()
			{
			}

			private static IDXYAngleComparer instance = new IDXYAngleComparer();
			/// <summary>
			/// Singleton Instance
			/// </summary>
			public static IDXYAngleComparer Instance
			{
				get { return instance; }
			}

			/// <summary>
			/// Equality test on Id, position and angle
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If ids, positions and angles match</returns>
			public static bool Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return EqualityHelper.Equals<AcwFixtureLocation>(a, b,
					(AcwFixtureLocation c, AcwFixtureLocation d) =>
					{
						return c.Id == d.Id && c.XPosition == d.XPosition && c.YPosition == d.YPosition && c.Angle == d.Angle;
					}
				);
			}

			/// <summary>
			/// Implement IEqualityComparer
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If ids, positions and angles match</returns>
			bool IEqualityComparer<AcwFixtureLocation>.Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return Equals(a, b);
			}

			/// <summary>
			/// Get the hash code for the AcwFixtureLocation
			/// </summary>
			/// <param name="obj">AcwFixtureLocation</param>
			/// <returns>The id, the xy positions and the angle squeezed together</returns>
			public int GetHashCode(AcwFixtureLocation obj)
			{
				return EqualityHelper.GetHashCode<AcwFixtureLocation>(obj,
					(AcwFixtureLocation o) =>
					{
						// Equal ids, positions and angles always produce equal hashes, as
						// IEqualityComparer requires.
						return o.Id ^ o.XPosition.GetHashCode() ^ o.YPosition.GetHashCode() ^ o.Angle.GetHashCode();
					}
				);
			}
		}

		/// <summary>
		/// Equals full IComparer implementation
		/// </summary>
		public class FullComparer : IEqualityComparer<AcwFixtureLocation>
		{
			private FullComparer()
			{
			}

			private static FullComparer instance = new FullComparer();
			/// <summary>
			/// Singleton Instance
			/// </summary>
			public static FullComparer Instance
			{
				get { return instance; }
			}

			/// <summary>
			/// Equality test on all fields, including sub locations
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If all fields match</returns>
			public static bool Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return EqualityHelper.Equals<AcwFixtureLocation>(a, b,
					(AcwFixtureLocation c, AcwFixtureLocation d) =>
					{
						return c.Id == d.Id && c.XPosition == d.XPosition && c.YPosition == d.YPosition && c.Angle == d.Angle
							&& c.GroupId == d.GroupId && EqualityHelper.Equals<Dictionary<int, AcwFixtureLocation>>(c.SubLocations, d.SubLocations,
								(Dictionary<int, AcwFixtureLocation> e, Dictionary<int, AcwFixtureLocation> f) =>
								{
									// Children are compared with this same comparer, so nested
									// levels are compared in full.
									return AcwFixtureLocation.AreEqual<AcwFixtureLocation>(e, f, Instance);
								}
							)
							&& c.SubLocationScale == d.SubLocationScale;
					}
				);
			}

			/// <summary>
			/// Implement IEqualityComparer
			/// </summary>
			/// <param name="a">First AcwFixtureLocation</param>
			/// <param name="b">Second AcwFixtureLocation</param>
			/// <returns>If all fields match</returns>
			bool IEqualityComparer<AcwFixtureLocation>.Equals(AcwFixtureLocation a, AcwFixtureLocation b)
			{
				return Equals(a, b);
			}

			/// <summary>
			/// Get the hash code for the AcwFixtureLocation
			/// Sub locations and scale are not included in the hash code
			/// </summary>
			/// <param name="obj">AcwFixtureLocation</param>
			/// <returns>The hashcode for the object</returns>
			public int GetHashCode(AcwFixtureLocation obj)
			{
				return EqualityHelper.GetHashCode<AcwFixtureLocation>(obj,
					(AcwFixtureLocation o) =>
					{
						// Leaving fields out of the hash keeps it consistent, because locations
						// that compare equal still hash alike.
						return o.Id ^ o.XPosition.GetHashCode() ^ o.YPosition.GetHashCode() ^ o.Angle.GetHashCode()
							^ o.GroupId.GetHashCode();
					}
				);
			}
		}

		/// <summary>
		/// Check if two locations dictionaries are equal
		/// </summary>
		/// <param name="outer">Outer dictionary to test against</param>
		/// <param name="inner">Inner dictionary to test</param>
		/// <param name="comparer">IEqualityComparer for objects in the dictionary</param>
		/// <returns>If the dictionaries are equal</returns>
		public static bool AreEqual<TLocation>(IDictionary<int, TLocation> outer, IDictionary<int, TLocation> inner, IEqualityComparer<TLocation> comparer)
			where TLocation : AcwFixtureLocation
		{
			// Outer is looked up by key while inner is walked by value, so outer's keys are
			// expected to be the ids.
			return AreEqual<TLocation>(outer, inner.Values, comparer);
		}

		/// <summary>
		/// Check if two locations dictionaries are equal
		/// </summary>
		/// <param name="outer">Outer dictionary to test against</param>
		/// <param name="inner">Inner enumerable to test</param>
		/// <param name="comparer">IEqualityComparer for objects in the dictionary</param>
		/// <returns>If the dictionaries are equal</returns>
		public static bool AreEqual<TLocation>(IEnumerable<TLocation> outer, IEnumerable<TLocation> inner, IEqualityComparer<TLocation> comparer)
			where TLocation : AcwFixtureLocation
		{
			// ToDictionary throws ArgumentException when two outer locations share an id.
			return AreEqual<TLocation>(outer.ToDictionary((TLocation loc) => { return loc.Id; }), inner, comparer);
		}

		/// <summary>
		/// Check if two locations dictionaries are equal
		/// </summary>
		/// <param name="outer">Outer dictionary to test against</param>
		/// <param name="inner">Inner enumerable to test</param>
		/// <param name="comparer">IEqualityComparer for objects in the dictionary</param>
		/// <returns>If the dictionaries are equal</returns>
		public static bool AreEqual<TLocation>(IDictionary<int, TLocation> outer, IEnumerable<TLocation> inner, IEqualityComparer<TLocation> comparer)
			where TLocation : AcwFixtureLocation
		{
			// Every inner location must be found by id in outer and compare equal, and the count
			// must then match outer. For example, outer {1, 2} against inner {1} gives 1 ≠ 2,
			// which is false. Two empty sets are equal.
			int processed = 0;
			foreach (TLocation innerLocation in inner)
			{
				TLocation outerLocation;
				if (!outer.TryGetValue(innerLocation.Id, out outerLocation))
				{
					return false;
				}
				if (!comparer.Equals(outerLocation, innerLocation))
				{
					return false;
				}
				++processed;
			}
			// Must have compared every location, else dictionary are not equal
			return processed == outer.Count;
		}
	}
}
