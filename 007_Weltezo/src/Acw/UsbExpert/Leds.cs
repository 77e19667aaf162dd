/*
 * Connects to the UsbExpert Leds pipe endpoint and carries LED data both ways. Public methods such
 * as LedLevel pass a list to the connected publisher channel, and the explicit ILeds methods
 * receive the same calls back and raise the matching On* event. WriteLevel, WriteOnOff and
 * WriteColour queue single items into per-kind lists, and Push sends and clears those lists, so
 * Write calls reach the channel only after a Push.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// With ConcurrencyMode.Multiple and no synchronization context, callbacks and the event
    /// handlers they raise may run on several threads at once, not on a UI thread.
    /// </summary>
    [ComVisible( true ), ClassInterface( ClassInterfaceType.None ), Guid( "9D08008F-208F-43AB-B714-218D20A68320" )]
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false )]
    public class Leds : AcwSubscriberBase<ILedPublisher>, ILeds, ILedWriter {
        public Leds() : base( new EndpointAddress( "net.pipe://localhost/UsbExpert/Leds" ) ) {}

        /// <summary>
        /// Pending batches filled by the Write methods; each stays null until its first Write and
        /// is set back to null by Push.
        /// </summary>
        private List<LedValue> levels;
        private List<LedValue> onOff;
        private List<LedColour> colours;

        /// <summary>
        /// When no channel is connected the list is dropped without error; the same check guards
        /// every outgoing method here.
        /// </summary>
        public void LedLevel( List<LedValue> values ) {
            if (ConnectedChannel != null) {
                ConnectedChannel.LedLevel( values );
            }
        }

        public void LedOnOff( List<LedValue> values ) {
            if ( ConnectedChannel != null ) {
                ConnectedChannel.LedOnOff( values );
            }
        }

        public void LedColour( List<LedColour> values ) {
            if(ConnectedChannel != null) {
                ConnectedChannel.LedColour( values );
            }
        }

        public void BarGraphLevel( List<BarGraphLevel> levels ) {
            if (ConnectedChannel != null) {
                ConnectedChannel.BarGraphLevel( levels );
            }
        }

        public void LedBackgroundColour(List<LedColour> values) {
            if (ConnectedChannel != null) {
                ConnectedChannel.LedBackgroundColour(values);
            }
        }

        public void LedLowlightColour(List<LedColour> values) {
            if (ConnectedChannel != null) {
                ConnectedChannel.LedLowlightColour(values);
            }
        }

        public event PanelItemsEventHandler<LedValue> OnLedLevel;

        void ILeds.LedLevel( List<LedValue> values ) {
            if ( OnLedLevel != null ) {
                OnLedLevel( values );
            }
        }

        public event PanelItemsEventHandler<LedValue> OnLedOnOff;
        void ILeds.LedOnOff( List<LedValue> values ) {
            if ( OnLedOnOff != null ) {
                OnLedOnOff( values );
            }
        }
        public event PanelItemsEventHandler<LedColour> OnLedColour;
        void ILeds.LedColour(List<LedColour> values) {
            if(OnLedColour != null) {
                OnLedColour(values);
            }
        }

        public event PanelItemsEventHandler<BarGraphLevel> OnBarGraphLevel;

        void ILeds.BarGraphLevel( List<BarGraphLevel> values ) {
            if ( OnBarGraphLevel != null ) {
                OnBarGraphLevel( values );
            }
        }

        /// <summary>
        /// Background colour callbacks are raised as OnLedMasterBackground and lowlight colour
        /// callbacks as OnLedMasterForeground, so handlers must subscribe under those names.
        /// </summary>
        public event PanelItemsEventHandler<LedColour> OnLedMasterBackground;

        void ILeds.LedBackgroundColour(List<LedColour> values) {
            if (OnLedMasterBackground != null) {
                OnLedMasterBackground(values);
            }
        }

        public event PanelItemsEventHandler<LedColour> OnLedMasterForeground;

        void ILeds.LedLowlightColour(List<LedColour> values) {
            if (OnLedMasterForeground != null) {
                OnLedMasterForeground(values);
            }
        }

        public void WriteLevel(int panelId, int itemId, int value) {
            if (levels == null) {
                levels = new List<LedValue>();
            }
            levels.Add(new LedValue { PanelId = panelId, ItemId = itemId, Value = value });
        }

        public void WriteOnOff(int panelId, int itemId, bool value) {
            if (onOff == null) {
                onOff = new List<LedValue>();
            }
            // The bool is stored as a level, true as 1 and false as 0, so on/off items travel as
            // LedValue just like levels.
            onOff.Add(new LedValue { PanelId = panelId, ItemId = itemId, Value = value ? 1 : 0 });
        }

        public void WriteColour(int panelId, int itemId, byte red, byte green, byte blue) {
            if (colours == null) {
                colours = new List<LedColour>();
            }
            // Only red, green and blue are set; Alpha and White keep their byte default of 0.
            colours.Add(new LedColour { PanelId = panelId, ItemId = itemId, Red = red, Green = green, Blue = blue });
        }

        /// <summary>
        /// Sends levels, then on/off states, then colours, skipping any kind with nothing queued;
        /// bar graph, background and lowlight data have no Write buffer and are not sent here.
        /// </summary>
        public void Push() {
            if (levels != null) {
                LedLevel(levels);
                // The buffer is cleared even when no channel was connected, so a Push while
                // disconnected discards the queued items instead of keeping them for later.
                levels = null;
            }
            if (onOff != null) {
                LedOnOff(onOff);
                onOff = null;
            }
            if (colours != null) {
                LedColour(colours);
                colours = null;
            }
        }
    }
}
