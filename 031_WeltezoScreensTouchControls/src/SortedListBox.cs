/*
 * List box whose SortDescription setter also pushes the value into the items view's sort list.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    public class SortedListBox : ListBox
    {
        System.ComponentModel.SortDescription sortDescription;

        public System.ComponentModel.SortDescription SortDescription
        {
            get
            {
                return this.sortDescription;
            }
            set
            {
                this.sortDescription = value;

                if (Items != null)
                {
                    // Earlier descriptions are not removed, so each assignment adds one more sort
                    // key after the ones already present.
                    this.Items.SortDescriptions.Add(this.sortDescription);
                }
            }
        }
    }


}
