/*
 * Exposes a timecode's frame rate as its own menu value. When a different rate is chosen, the
 * parent property's ObservableTimecodeTime is replaced by one converted to that rate.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Editor.Playbacks;

namespace Weltezo.Titan.Controllers
{
    public class TimecodeFrameRateConverter : MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var timecode = value as Weltezo.Acw.Titan.TimecodeTime;
            // Null or non-timecode values show Fps25.
            return timecode != null ? timecode.FrameRate : AcwFrameRate.Fps25;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var timecode = targetParameter.Parent.Value as ObservableTimecodeTime;
            // A new object is built instead of changing the old one. The same object is returned
            // when the rate is unchanged, and null is returned when the parent holds no
            // ObservableTimecodeTime.
            if (timecode != null && timecode.FrameRate != (AcwFrameRate)value) {
                /* always convert the time, we might be changing from ndf to wdf or vice versa */
                timecode = new ObservableTimecodeTime(
                    Weltezo.Acw.Titan.TimecodeTime.ConvertFrameRate(timecode, (AcwFrameRate)value));
            }
            return timecode;
        }
    }
}
