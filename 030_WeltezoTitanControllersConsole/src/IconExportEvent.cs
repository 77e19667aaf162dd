/*
 * Carries the export destination and icon number as settable properties for an event handler to
 * read.
 */
using System;

namespace Weltezo.Titan.Controllers.Console
{
    public class IconExportEvent : EventArgs
    {
        public string Destination { get; set; }
        public int IconId { get; set; }

        public IconExportEvent(string destination, int iconId)
        {
            Destination = destination;
            IconId = iconId;
        }
    }
}
