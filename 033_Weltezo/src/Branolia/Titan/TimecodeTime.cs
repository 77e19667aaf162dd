/*
 * Holds a timecode as hours, minutes, seconds and frames at a fixed frame rate, and keeps each
 * field in range by carrying overflow upward through the property setters. Setting Frames can push
 * into Seconds, Seconds into Minutes and Minutes into Hours, and each changed field raises
 * ValueChanged. TotalFrames flattens the fields into one frame count, which Add and Subtract use
 * when both sides share a rate. ToString writes the HH:MM:SS.FF text that Parse and TryParse read.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace Weltezo.Branolia.Titan
{
    #region TimecodeTime

    /// <summary>
    /// The data contract serializer fills the marked fields directly without running a constructor
    /// or setter, so loaded values skip carrying and raise no event.
    /// </summary>
    [DataContract]
    public class TimecodeTime : IExtensibleDataObject
    {
        protected internal const int SecondsInMinute = 60;
        protected internal const int MinutesInHour = 60;

        [DataMember]
        private int frames;

        /// <summary>
        /// Fixed once set; ConvertFrameRate builds a new instance rather than changing it.
        /// </summary>
        [DataMember]
        public readonly BranoliaFrameRate FrameRate;

        [DataMember]
        private int seconds;


        [DataMember]
        private int minutes;


        [DataMember]
        private int hours;

        /// <summary>
        /// Public and mutable; Zero reads it on every call.
        /// </summary>
        public static BranoliaFrameRate DefaultFrameRate = BranoliaFrameRate.Fps100;

        private EventHandler valueChanged;

        #region Constructors

        public TimecodeTime(TimeSpan time, BranoliaFrameRate frameRate)
        {
            FrameRate = frameRate;
            Time = time;
        }

        /// <summary>
        /// Hours is set first so carries from out-of-range Minutes, Seconds or Frames add onto it
        /// instead of being overwritten; e.g. 0, 0, 0 and 60 frames at 25 fps ends as 00:00:02.10.
        /// </summary>
        public TimecodeTime(int hours, int minutes, int seconds, int frames, bool disabled, BranoliaFrameRate frameRate)
        {
            FrameRate = frameRate;
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Frames = frames;
            Disabled = disabled;
        }

        public TimecodeTime(TimecodeTime source) : this(source.Hours, source.Minutes, source.Seconds, source.Frames, source.Disabled, source.FrameRate)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Frame within the second, 0 to fps minus one; assigning the current value does nothing,
        /// and a larger value carries, e.g. 60 at 25 fps stores 10 and adds 2 to Seconds.
        /// </summary>
        public int Frames
        {
            get
            {
                return frames;
            }
            set
            {
                bool changed = frames != value;

                if (changed)
                {
                    int maxFrameValue = BranoliaFrameRateConverter.GetFrameRateValue(FrameRate);

                    if (value < 0)
                    {
                        // Turns a negative count into a form that borrows one second: at 25 fps,
                        // -3 becomes -47, giving frame 22 and a carry of -1.
                        value = -(maxFrameValue * 2) - value;
                    }

                    frames = Math.Abs(value % maxFrameValue);

                    // The carry goes through the Seconds setter, which may carry on into Minutes
                    // and Hours and raise their events before this one.
                    Seconds += value / maxFrameValue;

                    OnChanged();
                }
            }
        }
        public int Seconds
        {

            get
            {
                return seconds;
            }
            set
            {
                bool changed = seconds != value;
                if (changed)
                {

                    if (value < 0)
                    {
                        // -120 is twice SecondsInMinute; e.g. -1 becomes -119, stored as 59 with a
                        // carry of -1 minute.
                        value = -120 - value;
                    }

                    seconds = Math.Abs(value % SecondsInMinute);

                    Minutes += value / SecondsInMinute;

                    OnChanged();
                }
            }

        }
        /// <summary>
        /// Minute within the hour, carrying into Hours with the same negative borrow as Seconds.
        /// </summary>
        public int Minutes
        {

            get
            {
                return minutes;
            }
            set
            {
                bool changed = minutes != value;
                if (changed)
                {
                    if (value < 0)
                    {
                        value = -120 - value;
                    }

                    minutes = Math.Abs(value % MinutesInHour);

                    Hours += value / MinutesInHour;

                    OnChanged();
                }
            }

        }
        /// <summary>
        /// Top field: negatives clamp to zero, no upper limit applies and nothing carries beyond
        /// it.
        /// </summary>
        public int Hours
        {
            get
            {
                return hours;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                bool changed = hours != value;
                if (changed)
                {
                    hours = value;
                    OnChanged();
                }
            }

        }

        /// <summary>
        /// Changing it raises no ValueChanged; ToString prints Disabled in place of the time when
        /// it is set.
        /// </summary>
        [DataMember]
        public bool Disabled { get; set; }


        /// <summary>
        /// E.g. 01:02:03.04 at 25 fps is 4 + 3*25 + 2*1500 + 1*90000 = 93079.
        /// </summary>
        public int TotalFrames
        {
            get
            {
                int totalFrames = Frames;

                int maxFrameValue = BranoliaFrameRateConverter.GetFrameRateValue(FrameRate);

                totalFrames += Seconds * maxFrameValue;
                totalFrames += Minutes * maxFrameValue * SecondsInMinute;
                totalFrames += Hours * maxFrameValue * SecondsInMinute * MinutesInHour;

                return totalFrames;
            }

            // Clamps negatives to zero, then splits the count from the largest unit down, so each
            // assigned part is already in range and no setter carries; 93079 at 25 fps gives back
            // 01:02:03.04.
            private set
            {
                if (value < 0)
                {
                    value = 0;
                }

                int remainingFrames = value;

                int maxFrameValue = BranoliaFrameRateConverter.GetFrameRateValue(FrameRate);

                Hours = remainingFrames / (maxFrameValue * SecondsInMinute * MinutesInHour);

                remainingFrames -= Hours * (maxFrameValue * SecondsInMinute * MinutesInHour);

                Minutes = remainingFrames / (maxFrameValue * SecondsInMinute);

                remainingFrames -= Minutes * (maxFrameValue * SecondsInMinute);

                Seconds = remainingFrames / maxFrameValue;

                remainingFrames -= Seconds * maxFrameValue;

                Frames = remainingFrames;
            }
        }
        /// <summary>
        /// Each accessor retries CompareExchange until no other thread replaced the delegate
        /// between its read and its write, so concurrent add or remove calls are not lost.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                EventHandler handler;
                EventHandler sub;
                do
                {
                    handler = this.valueChanged;
                    sub = (EventHandler)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, sub, handler) != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler sub;
                do
                {
                    handler = this.valueChanged;
                    sub = (EventHandler)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, sub, handler) != handler);
            }
        }

        /// <summary>
        /// Raised once per field that changes, so one assignment with carries can raise several
        /// events.
        /// </summary>
        protected void OnChanged()
        {
            if (this.valueChanged != null)
            {
                this.valueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Frames become milliseconds with truncation, e.g. 12 frames at 25 fps is 480 ms; days are
        /// always zero.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return new TimeSpan(0, Hours, Minutes, Seconds, Frames * 1000 / BranoliaFrameRateConverter.GetFrameRateValue(FrameRate));
            }
            set
            {
                // Each assigned part is in range, since milliseconds below 1000 give frames below
                // fps, so no carry runs; Disabled is left alone.
                int maxFrameValue = BranoliaFrameRateConverter.GetFrameRateValue(FrameRate);

                // frames
                Frames = maxFrameValue * value.Milliseconds / 1000;

                // seconds
                Seconds = value.Seconds;

                // minutes
                Minutes = value.Minutes;

                // hours
                Hours = value.Hours;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// D2 is a minimum width, so 100 hours prints three digits.
        /// </summary>
        public override string ToString()
        {
            if (Disabled)
            {
                return string.Format("Disabled");
            }
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", Hours, Minutes, Seconds, Frames);
        }

        /// <summary>
        /// With equal rates the sum is exact, e.g. at 25 fps 00:00:01.20 plus 00:00:00.10 is 55
        /// frames, 00:00:02.05.
        /// </summary>
        public void Add(TimecodeTime increment)
        {
            if (FrameRate == increment.FrameRate)
            {
                TotalFrames += increment.TotalFrames;
                return;
            }

            // With differing rates, the time parts add with carrying, while the increment's frame
            // number is added unscaled and capped at fps minus one.
            Hours += increment.Hours;
            Minutes += increment.Minutes;
            Seconds += increment.Seconds;

            int frameNum = increment.Frames + Frames;
            int maxFrameValue = BranoliaFrameRateConverter.GetFrameRateValue(FrameRate);
            if (frameNum >= maxFrameValue)
            {
                Frames = maxFrameValue - 1;
            }
            else
            {
                Frames = frameNum;
            }
        }

        /// <summary>
        /// The TotalFrames setter clamps a negative difference to 00:00:00.00.
        /// </summary>
        public void Subtract(TimecodeTime decrement)
        {
            if (FrameRate == decrement.FrameRate)
            {
                TotalFrames -= decrement.TotalFrames;
                return;
            }

            // The time parts borrow through the setters, while frames floor at zero instead of
            // borrowing.
            Hours -= decrement.Hours;
            Minutes -= decrement.Minutes;
            Seconds -= decrement.Seconds;

            int frameNum = Frames - decrement.Frames;
            if (frameNum < 0)
            {
                Frames = 0;
            }
            else
            {
                Frames = frameNum;
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// A new instance on each call, at whatever DefaultFrameRate holds then, so callers may
        /// change it freely.
        /// </summary>
        public static TimecodeTime Zero
        {
            get
            {
                return new TimecodeTime(0, 0, 0, 0, false, DefaultFrameRate);
            }
        }

        public static TimecodeTime ZeroWithRate(BranoliaFrameRate frameRate)
        {
            return new TimecodeTime(0, 0, 0, 0, false, frameRate);
        }

        /// <summary>
        /// Splits on both ':' and '.', and parts go through the setters, so 00:00:75.00 becomes
        /// 00:01:15.00; time must not be null, since Split runs outside the try.
        /// </summary>
        public static bool TryParse(string time, BranoliaFrameRate frameRate, out TimecodeTime newTimecode, out Exception innerExceptionIfThrown)
        {
            // On a wrong segment count the caller gets back this zero at the requested rate.
            newTimecode = new TimecodeTime(0, 0, 0, 0, false, frameRate);
            innerExceptionIfThrown = null;
            string[] timeSegments = time.Split(new char[] { ':', '.' });

            if (timeSegments.Length == 4)
            {
                try
                {
                    newTimecode.Hours = int.Parse(timeSegments[0]);
                    newTimecode.Minutes = int.Parse(timeSegments[1]);
                    newTimecode.Seconds = int.Parse(timeSegments[2]);

                    int parsedFrames = int.Parse(timeSegments[3]);

                    // Frame correction for legacy show load
                    if (frameRate == BranoliaFrameRate.Fps29DF)
                    {
                        // For Fps29DF, frame 0 or 1 at second zero of a minute that is not a multiple
                        // of ten is stored as frame 2. Every tenth minute keeps the parsed frame.
                        if (parsedFrames == 0 || parsedFrames == 1)
                        {
                            if ((newTimecode.Minutes % 10) != 0 && newTimecode.Seconds == 0)
                            {
                                newTimecode.Frames = 2;
                                return true;
                            }
                        }
                    }
                    newTimecode.Frames = parsedFrames;
                    return true;
                }
                catch (Exception ex)
                {
                    // Catches int.Parse format or overflow failures; the out value becomes Zero at
                    // DefaultFrameRate, not the requested rate.
                    innerExceptionIfThrown = ex;
                    newTimecode = TimecodeTime.Zero;
                    return false;
                }
            }
            innerExceptionIfThrown = new FormatException("Wrong number of segments in string");
            return false;

        }

        /// <summary>
        /// The thrown FormatException carries either the parse failure or the segment-count error
        /// from TryParse.
        /// </summary>
        public static TimecodeTime Parse(string time, BranoliaFrameRate frameRate)
        {
            TimecodeTime timecode;
            Exception innerExceptionIfThrown;

            if (TimecodeTime.TryParse(time, frameRate, out timecode, out innerExceptionIfThrown))
            {
                return timecode;
            }

            throw new FormatException(String.Format("Could not parse the supplied string {0} to TimecodeTime", time), innerExceptionIfThrown);
        }

        /// <summary>
        /// Scales only the frame number, with truncation, and copies the other parts and Disabled;
        /// e.g. frame 12 at 25 fps becomes 12*30/25 = 14 at 30 fps.
        /// </summary>
        public static TimecodeTime ConvertFrameRate(TimecodeTime sourceTime, BranoliaFrameRate newFrameRate)
        {
            int currentFrameRateValue = BranoliaFrameRateConverter.GetFrameRateValue(sourceTime.FrameRate);

            int newFrameRateValue = BranoliaFrameRateConverter.GetFrameRateValue(newFrameRate);

            int adjustedFrames = sourceTime.Frames * newFrameRateValue / currentFrameRateValue;

            TimecodeTime convertedValue = new TimecodeTime(sourceTime.Hours, sourceTime.Minutes, sourceTime.Seconds, adjustedFrames, sourceTime.Disabled, newFrameRate);

            return convertedValue;
        }

        #endregion
        #region IExtensibleDataObject Members

        /// <summary>
        /// Keeps data contract members this type does not know, so they survive a load and save
        /// round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }

    #endregion
}
