/*
 * View model for one cell in a grid of sub-fixtures. It adds a column, a row, an empty flag and a
 * short legend to the fixture handle view model. A cell counts as empty until IsEmpty is set
 * false. An empty cell is never master and has cell number 0. DMX addresses are hidden.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public class SubFixtureViewModel : FixtureHandleViewModel
    {
        public SubFixtureViewModel()
        {
            this.ShowDmxAddress = false;
        }

        private int cellColumn = 0;
        public int CellColumn
        {
            get
            {
                return this.cellColumn;
            }
            set
            {
                this.cellColumn = value;
                this.OnPropertyChanged("CellColumn");
            }
        }

        private int cellRow = 0;
        public int CellRow
        {
            get
            {
                return this.cellRow;
            }
            set
            {
                this.cellRow = value;
                this.OnPropertyChanged("CellRow");
            }
        }

        public bool IsMaster
        {
            get
            {
                // A SuperId of 0 marks the master. Empty cells are never master.
                return !this.IsEmpty && this.FixtureInfo.FixtureInfo.SuperId == 0;
            }
        }

        public int CellNumber
        {
            get
            {
                // Takes the last element of the user number: a user number with parts 12 and 3
                // gives 3. An empty user number or an empty cell gives 0.
                if (!this.IsEmpty)
                {
                    if (FixtureInfo.FixtureInfo.UserNumber.Length > 0)
                    {
                        AcwUserNumber userNumber = FixtureInfo.FixtureInfo.UserNumber;
                        return userNumber[FixtureInfo.FixtureInfo.UserNumber.Length-1];
                    }
                }
                return 0;
            }
        }

        private bool isEmpty = true;
        public bool IsEmpty
        {
            get
            {
                return this.isEmpty;
            }
            set
            {
                this.isEmpty = value;
                this.OnPropertyChanged("IsEmpty");
            }
        }

        protected override void FillLegend()
        {
            if (this.Handle != null)
            {
                string description = this.Handle.GetDescription(true);
                // Shortens a non-master's description to just the number when it is exactly "Cell
                // " plus its cell number, so "Cell 3" becomes "3". Masters, and any other
                // description, keep the full text.
                if (!IsMaster && description == "Cell " + CellNumber)
                {
                    this.Legend = CellNumber.ToString();
                }
                else
                {
                    this.Legend = description;
                }
            }
            else
            {
                this.Legend = string.Empty;
            }
        }
    }
}
