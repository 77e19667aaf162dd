/*
 * Pairs a fixture control's state with a ControlTimes value; both are set only in the constructor,
 * and other code can read them but not change them.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor
{
    #region ControlTime

    class ControlTime
    {
        public ControlTime(FixtureControlStateInfo control, ControlTimes time)
        {
            Control = control;
            Time = time;
        }

        public FixtureControlStateInfo Control { get; private set; }

        public ControlTimes Time { get; private set; }
    }

    #endregion
}
