/*
 * Exposes the set list id of a handle's info: after the base update, SetListId takes the id from
 * SetListStateInfo, or -1 when either the state info or its nested set list info is missing, and
 * notifies only on a real change.
 */
using Weltezo.Acw.Titan.Entities;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public class SetListViewModel : HandleViewModel
    {
        public SetListStateInfo SetListInfo
        {
            // The direct cast throws InvalidCastException if Info is another type; a null Info
            // passes through as null.
            get { return (SetListStateInfo)Info; }
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            if (SetListInfo != null && SetListInfo.SetListInfo != null)
            {
                SetListId = SetListInfo.SetListInfo.Id;
            }
            else
            {
                // -1 is the value for no set list, so bindings can tell it apart from a real id.
                SetListId = -1;
            }
        }


        private int setListId;
        public int SetListId
        {
            get { return setListId; }
            set
            {
                if (setListId != value)
                {
                    setListId = value;
                    OnPropertyChanged("SetListId");
                }
            }
        }
    }
}
