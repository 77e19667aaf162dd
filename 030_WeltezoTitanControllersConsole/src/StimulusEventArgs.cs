/*
 * Wraps one Stimulus object so it can travel as event data; the property stays null until
 * assigned.
 */
using System;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console
{
    public class StimulusEventArgs: EventArgs
    {
        Stimulus stimulusData;

        public Stimulus StimulusData
        {
            get { return this.stimulusData; }
            set { this.stimulusData = value; }
        }
    }
}
