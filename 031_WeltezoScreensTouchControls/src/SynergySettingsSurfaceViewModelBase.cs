/*
 * Holds the state shared by matched and unmatched surface view models: a connection offset and
 * point, a server name, and the output assignment text that each subclass fills in. Every setter
 * raises a change notification only when the value actually changes.
 */
using System.Windows;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class SynergySettingsSurfaceViewModelBase :SynergySettingsSurfaceItemViewModel
    {
        /// <summary>
        /// Starts at 0.5 until a caller sets a different value.
        /// </summary>
        private double connectionOffset = 0.5;
        public double ConnectionOffset
        {
            get => connectionOffset;
            set
            {
                if (connectionOffset != value)
                {
                    connectionOffset = value;
                    OnPropertyChanged(nameof(ConnectionOffset));
                }
            }
        }

        private Point connectionPoint;
        public Point ConnectionPoint
        {
            get => connectionPoint;
            set
            {
                // Point equality compares X and Y, so setting the same coordinates again raises no
                // notification.
                if (connectionPoint != value)
                {
                    connectionPoint = value;
                    OnPropertyChanged(nameof(ConnectionPoint));
                }
            }
        }

        private string serverName = string.Empty;
        public string ServerName
        {
            get => serverName;
            set
            {
                if (serverName != value)
                {
                    serverName = value;
                    OnPropertyChanged(nameof(ServerName));
                }
            }
        }

        /// <summary>
        /// Empty means no outputs are assigned; otherwise it holds one-based output numbers in
        /// parentheses.
        /// </summary>
        private string outputAssignmentDisplay = string.Empty;
        public string OutputAssignmentDisplay
        {
            get => outputAssignmentDisplay;
            set
            {
                if (outputAssignmentDisplay != value)
                {
                    outputAssignmentDisplay = value;
                    OnPropertyChanged(nameof(OutputAssignmentDisplay));
                }
            }
        }
    }
}
