/*
 * Device view model for the console on this device, whose ShowName is driven by a SessionShowName
 * that the owner pushes in. SessionBrowserBaseViewModel forwards its own ShowName here, and the
 * FillShowName override makes any refill of the show name reuse that same value.
 */
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.Session
{
    public class LocalDeviceViewModel : SessionDeviceViewModel
    {
        #region Fields
        private string sessionShowName;
        #endregion


        #region Properties
        public string SessionShowName
        {
            get
            {
                return this.sessionShowName;
            }

            set
            {
                if (this.sessionShowName != value)
                {
                    this.sessionShowName = value;
                    // Copies the new value straight into ShowName so the displayed name updates
                    // without waiting for FillShowName; assigning the same string again does
                    // nothing.
                    this.ShowName = this.SessionShowName;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes the show name from the session show name.
        /// </summary>
        protected override void FillShowName()
        {
            this.ShowName = this.SessionShowName;
        }
        #endregion
    }
}
