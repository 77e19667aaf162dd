/*
 * A timecode made of hours, minutes, seconds and frames at a given frame rate, with a drop-frame
 * flag. The Frames, Seconds and Minutes setters carry overflow upward, so a large assigned value
 * is normalised across the fields. TryParse, the copy constructor and Infinite write some fields
 * directly, which skips that carry. Infinite is marked by an hours value of Int32.MaxValue, and
 * validation, formatting and comparison treat it specially.
 */
namespace Weltezo.Acw.UsbExpert.Midi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract]
    public class MidiTime : IMidiTime
    {
        private int frames;
        private int seconds;
        private int minutes;
        private int hours;
        /// <summary>
        /// Defaults to 24 frames per second. Changing FrameRate later does not rescale the stored
        /// frames.
        /// </summary>
        private int frameRate = 24;
        private bool dropFrame;

        public MidiTime() 
        {
        }

        /// <summary>
        /// FrameRate is copied first so the Frames setter divides by the source's rate. Hours goes
        /// through the field, which keeps an Infinite source intact because the Hours setter would
        /// reduce it modulo 24.
        /// </summary>
        public MidiTime(MidiTime source)
        {
            this.FrameRate = source.FrameRate;
            this.DropFrame = source.DropFrame;
            this.Frames = source.Frames;
            this.Seconds = source.Seconds;
            this.Minutes = source.Minutes;
            this.hours = source.hours;
        }

        /// <summary>
        /// Example at 25 fps: 01:02:03:04 gives 90000 + 3000 + 75 + 4 = 93079 frames.
        /// </summary>
        public int TotalFrames
        {
            get { return 0 + (Hours * 3600 * FrameRate) + (Minutes * 60 * FrameRate) + (Seconds * FrameRate) + Frames; }
        }

        /// <summary>
        /// Uses a fixed 100 per second plus the raw frame count, whatever the frame rate;
        /// 01:02:03:04 gives 360000 + 12000 + 300 + 4 = 372304. The comparison operators use this
        /// value.
        /// </summary>
        public long TotalTicks
        {
            get { return 0 + (Hours * 3600 * 100) + (Minutes * 60 * 100) + (Seconds * 100) + Frames; }
        }

        [DataMember]
        public int Frames
        {
            get { return frames; }
            // Keeps the remainder and carries whole seconds. At 25 fps, assigning 60 stores 10
            // frames and adds 2 to Seconds, whose setter in turn carries into Minutes and Hours.
            set
            {
                frames = value % FrameRate;
                Seconds += value / FrameRate;
            }
        }

        /// <summary>
        /// Writes the field with no modulo or carry, so the value can exceed FrameRate.
        /// </summary>
        public void SetFramesAbsolute(int frames)
        {
            this.frames = frames;
        }

        [DataMember]
        public int Seconds
        {
            get { return seconds; }
            // Carries whole minutes: assigning 125 stores 5 seconds and adds 2 to Minutes.
            set
            {
                seconds = value % 60;
                Minutes += value / 60;
            }
        }

        [DataMember]
        public int Minutes
        {
            get { return minutes; }
            set
            {
                minutes = value % 60;
                Hours += value / 60;
            }
        }

        [DataMember]
        public int Hours
        {
            get { return hours; }
            // Wraps at 24 with no further carry, so 25 hours becomes 1.
            set { hours = value % 24; }
        }

        public int FrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }

        
        /// <summary>
        /// Serialises FrameRate and DropFrame together, since neither is a data member. On get, 24
        /// gives 0, 25 gives 1, 30 gives 3, and 30 with drop frame gives 2; any other combination
        /// falls through to 1.
        /// </summary>
        [DataMember]
        public int FrameRateIndex
        {
            get {
                if (DropFrame)
                {
                    if (FrameRate == 30)
                        return 2;
                }
                else
                {
                    switch (FrameRate)
                    {
                        case 24: return 0;
                        case 25: return 1;
                        case 30: return 3;
                    }
                }
                return 1; }
            set
            {
                // Clears DropFrame before mapping the index. An index outside 0 to 3 leaves
                // FrameRate unchanged but still clears DropFrame.
                DropFrame = false;
                switch (value)
                {
                    case 0: FrameRate = 24; break;
                    case 1: FrameRate = 25; break;
                    case 2: FrameRate = 30; DropFrame = true; break;
                    case 3: FrameRate = 30; break;

                }
            }
        }

        public bool DropFrame
        {
            get { return dropFrame; }
            set { dropFrame = value; }
        }

        public override string ToString()
        {
            if (IsInfinite())
                return "Forever";
            // Prints two-digit fields such as 01:02:03:04; an Infinite time prints Forever
            // instead.
            return String .Format ("{0:00}:{1:00}:{2:00}:{3:00}",Hours,Minutes,Seconds,Frames);
        }

        /// <summary>
        /// Returns a new instance on each access, so callers may change it freely.
        /// </summary>
        public static MidiTime Zero
        {
            get { return new MidiTime(); }
        }

        public static MidiTime Infinite
        {
            get
            {
                // Sets the hours field directly because the Hours setter would reduce
                // Int32.MaxValue modulo 24.
                return new MidiTime() { hours = Int32.MaxValue};
            }
        }

        public bool IsInfinite()
        {
            return Hours == Int32.MaxValue;
        }

        /// <summary>
        /// Reverses the colon-separated fields so that parts[0] is always frames; two to four
        /// fields are accepted. For example, "10:05:30:12" gives 10 h, 5 min, 30 s and 12 frames,
        /// and "30:12" gives 30 s and 12 frames. The rate stays at the 24 fps default, and value
        /// must not be null.
        /// </summary>
        public static bool TryParse(string value, out MidiTime time)
        {
            time = new MidiTime();
            int intValue;
            List<string> parts = new List<string>();
            foreach (var part in value.Split(':'))
                parts.Insert(0, part);
            // On any failure, time still holds a partly filled instance rather than null.
            if (parts.Count > 4)
                return false;
            if (parts.Count < 2)
                return false;
            // Frames goes through its setter, but seconds, minutes and hours are written directly
            // with no carry. A later field therefore overwrites, rather than adds to, anything the
            // Frames setter carried.
            if (Int32.TryParse(parts[0], out intValue))
                time.Frames = intValue;
            else
                return false;
            if (Int32.TryParse(parts[1], out intValue))
                time.seconds = intValue;
            else
                return false;
            if (parts.Count > 2)
            {
                if (!Int32.TryParse(parts[2], out intValue))
                    return false;
                time.minutes = intValue;
            }
            if (parts.Count > 3)
            {
                if (!Int32.TryParse(parts[3], out intValue))
                    return false;
                time.hours = intValue;
            }
            // After every field has parsed, IsValid's range check decides the result.
            return time.IsValid();
        }

        /// <summary>
        /// An Infinite time always passes. Otherwise frames must lie in 0 to FrameRate inclusive,
        /// seconds and minutes in 0 to 59, and hours in 0 to 24.
        /// </summary>
        public bool IsValid()
        {
            if (IsInfinite())
                return true;
            if (Frames<0 || Frames > FrameRate)
                return false;
            if (Seconds<0 || Seconds > 59)
                return false;
            if (Minutes<0 || Minutes > 59)
                return false;
            if (Hours < 0 || Hours > 24)
                return false;
            return true;
        }

        /// <summary>
        /// Infinite is greater than any finite time, and two Infinite values compare neither
        /// greater nor smaller. Finite values compare by TotalTicks.
        /// </summary>
        public static bool operator >(MidiTime a, MidiTime b)
        {
            if (b.IsInfinite())
                return false;
            if (a.IsInfinite())
                return true;
            return a.TotalTicks > b.TotalTicks;
        }

        /// <summary>
        /// Mirror of the greater-than operator; a null operand throws NullReferenceException.
        /// </summary>
        public static bool operator <(MidiTime a, MidiTime b)
        {
            if ( a.IsInfinite())
                return false;
            if (b.IsInfinite())
                return true;
            return a.TotalTicks < b.TotalTicks;
        }
    }
}
