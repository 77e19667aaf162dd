/*
 * Shows whether one processing slot holds a line and how heavily it is used. SetLineInfo fills it
 * from line information and clears it when given null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Touch.Controls.Diagnostics
{
    public class ProcessSlotViewModel : ViewModelBase
    {
        private bool isSlotInUse;

        public bool IsSlotInUse
        {
            get { return this.isSlotInUse; }
            set
            {
                if (this.isSlotInUse != value)
                {
                    this.isSlotInUse = value;
                    this.OnPropertyChanged("IsSlotInUse");
                }
            }
        }
        private float utilisation;
        public float Utilisation
        {
            get { return this.utilisation; }
            set
            {
                if (this.utilisation != value)
                {
                    this.utilisation = value;
                    this.OnPropertyChanged("Utilisation");
                }
            }
        }

        /// <summary>
        /// A null line means the slot is free, so ClearLine marks it unused and sets utilisation to
        /// zero.
        /// </summary>
        internal void SetLineInfo(AcwLineInformation line)
        {
            if (line == null)
            {
                this.ClearLine();
            }
            else
            {
                this.IsSlotInUse = true;
                // Utilisation is copied as given, with no scaling.
                this.Utilisation = line.Utilisation;
            }
        }

        internal void ClearLine()
        {
            this.IsSlotInUse = false;
            this.Utilisation = 0;
        }
    }

}
