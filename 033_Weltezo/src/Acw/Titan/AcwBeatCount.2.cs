/*
 * Holds a beat count that is either a preset source, stored as that enum's integer value, or a
 * custom positive number, with both kinds kept in one double. Positive values mean custom, and any
 * other value is cast back to the source enum, so the constructors guard that split while Read
 * bypasses the guard. TryParse, ToString, Write and Read move the value between text and binary
 * form. CalculateBeatsPerCycle turns the value into beats per cycle from the caller's keyframe,
 * phase and step figures.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	[DataContract]
	[TypeConverter(typeof(AcwBeatCountConverter))]
	public struct AcwBeatCount
	{
		/// <summary>
		/// Eight bytes, the length that Write emits and that Read decodes from the start of the
		/// array.
		/// </summary>
		public const int BinarySize = sizeof(double);

		public static readonly AcwBeatCount ChaseSteps = new AcwBeatCount(AcwBeatCountSource.ChaseSteps);
		public static readonly AcwBeatCount Keyframes = new AcwBeatCount(AcwBeatCountSource.Keyframes);
		public static readonly AcwBeatCount ShapeSpread = new AcwBeatCount(AcwBeatCountSource.ShapeSpread);
		public static readonly AcwBeatCount OneToOne = new AcwBeatCount(1);

		[DataMember]
		readonly double count;
		public double Count { get { return (this.count); } }
		public AcwBeatCountSource Source
		{
			get
			{
				if (IsCustom)
					return (AcwBeatCountSource.Custom);
				return ((AcwBeatCountSource)(int)count);
			}
		}
		public bool IsCustom { get { return (count > 0.0); } }

		/// <summary>
		/// Represents a custom beat count.  Determines the number of beats per cycle for
		/// LF and the number of times the chasers repeat per cycle for chasers
		/// </summary>
		/// <param name="customCount">Must be greater than 0</param>
		public AcwBeatCount(double customCount)
		{
			if (customCount <= 0)
				throw new ArgumentOutOfRangeException("Custom beat count must be greater than 0");
			count = customCount;
		}
		/// <summary>
		/// Read uses this so it can restore any stored double, including non-positive preset
		/// values, without the range check.
		/// </summary>
		AcwBeatCount(double customCount, bool skipChecks)
		{
			if (!skipChecks && customCount <= 0)
				throw new ArgumentOutOfRangeException("Custom beat count must be greater than 0");
			count = customCount;
		}
		public AcwBeatCount(AcwBeatCountSource source)
		{
			if (source == AcwBeatCountSource.Custom)
				throw new ArgumentOutOfRangeException("You can't create a Custom beat count without specifying the value. Use the value constructor");
			count = (int)source;
		}

		public override int GetHashCode()
		{
			return count.GetHashCode();
		}
		public override bool Equals(Object obj)
		{
			if (obj != null && obj is AcwBeatCount)
				return ((AcwBeatCount)obj).Count == Count;
			return (base.Equals(obj));
		}

		public static bool operator ==(AcwBeatCount a, AcwBeatCount b)
		{
			if (Object.ReferenceEquals(a, b))
				return (true);

			if (Object.ReferenceEquals(a, null))
				return (false);

			// The result comes from Equals, which compares only the stored doubles.
			return a.Equals(b);
		}

		public static bool operator !=(AcwBeatCount a, AcwBeatCount b)
		{
			return (!(a == b));
		}

		public override string ToString()
		{
			if (IsCustom)
				return (Count.ToString("0.##", CultureInfo.InvariantCulture));
			return (Source.ToString());
		}

		public static bool TryParse(String value, out AcwBeatCount beats)
		{
			AcwBeatCountSource enumParsed;
			if (Enum.TryParse<AcwBeatCountSource>(value, out enumParsed))
			{
				beats = new AcwBeatCount(enumParsed);
				return (true);
			}
			double customBeats;
			// Enum names are tried first, so "2.5" fails enum parsing and becomes a custom count
			// of 2.5, while zero or negative numbers fall through.
			if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out customBeats) && customBeats > 0)
			{
				beats = new AcwBeatCount(customBeats);
				return (true);
			}
			// On failure the out value is the 1:1 custom count, not the default struct.
			beats = new AcwBeatCount(1);
			return (false);
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(count);
		}

		public static AcwBeatCount Read(byte[] dbValue)
		{
			double value = BitConverter.ToDouble(dbValue, 0);
			return (new AcwBeatCount(value, true));
		}

		public float CalculateBeatsPerCycle(int keyFrameCount, float shapeFixturePhase, int chaseSteps)
		{
			if (IsCustom)
			{
				return ((float)Count);
			}
			switch (Source)
			{
			case AcwBeatCountSource.Keyframes:
				return (keyFrameCount);
			case AcwBeatCountSource.ShapeSpread:
				// A zero phase returns 1 instead of an infinite float, and otherwise a phase of 90
				// gives 360/90 = 4 beats.
				if (shapeFixturePhase == 0)
					return 1.0f;
				return (360/shapeFixturePhase);
			case AcwBeatCountSource.ChaseSteps:
				return (chaseSteps);
			default:
				return 1.0f;
			}
		}
	}
}
