/*
 * Carries one GPIO pin change as a trigger stimulus: PortGroup and Pin become the stimulus Group
 * and Index, IOState holds the pin level, and GPIOStimulusAdaptor builds the key from group and
 * index.
 */
using System.Collections.Generic;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class GPIOChangeEvent : Stimulus
    {
        #region Fields

        private int pin;

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to the no-group value, so an event whose port group is never set still has a
        /// group for its key.
        /// </summary>
        private string portGroup = PanelItem.NoGroupValue;

        public string PortGroup
        {
            get { return portGroup; }
            set { portGroup = value; }
        }

        public int Pin
        {
            get { return pin; }
            set { pin = value; }
        }

        public bool IOState { get; set; }

        public override IEnumerable<string> Keys
        {
            get { return GPIOStimulusAdaptor.GetKeys(this); }
        }

        public override string ClassName { get { return "GPIO"; } }

        public override string Group
        {
            get { return portGroup; }
        }

        public override int Index
        {
            get { return pin; }
        }
        #endregion
    }
}
