using System;
using System.Windows.Forms;
using Weltezo.Screens.Framework;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// GdiScreenManager implements IScreenManager for the GdiScreenView screens.
    /// It controls a ScreenGroup of GdiScreenViews.
    /// </summary>
    public class GdiScreenManager : ScreenManager<ScreenView, ScreenControl>
    {
        // Default the AcwScreenConnector.
        AcwScreenConnector screenConnector = new AcwScreenConnector();

        /// <summary>
        /// Initialise the GdiScreenManager
        /// </summary>
        public GdiScreenManager()
        {
            // Registers the blank control under the same key as ScreenBlankControl.ControlId, so
            // layouts that name "Blank" get a ScreenBlankControl.
            AddControl("Blank", new ScreenControlFactory<ScreenBlankControl>());
        }

        public AcwScreenConnector ScreenConnector
        {
            get
            {
                return screenConnector;
            }

            set
            {
                screenConnector = value;
            }
        }

        /// <summary>
        /// Called by the IScreenMgrHost when a new IScreenView needs to be added to the ScreenGroup
        /// </summary>
        /// <param name="hardwareId">The ID of the SOSC Screen control that will be attached to this view</param>
        /// <param name="group">The Screen group name</param>
        /// <param name="index">The Screen index</param>
        /// <param name="name">The Screen section name</param>
        /// <returns>A Control that is an IScreenView for the specified screen</returns>
        public Control AddScreen(Int32 hardwareId, Int32 hardwareIndex, String group, Int32 index, String name)
        {
            ScreenView newView = new ScreenView(hardwareId, hardwareIndex, group, index);
            // Every view gets the connector current at creation time; assigning ScreenConnector
            // later does not change views already added.
            newView.AcwConnector = ScreenConnector;
            // Pass on to the object owner
            AddScreen(group, index, newView);  // Add to ScreenManager

            return newView;
        }

        public override void ShowAll()
        {
            // The connector is connected before base.ShowAll, so it is already connected when the
            // screens are shown.
            ScreenConnector.ConnectToAcw();
            base.ShowAll();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disconnects only on explicit disposal, never on the finalizer path.
                ScreenConnector.DisconnectFromAcw();
            }

            base.Dispose(disposing);
        }

    }
}
