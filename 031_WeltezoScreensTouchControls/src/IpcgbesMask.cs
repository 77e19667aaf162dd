/*
 * Holds one attribute group flag together with its display state: whether it is the current
 * selection, and whether it has values in the live, AB or blind programmer. Each property raises
 * PropertyChanged only when its value actually changes, so bound templates update without
 * redundant notifications. The three programmer flags can only be changed through SetInProgrammer.
 */
using Weltezo.Acw.Titan;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    public class IpcgbesMask : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The programmer flags start with programmerState for live and false for AB and blind.
        /// </summary>
        public IpcgbesMask(AcwRecordMask item, Boolean programmerState, Boolean currentMask)
        {
            IpcgbesMaskItem = item;
            InProgrammer = programmerState;
            IsCurrentMask = currentMask;
            InAbProgrammer = false;
        }
        
        private AcwRecordMask ipcgbesMaskItem;
        public AcwRecordMask IpcgbesMaskItem
        {
            get
            {
                return this.ipcgbesMaskItem;
            }
            set
            {
                if (this.ipcgbesMaskItem != value)
                {
                    this.ipcgbesMaskItem = value;
                    this.NotifyPropertyChanged("IpcgbesMaskItem");
                }
            }
        }

        private bool inProgrammer;
        public bool InProgrammer
        {
            get
            {
                return this.inProgrammer;
            }
            // Private, so callers must go through SetInProgrammer, which keeps the three
            // programmer flags consistent.
            private set
            {
                if (this.inProgrammer != value)
                {
                    this.inProgrammer = value;
                    this.NotifyPropertyChanged("InProgrammer");
                }
            }
        }

        private bool inAbProgrammer;
        public bool InAbProgrammer
        {
            get
            {
                return this.inAbProgrammer;
            }
            private set
            {
                if (this.inAbProgrammer != value)
                {
                    this.inAbProgrammer = value;
                    this.NotifyPropertyChanged("InAbProgrammer");
                }
            }
        }

        private bool inBlindProgrammer;
        public bool InBlindProgrammer
        {
            get
            {
                return this.inBlindProgrammer;
            }
            private set
            {
                if (this.inBlindProgrammer != value)
                {
                    this.inBlindProgrammer = value;
                    this.NotifyPropertyChanged("InBlindProgrammer");
                }
            }
        }

        /// <summary>
        /// Leaves at most one of the three flags true: AB mode ranks above blind and blind above
        /// live. The chosen flag takes newValue and the other two are cleared. For example, (true,
        /// false, true) sets only InBlindProgrammer, while (false, true, false) clears all three.
        /// </summary>
        public void SetInProgrammer(bool newValue, bool inABMode, bool inBlindMode)
        {
           if (inABMode)
           {
            InAbProgrammer = newValue;
            InProgrammer = false;
            InBlindProgrammer = false;
           }
            else if (inBlindMode)
            {
                InProgrammer = false;
                InAbProgrammer = false;
                InBlindProgrammer = newValue;
            }
            else
            {
                InProgrammer = newValue;
                InAbProgrammer = false;
                InBlindProgrammer = false;
            }
        }

        /// <summary>
        /// Set and cleared by the owning display according to the selected group.
        /// </summary>
        private bool isCurrentMask;
        public bool IsCurrentMask
        {
            get
            {
                return this.isCurrentMask;
            }
            set
            {
                if (this.isCurrentMask != value)
                {
                    this.isCurrentMask = value;
                    this.NotifyPropertyChanged("IsCurrentMask");
                }
            }
        }
     }
}
