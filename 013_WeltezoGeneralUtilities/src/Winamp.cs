/*
 * Controls an external player by finding its top-level window by class name and sending it user32
 * messages. Queries and settings go through a private SendMessage that sends WM_USER with a
 * request code and argument, returning the reply or -1 when no window exists. SendCommand posts
 * playback commands as WM_COMMAND. TimecodeTime packs the one-based track number into the hour
 * part of a TimeSpan and the in-track position into the rest. TrackPosition keeps its last reading
 * in a static field to smooth small backward jumps.
 */
using System;
using System.Runtime.InteropServices;

namespace Weltezo.General.Utilities
{
    public static class Winamp
    {
        #region Constants
        const string WindowClassName = "Winamp v1.x";
        const int GET_VALUE = -666;
        const uint WM_COMMAND = 0x0111;
        const uint WM_USER = 0x0400;
        #endregion

        #region Winapi
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, IntPtr lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Utility
        /// <summary>
        /// FindWindow runs on every call with no caching; a zero window name matches any title of
        /// that class.
        /// </summary>
        static bool GetWindow(out IntPtr winampHandle) => (winampHandle = FindWindow(WindowClassName, IntPtr.Zero)) != IntPtr.Zero;
        /// <summary>
        /// Last accepted output time in milliseconds, used only by the TrackPosition getter.
        /// </summary>
        static int previousTime;
        /// <summary>
        /// The request code travels in lParam and the argument in wParam; the reply is truncated to
        /// int.
        /// </summary>
        static int SendMessage(IPC message, int wParam = 0)
        {
            if (!GetWindow(out IntPtr winampHandle)) return -1;
            return (int)SendMessage(winampHandle, WM_USER, new IntPtr(wParam), new IntPtr((int)message)).ToInt64();
        }
        /// <summary>
        /// Posting does not wait, so true means only that the message was queued.
        /// </summary>
        public static bool SendCommand(Command command)
        {
            if (!GetWindow(out IntPtr winampHandle)) return false;
            return PostMessage(winampHandle, WM_COMMAND, new IntPtr((int)command), IntPtr.Zero);
        }
        #endregion

        #region Properties
        static int NumberOfTracks => SendMessage(IPC.GETLISTLENGTH);
        public static int CurrentTrack
        {
            // Shifted by one so tracks are one-based, and the setter undoes it; with no window, -1
            // + 1 gives 0.
            get { return SendMessage(IPC.GETLISTPOS) + 1; }
            set { SendMessage(IPC.SETPLAYLISTPOS, value - 1); }
        }
        /// <summary>
        /// Set to the current UTC time on each TrackPosition read, marking when the last sample was
        /// taken.
        /// </summary>
        public static TimeSpan TimecodeTimeTimestamp { get; set; }
        public static TimeSpan TrackPosition
        {
            get
            {
                // return time of currently playing item in playlist;
                var time = Math.Max(SendMessage(IPC.GETOUTPUTTIME), 0);
                // Math.Max turns the -1 of a missing window into 0. A drop of under 50 ms is
                // treated as a glitch and the stored value is kept: previous 10000, read 9980
                // returns 10000, while read 9900 is accepted and stored.
                if (previousTime > time && previousTime - time < 50)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0} - Ignoring Winamp timecode glitch. Read: {1}. Was: {2}. Difference: {3}", DateTime.UtcNow.ToString("hh:mm:ss.fffffff"), time, previousTime, time - previousTime));
                    time = previousTime;
                }
                else
                {
                    previousTime = time;
                }
                TimecodeTimeTimestamp = TimeSpan.FromTicks(DateTime.UtcNow.Ticks);
                return TimeSpan.FromMilliseconds(time);
            }
            set { SendMessage(IPC.JUMPTOTIME, (int)value.TotalMilliseconds); }
        }
        public static TimeSpan TimecodeTime
        {
            get
            {
                // Return elapsed playing time
                int timecode = CurrentTrack;
                if (timecode == 0) return TimeSpan.Zero;
                // Track 3 at 90 seconds gives 3:01:30; track 0, as with no window, gives zero.
                return TimeSpan.FromHours(timecode) + TrackPosition;
            }
            set
            {
                // Jumps to a point in time with the playing playlist.
                // Hour portion of given timespan represents playlist track.
                // Remainder is passed on to winamp to be used as the playback position within given track.
                // If hour portion does not equate to a valid track no track change occurs.
                int hours = (int)value.TotalHours;
                // (int)TotalHours truncates toward zero, so values under one hour, negatives
                // included, skip the track change.
                if (hours > 0) // jump to another track?
                {
                    // clamp hours according to available tracks
                    hours = Math.Min(hours, NumberOfTracks);
                    // After clamping, 5:00:10 with 3 tracks selects track 3, and subtracting three
                    // hours leaves 2:00:10 as the position.
                    if (hours != CurrentTrack) // track jump?
                    {
                        CurrentTrack = hours;

                        // State is read before Stop so the earlier play state can be restored,
                        // with a 50 ms sleep before the position is sent.
                        PlayState oldState = State;
                        SendCommand(Command.Stop);
                        switch (oldState)
                        {
                            case PlayState.Playing:
                                SendCommand(Command.Play);
                                System.Threading.Thread.Sleep(50);
                                break;
                            case PlayState.Paused:
                                // temporarily start playback to ensure playhead follows along.
                                SendCommand(Command.Play);
                                SendCommand(Command.Pause);
                                System.Threading.Thread.Sleep(50);
                                break;
                            default:
                                // remain stopped
                                break;
                        }
                    }
                    // timespan is now the position within the track
                    value -= TimeSpan.FromHours(hours);
                }
                // Sent as whole milliseconds, 1:30 becoming 90000.
                TrackPosition = value;
            }
        }
        /// <summary>
        /// Each read sends a fresh request; replies other than 0, 1 and 3 have no named member.
        /// </summary>
        public static PlayState State => (PlayState)SendMessage(IPC.ISPLAYING);
        public static bool IsPlaying => State == PlayState.Playing;
        public static bool IsStopped => State == PlayState.Stopped;
        public static int Volume
        {
            // Reading sends GET_VALUE through the same request the setter uses with a real value.
            get { return SendMessage(IPC.SETVOLUME, GET_VALUE); }
            set { SendMessage(IPC.SETVOLUME, value); }
        }
        public static int Pan
        {
            get { return SendMessage(IPC.SETPANNING, GET_VALUE); }
            set { SendMessage(IPC.SETPANNING, value); }
        }
        public static RepeatMode Repeat
        {
            // Bit 0 comes from the repeat reply and bit 1 from manual advance: replies 1 and 1
            // give 3, Track. With no window, both are -1, and so is the result.
            get { return (RepeatMode)(SendMessage(IPC.GET_REPEAT) | (SendMessage(IPC.GET_MANUALPLADVANCE) << 1)); }
            set
            {
                // Track (3) sends 1 to both requests; ManualAdvance (2) sends 0 and then 1.
                SendMessage(IPC.SET_REPEAT, (int)value & 1);
                SendMessage(IPC.SET_MANUALPLADVANCE, (int)value >> 1);
            }
        }
        /// <summary>
        /// Equalizer holds no state, and each of its members calls the outer SendMessage.
        /// </summary>
        public static Equalizer EQ = new Equalizer();
        #endregion

        public class Equalizer
        {
            /// <summary>
            /// Band goes in bits 16 to 23 and value in the low 16 bits, ORed with a fixed high
            /// byte: band 10 with value 40 gives 0xDB0A0028.
            /// </summary>
            private void SetBand(byte band, UInt16 value) => SendMessage(IPC.SETEQDATA, (int)((((uint)band << 16) | value) | 0xDB000000u));
            public int this[int band]
            {
                get { return SendMessage(IPC.GETEQDATA, band); }
                // Band is cast to byte and value to ushort, so out-of-range inputs are truncated;
                // indexes 10 to 12 are also used by the properties below.
                set { SetBand((byte)band, (ushort)value); }
            }
            public int Preamp
            {
                get { return SendMessage(IPC.GETEQDATA, 10); }
                set { SetBand(10, (ushort)value); }
            }
            public bool Enabled
            {
                get { return SendMessage(IPC.GETEQDATA, 11) != 0; }
                set { SetBand(11, (ushort)(value ? 1 : 0)); }
            }
            public bool Autoload
            {
                get { return SendMessage(IPC.GETEQDATA, 12) != 0; }
                set { SetBand(12, (ushort)(value ? 1 : 0)); }
            }
        }

        #region Enums
        public enum Command
        {
            PreviousTrack = 40044,
            NextTrack = 40048,
            Play = 40045,
            Pause = 40046,
            Stop = 40047,
            FadeStop = 40147,
            StopAfterTrack = 40157,
            Forward5sec = 40148,
            Rewind5sec = 40144,
            StartOfPlaylist = 40154,
            EndOfPlaylist = 40158,
            DisplayOpenFile = 40029,
            DisplayURL = 40155,
            DisplayFileInfo = 40188
        }
        /// <summary>
        /// Private request codes sent with WM_USER, reached only through the properties.
        /// </summary>
        enum IPC
        {
            STARTPLAY = 102,
            ISPLAYING = 104,
            GETOUTPUTTIME = 105,
            JUMPTOTIME = 106,
            SETPLAYLISTPOS = 121,
            SETVOLUME = 122,
            SETPANNING = 123,
            GETLISTLENGTH = 124,
            GETLISTPOS = 125,
            GETEQDATA = 127,
            SETEQDATA = 128,

            #region Repeat/Advance
            GET_REPEAT = 251,
            SET_REPEAT = 253,
            GET_MANUALPLADVANCE = 634,
            SET_MANUALPLADVANCE = 635
            #endregion
        }
        public enum PlayState
        {
            Stopped = 0,
            Playing,
            Paused = 3
        }
        /// <summary>
        /// Implicit numbering makes Playlist and On both 1 and Track 3, equal to Playlist |
        /// ManualAdvance.
        /// </summary>
        [Flags]
        public enum RepeatMode
        {
            Off = 0,
            Playlist,
            On = 1,
            ManualAdvance,
            Track
        }
        #endregion
    }
}
