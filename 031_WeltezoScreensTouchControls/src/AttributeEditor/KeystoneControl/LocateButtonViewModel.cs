/*
 * A button view model that, when clicked, asks ControlSetter to locate the controls whose ids are
 * held in ControlIds.
 */
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    public class LocateButtonViewModel : ButtonViewModel
    {
        private IEnumerable<int> controls;

        public IControlManipulation ControlSetter { get; set; }

        public IEnumerable<int> ControlIds 
        {
            get { return controls; }
            set
            {
                if(controls != value)
                {
                    controls = value;
                }
            }
        }

        /// <summary>
        /// ControlSetter must be assigned before any click; ControlIds is passed on exactly as
        /// stored.
        /// </summary>
        internal override void Click()
        {
            ControlSetter.LocateControls(ControlIds);
        }
    }
}
