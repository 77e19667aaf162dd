using System;
using System.Runtime.Serialization;


namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// A tuple class containing a frame rate and a time
	/// </summary>
	[DataContract]
	public class TimecodeTime : IExtensibleDataObject
	{
		/// <summary>
		/// Frame rate for Timecode
		/// </summary>
		[DataMember]
		public AcwFrameRate FrameRate;

		/// <summary>
		/// Container class for the time, this can be DateTime, but TimeSpan is substantially faster in this case.
		/// </summary>
		[DataMember]
		TimeSpan time = TimeSpan.Zero;

		/// <summary>
		/// Read on every call to Zero, so changing it changes the rate of Zero values made
		/// afterwards. Instances already built keep their own rate.
		/// </summary>
		public static AcwFrameRate DefaultFrameRate = AcwFrameRate.Fps1000;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="time">Time class to set ourselves to</param>
		/// <param name="frameRate">Frame rate to use</param>
		public TimecodeTime(TimeSpan time, AcwFrameRate frameRate)
		{
			this.FrameRate = frameRate;
			this.Time = time;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TimecodeTime(int hours, int minutes, int seconds, int frames, bool disabled, AcwFrameRate frameRate)
		{
			this.FrameRate = frameRate;
			// Days are always 0 here and out-of-range parts carry over, e.g. 90 minutes becomes
			// 1:30:00. Frames end up as the milliseconds of the TimeSpan, whatever FrameRate is.
			this.Time = new TimeSpan(0, hours, minutes, seconds, AcwFrameRateConverter.ConvertFrameRateValue(frames, frameRate, AcwFrameRate.Fps1000));
			this.Disabled = disabled;
		}

		/// <summary>
		/// A time at the default frame rate.
		/// </summary>
		public TimecodeTime(int hours, int minutes, int seconds, int frames, bool disabled)
			: this(hours, minutes, seconds, frames, disabled, DefaultFrameRate)
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public TimecodeTime(TimecodeTime source)
		{
			this.FrameRate = source.FrameRate;
			this.Time = source.Time;
			this.Disabled = source.Disabled;
		}

		#region Properties

		/// <summary>
		/// Accessor to the number of frames
		/// </summary>
		public int Frames
		{
			// Only the sub-second part of Time is seen here. Whole seconds and above are not
			// counted.
			get { return AcwFrameRateConverter.ConvertFrameRateValue(Time.Milliseconds, AcwFrameRate.Fps1000, FrameRate); }
			set
			{
				var newValue = AcwFrameRateConverter.ConvertFrameRateValue(value, FrameRate, AcwFrameRate.Fps1000);
				if (Time.Milliseconds != newValue)
				{
					// Rebuilding from components drops any ticks below one millisecond, and a
					// converted value outside 0-999 carries into the seconds.
					Time = new TimeSpan(Time.Days, Time.Hours, Time.Minutes, Time.Seconds, newValue);
				}
			}
		}

		/// <summary>
		/// Accessor to the number of seconds
		/// </summary>
		public int Seconds
		{
			get { return Time.Seconds; }
			set
			{
				if (Time.Seconds != value)
				{
					// Values of 60 or more carry over: Seconds = 75 at 00:01:00 gives 00:02:15.
					// Minutes behaves the same way.
					Time = new TimeSpan(Time.Days, Time.Hours, Time.Minutes, value, Time.Milliseconds);
				}
			}
		}

		/// <summary>
		/// Accessor to the number of minutes
		/// </summary>
		public int Minutes
		{
			get { return Time.Minutes; }
			set
			{
				if (Time.Minutes != value)
				{
					Time = new TimeSpan(Time.Days, Time.Hours, value, Time.Seconds, Time.Milliseconds);
				}
			}
		}

		/// <summary>
		/// Accessor to the number of hours
		/// </summary>
		public int Hours
		{
			get { return Time.Hours; }
			set
			{
				if (Time.Hours != value)
				{
					// Hours = 30 moves one day into Time.Days, after which Hours reads 6 and
					// ToString shows 06.
					Time = new TimeSpan(Time.Days, value, Time.Minutes, Time.Seconds, Time.Milliseconds);
				}
			}
		}

		/// <summary>
		/// Serialized with the time, but it only changes the ToString outputs. Setting it raises no
		/// ValueChanged, and the operators return values with it cleared.
		/// </summary>
		[DataMember]
		public bool Disabled { get; set; }

		/// <summary>
		/// Accessor to the total frames
		/// </summary>
		public int TotalFrames
		{
			get
			{
				var FrameRateValue = AcwFrameRateConverter.GetFrameRateValue(this.FrameRate);
				// Counts the whole duration, not just the current second, and Convert.ToInt32
				// rounds a tie to even: 2.5 s at a rate value of 25 is 62.5, giving 62.
				return Convert.ToInt32(this.Time.TotalSeconds * FrameRateValue);
			}
			private set
			{
				if (value < 0)
					value = 0;

				var FrameRateValue = AcwFrameRateConverter.GetFrameRateValue(this.FrameRate);
				var ticks = FrameRateValue * value;
				this.Time = new TimeSpan(ticks * TimeSpan.TicksPerSecond);
			}
		}

		#endregion

		#region Regular functions

		/// <summary>
		/// Raised only from the Time setter when the value really changes; the Hours, Minutes,
		/// Seconds and Frames setters go through it. FrameRate and Disabled changes raise nothing.
		/// </summary>
		public event EventHandler ValueChanged;
		protected void OnChanged()
		{
			if (ValueChanged != null)
					 ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Accessor to the Time class inside this class
		/// </summary>
		public TimeSpan Time
		{
			get { return time; }
			set
			{
				if (time != value)
				{
					time = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// ToString override
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			// Disabled wins over any time. Hours comes from TimeSpan.Hours, so whole days are left
			// out and 25 hours prints as 01.
			if (Disabled) return "Disabled";
			if (this.FrameRate == AcwFrameRate.Fps1000) return (string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", this.Hours, this.Minutes, this.Seconds, this.Frames));
			return (string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", this.Hours, this.Minutes, this.Seconds, this.Frames));
		}

		public string ToString(bool includeFrameRate)
		{
			// The "/rate" suffix is what the two-argument TryParse splits off to choose the frame
			// rate.
			if (Disabled || !includeFrameRate) return this.ToString();
			else return this.ToString() + "/" + AcwFrameRateConverter.GetFrameRateValue(FrameRate);
		}

		/// <summary>
		/// Returns a formatted version of the timecode based with the format string:
		///		H: Hours with 0 padding, e.g. 01
		///		h: Hours without padding, e.g. 1
		///		M: Minutes with 0 padding, e.g. 01
		///		m: Minutes without padding, e.g. 1
		///		S: Seconds with 0 padding, e.g. 01
		///		s: Seconds without padding, e.g. 1
		///		F: Frames with 0 padding, e.g. 01. Adaptive to Frame Rate
		///		f: Frames without padding, e.g. 1
		///		T: Total frames
		///		anything else is passed straight through.
		///		
		/// This implementation differentiates between 1000fps and other
		/// frame rates simply because 1000fps requires 3 digit padding.
		/// </summary>
		/// <param name="format">
		/// What format to use.
		/// </param>
		/// <returns>
		/// A formatted string depending on the provided format string.
		///		
		/// Special note: if Timecode is disabled, then this will just return "Disabled"
		/// </returns>
		public string ToString(string format)
		{
			if (Disabled) return "Disabled";

			string output = string.Empty;

			// format must not be null.
			foreach (char c in format)
			{
				switch (c)
				{
					case 'H': // Hours padded
						output += string.Format("{0:D2}", this.Hours);
						continue;
					case 'h':
						output += this.Hours.ToString();
						continue;
					case 'M': // Minutes padded
						output += string.Format("{0:D2}", this.Minutes);
						continue;
					case 'm':
						output += this.Minutes.ToString();
						continue;
					case 'S': // Seconds padded
						output += string.Format("{0:D2}", this.Seconds);
						continue;
					case 's':
						output += this.Seconds.ToString();
						continue;
					case 'F': // Frames padded
						if (this.FrameRate == AcwFrameRate.Fps1000)
						{
							output += string.Format("{0:D3}", this.Frames);
						}
						else
						{
							output += string.Format("{0:D2}", this.Frames);
						}
						continue;
					case 'f':
						output += this.Frames.ToString();
						continue;
					// Unlike F and f, this is the whole duration in frames, not the frames within
					// the current second.
					case 'T': // Total frames
						output += this.TotalFrames.ToString();
						continue;
					// There is no escape character, so the letters HhMmSsFfT can never appear
					// literally in the output.
					default:
						output += c;
						continue;
				}
			}

			return output;
		}

		/// <summary>
		/// Increments by time
		/// </summary>
		/// <param name="increment">TimecodeTime to increment by</param>
		public void Add(TimecodeTime increment)
		{
			// Keeps this instance's FrameRate and uses only the increment's time. ValueChanged
			// fires only if the increment is not zero.
			this.Time += increment.Time;
		}

		/// <summary>
		/// Decrements by time
		/// </summary>
		/// <param name="decrement">TimecodeTime to decrement by</param>
		public void Subtract(TimecodeTime decrement)
		{
			this.Time -= decrement.Time;
		}

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Static functions

		/// <summary>
		/// Static function that returns a zero TimecodeTime class
		/// </summary>
		/// <returns>0:0:0:0</returns>
		public static TimecodeTime Zero
		{
			// A new instance per call, so callers may change it without affecting others.
			get { return new TimecodeTime(TimeSpan.Zero, TimecodeTime.DefaultFrameRate); }
		}
		
		/// <summary>
		/// Static function that returns a zero TimecodeTime class using
		/// a specific frame rate
		/// </summary>
		/// <param name="frameRate">
		/// Frame rate to use. Regardless, all time values returned are 0.
		/// </param>
		/// <returns>
		/// A TimecodeTime value with all values set to 0.
		/// </returns>
		public static TimecodeTime ZeroWithRate(AcwFrameRate frameRate)
		{
			return new TimecodeTime(TimeSpan.Zero, frameRate);
		}

		/// <summary>
		/// Try to parse a string in HH:MM:SS:FF format to a Timecode Tuple.
		/// </summary>
		/// <param name="timecode">Timecode string</param>
		/// <param name="frameRate">Frame rate</param>
		/// <param name="newTimecode">New TimecodeTime class</param>
		/// <param name="innerExceptionIfThrown">Exception that caused parsing to fail</param>
		/// <returns>True if parsed OK</returns>
		public static bool TryParse(string timecode, AcwFrameRate frameRate, out TimecodeTime newTimecode, out Exception innerExceptionIfThrown)
		{
			newTimecode = new TimecodeTime(0, 0, 0, 0, false, frameRate);
			innerExceptionIfThrown = null;

			// Both ':' and '.' separate parts, so ToString output like 01:02:03.04 parses back,
			// and exactly four parts are required. timecode must not be null, since Split runs
			// outside the try.
			string[] Split = timecode.Split(':', '.');

			if (Split.Length == 4)
			{
				try
				{
					newTimecode.Hours = int.Parse(Split[0]);
					// Minutes is set before the drop-frame check reads it, and the check sees the
					// carried value, so 70 minutes is tested as 10.
					newTimecode.Minutes = int.Parse(Split[1]);
					newTimecode.Seconds = int.Parse(Split[2]);
					int ParsedFrames = int.Parse(Split[3]);

					// Certain frame numbers do not exist in dropframe timecode so they are skipped
					if (frameRate == AcwFrameRate.Fps29DF)
					{
						if (ParsedFrames == 0 || ParsedFrames == 1)
						{
							// e.g. 00:01:00.00 and 00:01:00.01 both become frame 2, while
							// 00:10:00.00 keeps frame 0.
							if (newTimecode.Seconds == 0 && newTimecode.Minutes % 10 != 0)
							{
								// Returns at once so the parsed 0 or 1 is not written below.
								newTimecode.Frames = 2;
								return true;
							}
						}
					}

					newTimecode.Frames = ParsedFrames;

					return true;
				}
				catch (Exception ex)
				{
					innerExceptionIfThrown = new FormatException("Could not parse the supplied string " + timecode + " to TimecodeTime.", ex);
					// On a bad number the result is Zero at DefaultFrameRate, not at the requested
					// rate.
					newTimecode = Zero;
					return false;
				}
			}
			else
			{
				// Here newTimecode stays the zero value at the requested rate.
				innerExceptionIfThrown = new FormatException("Could not parse the supplied string " + timecode + " to TimecodeTime. Wrong number of segments in string, expected the format HH:MM:SS:FF.");
				return false;
			}
		}

		/// <summary>
		/// Try to parse a string in HH:MM:SS:FF format to a Timecode Tuple. This function
		/// determines the frame rate automatically based on how many frames there are.
		/// </summary>
		/// <param name="timecode">Timecode string</param>
		/// <param name="newTimecode">New TimecodeTime class</param>
		/// <param name="innerExceptionIfThrown">Exception that caused parsing to fail</param>
		/// <returns>True if parsed OK</returns>
		public static bool TryParse(string timecode, out TimecodeTime newTimecode, out Exception innerExceptionIfThrown)
		{
			// Used when the string has no "/rate" suffix.
			AcwFrameRate FrameRate = AcwFrameRate.Fps100;

			// Validates the format
			string[] splitByLastSlash = timecode.Split('/');
			// Only the text after the first '/' is read as the frame count. Any further '/' parts
			// are ignored.
			if (splitByLastSlash.Length > 1)
			{
				int MaxFrames;
				if (!int.TryParse(splitByLastSlash[1], out MaxFrames))
				{
					// This path returns null, while failures inside the inner TryParse return a
					// non-null timecode.
					newTimecode = null;
					innerExceptionIfThrown = new FormatException(string.Format("Could not parse the supplied string {0} to TimecodeTime. Supplied frames is in the wrong format.", timecode));
					return false;
				}
				else
				{
					FrameRate = AcwFrameRateConverter.GetFrameRateFromFrames(MaxFrames);
				}
			}
			if (!TimecodeTime.TryParse(splitByLastSlash[0], FrameRate, out newTimecode, out innerExceptionIfThrown))
			{
				return false;
			}

			innerExceptionIfThrown = null;
			return true;
		}

		/// <summary>
		/// Parse a timesting into a TimecodeTime class
		/// </summary>
		/// <param name="time">Timecode string</param>
		/// <param name="frameRate">Frame rate to use</param>
		/// <returns>New TimecodeTime class</returns>
		public static TimecodeTime Parse(string time, AcwFrameRate frameRate)
		{
			TimecodeTime Output;
			Exception FailureException;
			if (TryParse(time, frameRate, out Output, out FailureException))
			{
				return Output;
			}

			// The inner FormatException is kept as InnerException, so the reason for the failure
			// is not lost.
			throw new FormatException(string.Format("Could not parse the supplied string {0} to TimecodeTime", time), FailureException);
		}

		/// <summary>
		/// Only the frames within the second are rescaled, and integer division truncates: 12
		/// frames at a rate value of 25 become 12 * 30 / 25 = 14 at 30. Whole days are dropped and
		/// Disabled is carried over.
		/// </summary>
		public static TimecodeTime ConvertFrameRate(TimecodeTime sourceTime, AcwFrameRate newFrameRate)
		{
			var OldFrameRateValue = AcwFrameRateConverter.GetFrameRateValue(sourceTime.FrameRate);
			var NewFrameRateValue = AcwFrameRateConverter.GetFrameRateValue(newFrameRate);

			int FramesInNewRate = (sourceTime.Frames * NewFrameRateValue) / OldFrameRateValue;

			return new TimecodeTime(sourceTime.Hours, sourceTime.Minutes, sourceTime.Seconds, FramesInNewRate, sourceTime.Disabled, newFrameRate);
		}
		#endregion

		#region Operator definitions

		/// <summary>
		/// Takes the sum of 2 Timecodes
		/// </summary>
		/// <param name="t1">Timecode 1</param>
		/// <param name="t2">Timecode 2</param>
		public static TimecodeTime operator +(TimecodeTime t1, TimecodeTime t2)
		{
			// The result takes t1's frame rate and is never Disabled. Neither operand is changed,
			// and neither may be null.
			return new TimecodeTime(t1.Time + t2.Time, t1.FrameRate);
		}

		/// <summary>
		/// Takes the sum of a timecode and timespan
		/// </summary>
		/// <param name="t1">Timecode 1</param>
		/// <param name="t2">Timecode 2</param>
		public static TimecodeTime operator +(TimecodeTime t1, TimeSpan t2)
		{
			return new TimecodeTime(t1.Time + t2, t1.FrameRate);
		}

		/// <summary>
		/// Takes the difference of 2 Timecodes
		/// </summary>
		/// <param name="t1">Timecode 1</param>
		/// <param name="t2">Timecode 2</param>
		public static TimecodeTime operator -(TimecodeTime t1, TimecodeTime t2)
		{
			// The result may be negative, in which case Hours, Minutes and Seconds read negative
			// too.
			return new TimecodeTime(t1.Time - t2.Time, t1.FrameRate);
		}

		/// <summary>
		/// Takes the difference of a timecode and a timespan
		/// </summary>
		/// <param name="t1">Timecode 1</param>
		/// <param name="t2">Timecode 2</param>
		public static TimecodeTime operator -(TimecodeTime t1, TimeSpan t2)
		{
			return new TimecodeTime(t1.Time - t2, t1.FrameRate);
		}

		#endregion
	}
}
