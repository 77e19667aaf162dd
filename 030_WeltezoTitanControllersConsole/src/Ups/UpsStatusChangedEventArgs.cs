/*
 * Carries a UPS battery state and its reported time remaining with a status change event.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.Ups
{
    public class UpsStatusChangedEventArgs : EventArgs
    {
        public Acw.UsbExpert.Ups.UpsBatteryState Status { get; set; }
        public TimeSpan UpsTimeRemaining { get; set; }
    }
}
