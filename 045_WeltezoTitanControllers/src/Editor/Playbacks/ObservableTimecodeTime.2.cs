using System;

using Weltezo.Acw.Titan;

using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    /// <summary>
    /// An observable version of the timecode time pass through class, wraps the timecode entity
    /// </summary>
    public class ObservableTimecodeTime : TimecodeTime, IChangeNotify
    {
        #region Constructor

        /// <summary>
        /// Copy Constructor. Initializes a new instance of the <see cref="ObservableTimecodeTime"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public ObservableTimecodeTime(TimecodeTime source)
            : base(source)
        {
        }

        #endregion
        #region IValueChange notify implementation

        /// <summary>
        /// Occurs when [value changed].
        /// </summary>
        event EventHandler IChangeNotify.ValueChanged
        {
            // The explicit interface event forwards to the inherited ValueChanged event.
            add { this.ValueChanged += value; }
            remove { this.ValueChanged -= value; }
        }

        #endregion
    }
}
