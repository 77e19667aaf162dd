/*
 * Enumerations for the capture visualiser covering edit modes, camera slots and actions, preset
 * views, rendering quality options and load status.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public enum VisualiserEditAction
    {
        None,
        CameraPosition,
        CameraOrientation,
        CameraOrbit,
        FixturePosition,
        FixtureScale,
        FixtureRotate
    }

    public enum AvailableCameras
    {
        Camera1,
        Camera2,
        Camera3,
        Camera4,
        Camera_None
    }

    public enum CameraActions
    {
        None,
        Position,
        Orientation,
        Orbit
    }

    public enum CaptureCameraPresetPosition
    {
        None,
        FrontView,
        TopView,
        LeftSideView,
        RightSideView
    }

    public enum CaptureRenderingSettingsOption
    {
        /// <summary>
        /// Simple is 4, not 3, so any code that stores or converts these by number must keep that
        /// value.
        /// </summary>
        Low = 0,
        Medium = 1,
        High = 2,
        Simple = 4
    }

    public enum CaptureStatus
    {
        /// <summary>
        /// No member has the value 1; the other states run from 2 to 8.
        /// </summary>
        Loaded = 0,
        LibraryError = 2,
        CaptureError = 3,
        SizeError = 4,
        FileError = 5,
        Syncing = 6,
        Unavailable = 7,
        CaptureFixturesError = 8
    }

}
