/*
 * Turns screen-panel requests into events. Drawing a bitmap on a layer, setting contrast,
 * brightness, strobe, lamp intensity and layer visibility, asking for properties, and echo
 * commands each raise the matching event with arguments built from the call. NewProperties carries
 * property answers back out through OnProperties. Each method fills and raises its arguments only
 * when the event has a handler, so calls made with no subscriber have no effect.
 */
using System.Drawing.Imaging;

using Weltezo.AcwBase;

namespace Weltezo.Acw.UsbExpert
{
    /// <summary>
    /// Derives from AcwService, so a ScreenPanel instance is a MarshalByRefObject whose lease can
    /// be checked with AcwAlive.
    /// </summary>
    public class ScreenPanel : AcwService
    {
        // ---------------------------------------------------------------------
        public enum StrobeStates { Off, Flash, Pulse };

        // ---------------------------------------------------------------------
        // public events
        // ---------------------------------------------------------------------
        public event AcwEventHandler<ScreenPanel, DrawScreenArgs> OnDrawScreen;
        public event AcwEventHandler<ScreenPanel, EchoArgs> OnEcho;
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnSetContrast;
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnSetBrightness;
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnSetStrobe;
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnSetLampIntensity;
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnSetLayerVisability;
        /// <summary>
        /// OnGetProperties sends a request with only PanelId set, while OnProperties carries
        /// ScreenPropertiesArgs passed in through NewProperties.
        /// </summary>
        public event AcwEventHandler<ScreenPanel, PanelItemArgs> OnGetProperties;
        public event AcwEventHandler<ScreenPanel, ScreenPropertiesArgs> OnProperties;



        // ---------------------------------------------------------------------
        // Constructor
        // ---------------------------------------------------------------------
        public ScreenPanel()
        {
        }
        // -------------------------------------------------
        public void DrawScreen(int PanelId, int LayerId, RemotableBitmap ScreenBitmap)
        {
            DrawScreenArgs DrawProperties = new DrawScreenArgs();

            if (OnDrawScreen != null)
            {
                DrawProperties.PanelId = PanelId;
                DrawProperties.LayerId = LayerId;
                // Puts the RemotableBitmap in canvasBitmap, leaving ScreenBitmap unset; the
                // byte-array overload below fills ScreenBitmap instead, so handlers of
                // OnDrawScreen must check which field holds the image.
                DrawProperties.canvasBitmap = ScreenBitmap;

                AcwEventsProvider<ScreenPanel, DrawScreenArgs>.RaiseEvent(ref OnDrawScreen, this, DrawProperties);
            }

        }

        // -------------------------------------------------
        public void DrawScreen(int PanelId, int LayerId, byte[] ScreenBitmap)
        {
            DrawScreenArgs DrawProperties = new DrawScreenArgs();

            if (OnDrawScreen != null)
            {
                DrawProperties.PanelId = PanelId;
                DrawProperties.LayerId = LayerId;
                // Stores the raw byte array reference in ScreenBitmap.
                DrawProperties.ScreenBitmap = ScreenBitmap;

                AcwEventsProvider<ScreenPanel, DrawScreenArgs>.RaiseEvent(ref OnDrawScreen, this, DrawProperties);
            }

        }
        // -------------------------------------------------
        public void SetBrightness(int PanelId, int Value)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnSetBrightness != null)
            {
                ValueProperty.PanelId = PanelId;
                // Screen-wide settings use ItemId 0 since they target no single item; only
                // SetLayerVisability puts a real id, the layer, in ItemId.
                ValueProperty.ItemId = 0;
                ValueProperty.Value = Value;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnSetBrightness, this, ValueProperty);
            }

        }
        // -------------------------------------------------
        public void SetStrobe(int PanelId, int Value)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnSetStrobe != null)
            {
                ValueProperty.PanelId = PanelId;
                ValueProperty.ItemId = 0;
                // Value goes through unchecked; nothing here maps it to a StrobeStates member or
                // limits its range.
                ValueProperty.Value = Value;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnSetStrobe, this, ValueProperty);
            }

        }
        // -------------------------------------------------
        public void SetContrast(int PanelId, int Value)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnSetContrast != null)
            {
                ValueProperty.PanelId = PanelId;
                ValueProperty.ItemId = 0;
                ValueProperty.Value = Value;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnSetContrast, this, ValueProperty);
            }

        }

        // -------------------------------------------------
        public void SetLampIntensity(int PanelId, int Value)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnSetLampIntensity != null)
            {
                ValueProperty.PanelId = PanelId;
                ValueProperty.ItemId = 0;
                ValueProperty.Value = Value;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnSetLampIntensity, this, ValueProperty);
            }

        }

        // -------------------------------------------------
        public void SetLayerVisability(int PanelId, int LayerId, int Value)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnSetLayerVisability != null)
            {
                ValueProperty.PanelId = PanelId;
                // The layer number travels in ItemId, so handlers of this event read the layer
                // from ItemId and the visibility setting from Value.
                ValueProperty.ItemId = LayerId;
                ValueProperty.Value = Value;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnSetLayerVisability, this, ValueProperty);
            }

        }
        // -------------------------------------------------
        public void GetProperties(int PanelId)
        {
            PanelItemArgs ValueProperty = new PanelItemArgs();

            if (OnGetProperties != null)
            {
                // A pure request: ItemId and Value are both set to 0, and only PanelId tells the
                // handler which panel to query.
                ValueProperty.PanelId = PanelId;
                ValueProperty.ItemId = 0;
                ValueProperty.Value = 0;

                AcwEventsProvider<ScreenPanel, PanelItemArgs>.RaiseEvent(ref OnGetProperties, this, ValueProperty);
            }

        }
        
        // -------------------------------------------------
        public void NewProperties(int PanelId, ScreenPropertiesArgs NewArgs)
        {
            if (OnProperties != null)
            {
    
                // Raises OnProperties with the NewArgs object exactly as received.
                AcwEventsProvider<ScreenPanel, ScreenPropertiesArgs>.RaiseEvent(ref OnProperties, this, NewArgs);
            }

        }

        // -------------------------------------------------
        public void SendEcho(int PanelId, int Command, byte[] Data)
        {
            EchoArgs EchoProperties = new EchoArgs();

            if (OnEcho != null)
            {
                // Echo data goes out as the caller's own byte array reference, together with the
                // panel and command numbers.
                EchoProperties.PanelId = PanelId;
                EchoProperties.Command = Command;
                EchoProperties.Data = Data;

                AcwEventsProvider<ScreenPanel, EchoArgs>.RaiseEvent(ref OnEcho, this, EchoProperties);
            }

        }
    }
}
