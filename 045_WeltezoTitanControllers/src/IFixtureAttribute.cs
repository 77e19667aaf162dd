using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// An interface for a wrapper which reads the fixture attribute values from an ACW fixture control state
    /// </summary>
    public interface IFixtureAttribute : IAttribute
    {
        /// <summary>
        /// Gets the id of the TiNet fader control
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        int ControlId { get; }

        /// <summary>
        /// Gets the control state.
        /// </summary>
        /// <value>
        /// The state of the control.
        /// </value>
        IControlStateInfo ControlInfo { get; }

        /// <summary>
        /// Get the id of the DMX fixture/Control 
        /// </summary>
        /// <value>
        /// The fixture id.
        /// </value>
        int FixtureId { get; }

        /// <summary>
        /// Occurs when [filtered functions changed].
        /// </summary>
        event EventHandler FilteredFunctionsChanged;

        /// <summary>
        /// Gets the functions.
        /// </summary>
        /// <value>
        /// The functions.
        /// </value>
        List<FixtureFunction> Functions { get; }

        /// <summary>
        /// Occurs when the selected function of an attribute changes.
        /// </summary>
        event EventHandler<Handles.EventArgs<bool>> SelectedFunctionChanged;

        /// <summary>
        /// Invoked when the handle is updated with new programmer levels.
        /// </summary>
        event EventHandler ProgrammerChanged;

        /// <summary>
        /// Gets or sets the index of the selected function.
        /// </summary>
        /// <value>
        /// The index of the selected function.
        /// </value>
        int SelectedFunctionIndex { get; set; }

        /// <summary>
        /// Gets the selected function.
        /// </summary>
        /// <value>
        /// The selected function.
        /// </value>
        FixtureFunction SelectedFunction { get; }

        /// <summary>
        /// Gets or sets the fade time.
        /// </summary>
        /// <value>
        /// The fade.
        /// </value>
        AttributeTime Fade { get; set; }

        /// <summary>
        /// Occurs when [fade changed].
        /// </summary>
        event EventHandler<AttributeTimeEventArgs> FadeChanged;

        /// <summary>
        /// Gets or sets the delay time.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        AttributeTime Delay { get; set; }

        /// <summary>
        /// Occurs when [delay changed].
        /// </summary>
        event EventHandler<AttributeTimeEventArgs> DelayChanged;

        /// <summary>
        /// Gets a value indicating whether the value of the control is 0% in the current programmer.
        /// </summary>
        /// <value>
        /// <c>true</c> if [level off]; otherwise, <c>false</c>.
        /// </value>
        bool LevelOff { get; set; }

        /// <summary>
        /// Gets a value indicating whether the 
        /// </summary>
        /// <value>
        /// <c>true</c> if [programmer full]; otherwise, <c>false</c>.
        /// </value>
        bool LevelOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is frozen.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is frozen; otherwise, <c>false</c>.
        /// </value>
        bool Frozen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has playback priority.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has playback priority; otherwise, <c>false</c>.
        /// </value>
        bool PlaybackHasPriority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has limit.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has limit; otherwise, <c>false</c>.
        /// </value>
        bool HasLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="IFixtureAttribute.LevelOn"/> and <see cref="IFixtureAttribute.LevelOff"/> are calulated based on all programmers that are not the context programmer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [level value in programmer]; otherwise, <c>false</c>.
        /// </value>
        bool LevelInContextProgrammer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [level in any programmer].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [level in any programmer]; otherwise, <c>false</c>.
        /// </value>
        bool LevelInAnyProgrammer { get; set; }

        /// <summary>
        /// Gets a value indicating whether [level in ab programmer].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [level in ab programmer]; otherwise, <c>false</c>.
        /// </value>
        bool LevelInABProgrammer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether fade time is specified in any programmer.
        /// </summary>
        /// <value>
        /// <c>true</c> if [fade in programmer]; otherwise, <c>false</c>.
        /// </value>
        bool FadeInProgrammer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether delay time is specified in any programmer.
        /// </summary>
        /// <value>
        /// <c>true</c> if [delay in programmer]; otherwise, <c>false</c>.
        /// </value>
        bool DelayInProgrammer { get; set; }
        /// <summary>
        /// Blocked and unblocked are two separate flags, so both can be set or both cleared at the
        /// same time.
        /// </summary>
        bool IsEffectBlocked { get; set; }
        bool IsEffectUnblocked { get; set; }
    }
}
