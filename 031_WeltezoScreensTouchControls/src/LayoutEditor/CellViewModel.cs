/*
 * Holds one cell of a fixture: its grid position, top and bottom flags and the user number shown
 * for it. Assigning Handle feeds Info, which subscribes to the fixture state's Updated event and
 * copies the user number on each update. Only UserNumber raises PropertyChanged. Dispose clears
 * Handle and Info so the subscription is dropped.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public class CellViewModel : ViewModelBase
    {
        #region Properties

        private AcwFixtureLocation location;
        
        public AcwFixtureLocation Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                }
            }
        }

        private AcwFixtureLocation rotatedLocation;

        /// <summary>
        /// A non-null value copies its XPosition and YPosition into X and Y. Null is stored but
        /// leaves X and Y at their last values. Location, by contrast, is stored without touching X
        /// or Y.
        /// </summary>
        public AcwFixtureLocation RotatedLocation
        {
            get { return rotatedLocation; }

            set
            {
                rotatedLocation = value;
                if (rotatedLocation != null)
                {
                    X = rotatedLocation.XPosition;
                    Y = rotatedLocation.YPosition;
                }

            }
        }

        FixtureHandle handle;

        /// <summary>
        /// A new handle brings its Info along, and null clears Info. Assigning the same handle
        /// again does nothing.
        /// </summary>
        public FixtureHandle Handle
        {
            get { return handle; }
            set
            {
                if (handle != value)
                {
                    handle = value;
                    if (handle != null)
                    {
                        Info = handle.Info;
                    }
                    else
                    {
                        Info = null;
                    }
                }
            }
        }

        FixtureStateInfo info;

        /// <summary>
        /// Moves the Updated subscription from the old state object to the new one before
        /// refreshing, so only the current object pushes updates into this cell.
        /// </summary>
        protected FixtureStateInfo Info
        {
            get { return info; }
            set
            {
                if (info != value)
                {
                    if (info != null)
                    {
                        info.Updated -= info_Updated;
                    }

                    info = value;

                    if (info != null)
                    {
                        info.Updated += info_Updated;
                    }

                    // Runs even when the new value is null, but OnInfoUpdated then leaves
                    // UserNumber at its previous value.
                    OnInfoUpdated();
                }
            }
        }

        void info_Updated(object sender, System.EventArgs e)
        {
            OnInfoUpdated();
        }

        protected void OnInfoUpdated()
        {
            if(Info != null)
            {
                UserNumber = Info.FixtureInfo.UserNumber;
            }
        }

        /// <summary>
        /// X, Y, IsTopCell and IsBottomCell raise no change notification when set.
        /// </summary>
        double x;

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        double y;

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        bool isTopCell;

        public bool IsTopCell
        {
            get { return isTopCell; }
            set { isTopCell = value; }
        }


        bool isBottomCell;

        public bool IsBottomCell
        {
            get { return isBottomCell; }
            set { isBottomCell = value; }
        }

        AcwUserNumber userNumber;

        public AcwUserNumber UserNumber
        {
            get { return userNumber; }
            set
            {
                // PropertyChanged fires only when the new value differs from the stored one.
                if( userNumber != value)
                {
                    userNumber = value;
                    OnPropertyChanged("UserNumber");
                }
            }
        }

        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();

            Handle = null;
            // Handle = null already clears Info when a handle was set. This line also drops a
            // subscription made through Info alone.
            Info = null;
        }
    }
}
