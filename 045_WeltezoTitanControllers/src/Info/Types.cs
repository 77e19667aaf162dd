using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;

using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface providing a method to find out what programmer
    /// the state information is related to.
    /// </summary>
    public interface IContextStreamStateInfo
    {
        /// <summary>
        /// Gets the programmer stream that the state is currently being applied to.
        /// </summary>
        AcwOutputStream ContextStream { get; }

        /// <summary>
        /// Applies a context for the state information.
        /// </summary>
        /// <param name="programmerStream">Programmer contribution reference.</param>
        void SetContextStream( AcwOutputStream programmerStream );
    }


    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface in such that it provides
    /// access to a fixture's control information.
    /// </summary>
    public interface IControlStateInfo : IStateInfo
    {
        /// <summary>
        /// Gets the tied-in control info.
        /// </summary>
        FixtureControlInformation ControlInfo { get; }

        /// <summary>
        /// Gets the Functions for the Control.
        /// </summary>
        Dictionary<int, FixtureControlFunctionInformation> Functions { get; }
    }


    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface in such that it provides
    /// access to a fixture's control IDs and state info bindings.
    /// </summary>
    public interface IFixtureStateInfo : IStateInfo
    {
        /// <summary>
        /// Gets the fixture ID associated with the state.
        /// </summary>
        int FixtureId { get; }

        /// <summary>
        /// Gets the control IDs associated with the fixture.
        /// </summary>
        IEnumerable<int> ControlIds { get; }

        /// <summary>
        /// Gets the list of control info associated with the fixture.
        /// </summary>
        IEnumerable<IControlStateInfo> Controls { get; }

        /// <summary>
        /// Gets the state of the control that is contained within the fixture.
        /// </summary>
        IControlStateInfo GetControl( int controlId );

        /// <summary>
        /// Event posted when an attribute of the fixture is changed.
        /// </summary>
        event System.EventHandler SelfUpdated;
    }


    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface in such that it provides
    /// access to a handle's level information.
    /// </summary>
    public interface ILevelChangedStateInfo
    {
        /// <summary>
        /// Event used to inform when levels have been changed with Titan.
        /// </summary>
        event System.EventHandler LevelChanged;

        /// <summary>
        /// Called when the inforamtion levels have been changed. Can be overriden to handle special cases.
        /// </summary>
        void OnLevelChanged();
    }

    // ChildUpdated isn't intended for HandleControlGroup, which contains other handles, so no change is needed here.
    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface in such that it provides
    /// access to a handle's children update.
    /// </summary>
    public interface IPlaybackStateInfo : IStateInfo
    {
        /// <summary>
        /// OnChildUpdated matches the EventHandler signature (object, EventArgs), so it can be
        /// attached directly to a child's event.
        /// </summary>
        event System.EventHandler ChildUpdated;
        /// <summary>
        /// Takes sender and EventArgs, so the child raising the update is available to the handler.
        /// </summary>
        void OnChildUpdated( object sender, EventArgs e );

        /// <summary>
        /// SelfUpdated is a different event from IStateInfo.Updated, and subscribing to one does
        /// not subscribe to the other. IFixtureStateInfo declares a SelfUpdated of the same type,
        /// so a class implementing both can satisfy both with one event.
        /// </summary>
        event System.EventHandler SelfUpdated;
        /// <summary>
        /// Takes no arguments, unlike OnChildUpdated, so it cannot be attached to an EventHandler
        /// directly.
        /// </summary>
        void OnSelfUpdated();
    }


    /// <summary>
    /// Supports the <see cref="IStateInfo"/> interface in such that it provides
    /// access to a handle's update propagation.
    /// </summary>
    public interface IStateInfo
    {
        /// <summary>
        /// Event posted when an attribute of the handle has changed.
        /// </summary>
        event System.EventHandler Updated;

        /// <summary>
        /// Called when the information has been updated. Can be overriden to handle special cases.
        /// </summary>
        void OnUpdated();

        /// <summary>
        /// Gets or sets wether the state is stale or not.
        /// </summary>
        bool Stale { get; set; }

        /// <summary>
        /// Marks the state information as having been initialised.
        /// </summary>
        void SignalInitialised();
    }

    /// <summary>
    /// None is value 0 and is the default for an unset trigger type.
    /// </summary>
    public enum TimelineTriggerTypes
    {
        None,
        Playback,
        WaitForGo
    }
}
