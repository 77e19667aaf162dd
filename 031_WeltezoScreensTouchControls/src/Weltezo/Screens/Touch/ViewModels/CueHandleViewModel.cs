/*
 * View model for a handle whose state info is MemoryStateInfo. When state is filled, it copies the
 * cue's attribute groups and a spaced form of its cue mode name, then hands on to the base fill.
 * Delay and out times are switched off for this handle type. Mode and FirstShapeName raise a
 * change notification only when the new value differs.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Diagnostics.CodeAnalysis;
namespace Weltezo.Screens.Touch.ViewModels
{
    public class CueHandleViewModel : PlaybackHandleViewModel
    {
        private string mode;
        private string firstShapeName = "";

        public CueHandleViewModel()
        {
            
        }

        public Weltezo.Titan.Controllers.Info.MemoryStateInfo Info
        {
            get
            {
                // The as-cast gives null when the base info is of another type.
                return base.Info as Titan.Controllers.Info.MemoryStateInfo;
            }
        }

        protected override void FillStateInfo()
        {
            PlaybackCueInformation cueInformation = Info.Cue;
            if (cueInformation != null)
            {
                this.AttributeMask = cueInformation.AttributeGroups;
                // Enum.GetName returns the declared name of the cue mode value.
                this.Mode = System.Enum.GetName(typeof(Acw.Titan.AcwCueMode), cueInformation.Mode);
                // Puts a space after the fourth character, for example "AbcdEfg" becomes "Abcd
                // Efg". The name must have at least four characters or Insert throws.
                this.Mode = this.Mode.Insert(4, " ");
            }
            base.FillStateInfo();
        }

        protected override bool DisplayDelayOutTimes
        {
            get
            {
                // Always false for cue handles, whatever the base class does with this flag.
                return false;
            }
        }

        public string Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                if (mode != value)
                {
                    mode = value;
                    this.OnPropertyChanged("Mode");
                }
            }
        }

        public string FirstShapeName
        {
            get
            {
                return firstShapeName;
            }
            set
            {
                if (firstShapeName != value)
                {
                    firstShapeName = value;
                    this.OnPropertyChanged("FirstShapeName");
                }
            }
        }

    }
}
