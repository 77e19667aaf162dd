using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// Not COM-visible like Leds and Panels, so it is for .NET callers only.
    /// </summary>
    [CallbackBehavior(
    ConcurrencyMode = ConcurrencyMode.Multiple,
    UseSynchronizationContext = false )]
    public class Screens : AcwSubscriberBase<IScreenPublisher>, IScreens {
        public Screens() : base( new EndpointAddress( "net.pipe://localhost/UsbExpert/Screens" ) ) {}

        /// <summary>
        /// Draw the specified image to the specified screen layer.
        /// </summary>
        /// <param name="image">The screen image to send to the UsbDriver.</param>
        public void DrawScreen(ScreenImage image) {
            // Unlike Leds and Panels, these methods do not check for a connection, so calling with
            // no connection fails instead of being ignored.
            ConnectedChannel.DrawScreen(image);
        }

        /// <summary>
        /// Set the specified layer as visible or invisible.
        /// </summary>
        /// <param name="visibility">The visibility parameters</param>
        public void LayerVisibility(PanelItemValue visibility) {
            ConnectedChannel.LayerVisibility(visibility);
        }

        /// <summary>
        /// The backlight brightness
        /// </summary>
        /// <param name="level">Brightness level of Backlight</param>
        public void Brightness(PanelItemLevel level) {
            ConnectedChannel.Brightness( level );
        }

        /// <summary>
        /// The screen contrast
        /// </summary>
        /// <param name="level">Contrast Level</param>
        public void Contrast(PanelItemLevel level) {
            ConnectedChannel.Contrast( level );
        }

        /// <summary>
        /// The backlight strength
        /// </summary>
        /// <param name="level">Backlight intensity of screen</param>
        public void LampIntensity(PanelItemLevel level) {
            ConnectedChannel.LampIntensity(level);
        }

        /// <summary>
        /// The colour of the backlight
        /// </summary>
        /// <param name="colour">The Colour of Backlight</param>
        public void LampColour( LedColour colour ) {
            ConnectedChannel.LampColour( colour );
        }

        /// <summary>
        /// The backlight strobe
        /// </summary>
        /// <param name="level">Backlight strobe of Backlight</param>
        public void Backlight( ScreenStrobe level ) {
            // The public name Backlight maps to the Strobe call on the channel.
            ConnectedChannel.Strobe( level );
        }

        /// <summary>
        /// Request the screen properties
        /// Note, if the argument panelId:Index is -1, then it requests the number of screens.
        /// If the count of screens is 0, then the request has failed.
        /// If the count of screens = n, then you will only receive screens that range from 0 &lt;= Index &lt; n in subsequent OnNewProperties events.
        /// </summary>
        /// <param name="panelId">Info of screens</param>
        public void RequestProperties( UsbPanelItem panelId ) {
            // Replies come back through OnNewProperties, not as a return value.
            ConnectedChannel.RequestProperties( panelId );
        }

        /// <summary>
        /// Get the screen properties
        /// </summary>
        /// <param name="properties">The properties of screens</param>
        public void NewProperties( List< ScreenProperties > properties ) {
            ConnectedChannel.NewProperties( properties );
        }

        /// <summary>
        /// The touch operation information.
        /// </summary>
        public void TouchOperation( List<TouchValue> touchOperations ) {
            ConnectedChannel.TouchOperation( touchOperations );
        }

        /// <summary>
        /// Called when a new screen image is needed.
        /// </summary>
        public event PanelItemEventHandler<ScreenImage> OnDrawScreen;

        /// <summary>
        /// Raises the DrawScreen event.
        /// </summary>
        /// <param name="image">The screen image to draw.</param>
        void IScreens.DrawScreen(ScreenImage image) {
            // Each handler raises its event on the WCF callback thread, and with no subscribers
            // the callback is dropped.
            if (OnDrawScreen != null) {
                OnDrawScreen(image);
            }
        }

        /// <summary>
        /// Called when the visibility of a layer changes.
        /// </summary>
        public event PanelItemEventHandler<PanelItemValue> OnLayerVisibility;

        /// <summary>
        /// Raises the LayerVisibility event.
        /// </summary>
        /// <param name="visibility">The visibility parameter</param>
        void IScreens.LayerVisibility(PanelItemValue visibility) {
            if (OnLayerVisibility != null) {
                OnLayerVisibility(visibility);
            }
        }

        /// <summary>
        /// Called when the brightness changes
        /// </summary>
        public event PanelItemEventHandler< PanelItemLevel > OnBrightness;

        /// <summary>
        /// Raises the Brightness event.
        /// </summary>
        /// <param name="level">The brightness level</param>
        void IScreens.Brightness(PanelItemLevel level) {
            if (OnBrightness != null) {
                OnBrightness(level);
            }
        }

        /// <summary>
        /// Called when the contrast changes
        /// </summary>
        public event PanelItemEventHandler< PanelItemLevel > OnContrast;

        /// <summary>
        /// Raises the Contrast event.
        /// </summary>
        /// <param name="level">The contrast level</param>
        void IScreens.Contrast( PanelItemLevel level ) {
            if (OnContrast != null) {
                OnContrast( level );
            }
        }

        /// <summary>
        /// Called when the lamp intensity changes
        /// </summary>
        public event PanelItemEventHandler< PanelItemLevel > OnLampIntensity;

        /// <summary>
        /// Raises the LampIntensity event.
        /// </summary>
        /// <param name="level">The lamp intensity</param>
        void IScreens.LampIntensity(PanelItemLevel level) {
            if (OnLampIntensity != null) {
                OnLampIntensity( level );
            }
        }

        /// <summary>
        /// The LedColour carries the lamp colour for one screen given by PanelId and ItemId.
        /// </summary>
        public event PanelItemEventHandler<LedColour> OnLampColour;

        /// <summary>
        /// Lamp colour is changed
        /// </summary>
        void IScreens.LampColour( LedColour level ) {
            if ( OnLampColour != null ) {
                OnLampColour( level );
            }
        }

        /// <summary>
        /// Called when the strobe changes
        /// </summary>
        public event PanelItemEventHandler<ScreenStrobe> OnStrobe;

        /// <summary>
        /// Raise the screen strobe changes
        /// </summary>
        /// <param name="level">The screen strobe level</param>
        void IScreens.Strobe( ScreenStrobe level ) {
            if ( OnStrobe != null ) {
                OnStrobe( level );
            }
        }

        /// <summary>
        /// Requests the screen properties
        /// </summary>
        public event PanelItemEventHandler<UsbPanelItem> OnRequestProperties;

        /// <summary>
        /// Requests the screen properties from the UsbDriver
        /// </summary>
        /// <param name="panelId">Info of screen properties to request</param>
        void IScreens.RequestProperties( UsbPanelItem panelId ) {
            if (OnRequestProperties != null) {
                OnRequestProperties( panelId );
            }
        }

        /// <summary>
        /// Gets the new properties of the screens
        /// </summary>
        public event PanelItemsEventHandler<ScreenProperties> OnNewProperties;

        /// <summary>
        /// Receives the screen properties from driver
        /// </summary>
        /// <param name="properties">The screen properties to receive</param>
        void IScreens.NewProperties( List<ScreenProperties> properties ) {
            // With Index -1 sent, replies describe the screen count; a count of zero means the
            // request failed.
            if (OnNewProperties != null) {
                OnNewProperties( properties );
            }
        }

        /// <summary>
        /// The touch event args
        /// </summary>
        public event PanelItemsEventHandler<TouchValue> OnTouchOperation;

        /// <summary>
        /// Handlers get the list as received; several fingers can come in one call, told apart by
        /// FingerId.
        /// </summary>
        void IScreens.TouchOperation( List<TouchValue> touchOperations ) {
            if ( OnTouchOperation != null ) {
                OnTouchOperation( touchOperations );
            }
        }
    }
}
