/*
 * Relays panel input and output by turning method calls into events. Key presses and fader, wheel
 * and roller moves come in as calls and go out as OnKeyPress, OnFaderMoved, OnWheelMoved and
 * OnRollerMoved. LED commands go out as OnLedLevel, OnLedOnOff and OnEcho. LED levels can be sent
 * one at a time, sent as a ready array, or gathered with QueLedLevel into the shared _LedBuffer
 * and flushed as one array by SendLedLevelQue. Every LED level path hands subscribers an array, so
 * one handler serves both batched and single updates.
 */
using System;

using Weltezo.AcwBase;
using System.Collections.Generic;


namespace Weltezo.Acw.UsbExpert
{

    // ---------------------------------------------------------------------
    // The AllPanels interface provides the mechanism by which new input and output information
    // can be exchanged with all connected panels.
    // ---------------------------------------------------------------------
    public class AllPanels : AcwService
    {

        // ---------------------------------------------------------------------
        // The buffer used to send large numbers of LEDs
        // ---------------------------------------------------------------------
        List<PanelItemArgs> _LedBuffer = new List<PanelItemArgs>();

        // ---------------------------------------------------------------------
        // public events
        // ---------------------------------------------------------------------
        public event AcwEventHandler<AllPanels, KeyPressArgs> OnKeyPress;
        public event AcwEventHandler<AllPanels, FaderMovedArgs> OnFaderMoved;
        /// <summary>
        /// Carries an array so that one event can deliver a whole batch of LED levels; single
        /// updates arrive as a one-element array.
        /// </summary>
        public event AcwEventHandler<AllPanels, PanelItemArgs[]> OnLedLevel;
        public event AcwEventHandler<AllPanels, PanelItemArgs> OnLedOnOff;
        public event AcwEventHandler<AllPanels, PanelItemArgs> OnWheelMoved;
        public event AcwEventHandler<AllPanels, PanelItemArgs> OnRollerMoved;
        public event AcwEventHandler<AllPanels, EchoArgs> OnEcho;

        // ---------------------------------------------------------------------
        public void AddKeyPress(int PanelId, int KeyId, int State)
        {
            // Packs the raw identifiers into KeyPressArgs; KeyId becomes KeyCode and State becomes
            // KeyState.
            KeyPressArgs KeyArgs = new KeyPressArgs();

            KeyArgs.PanelId = PanelId;
            KeyArgs.KeyCode = KeyId;
            KeyArgs.KeyState = State;

            AcwEventsProvider<AllPanels, KeyPressArgs>.RaiseEvent(ref OnKeyPress, this, KeyArgs);
        }

        // ---------------------------------------------------------------------
        public void FaderMoved(FaderMovedArgs NewArgs)
        {

            // Forwards the caller's FaderMovedArgs object as is, without copying or checking it.
            AcwEventsProvider<AllPanels, FaderMovedArgs>.RaiseEvent(ref OnFaderMoved, this, NewArgs);
            
        }

        // ---------------------------------------------------------------------
        public void WheelMoved(int PanelId, int WheelId, int WheelValue)
        {
            // Wheel and roller moves share PanelItemArgs, with the control id in ItemId and its
            // position in Value.
            PanelItemArgs WheelArgs = new PanelItemArgs();

            WheelArgs.PanelId = PanelId;
            WheelArgs.ItemId = WheelId;
            WheelArgs.Value = WheelValue;

            AcwEventsProvider<AllPanels, PanelItemArgs>.RaiseEvent(ref OnWheelMoved, this, WheelArgs);

        }

        // ---------------------------------------------------------------------
        public void RollerMoved(int PanelId, int RollerId, int RollerValue)
        {
            PanelItemArgs RollerArgs = new PanelItemArgs();

            RollerArgs.PanelId = PanelId;
            RollerArgs.ItemId = RollerId;
            RollerArgs.Value = RollerValue;

            AcwEventsProvider<AllPanels, PanelItemArgs>.RaiseEvent(ref OnRollerMoved, this, RollerArgs);

        }
        // ---------------------------------------------------------------------
        public void QueLedLevel(int PanelId, int LedId, int Value)
        {
            // Only queues the level; nothing reaches subscribers until SendLedLevelQue runs, and
            // repeated calls for the same LED stay as separate entries.
            _LedBuffer.Add(new PanelItemArgs(PanelId, LedId, Value));
        }
        // ---------------------------------------------------------------------
        public void SendLedLevelQue()
        {
            // Snapshots the buffer into an array sized to its count, then clears it before
            // raising, so the queue empties even when no handler is attached. Example: three
            // QueLedLevel calls followed by this method give one OnLedLevel event with a
            // three-item array in queue order; a call with an empty queue raises with a
            // zero-length array.
            PanelItemArgs[] PanelArray = new PanelItemArgs[_LedBuffer.Count];
            _LedBuffer.CopyTo(PanelArray, 0);
            _LedBuffer.Clear();

            if (OnLedLevel != null)
            {
                // This will result in the parent panel processing which
                // should process the USB data as part of this same thread.
                AcwEventsProvider<AllPanels, PanelItemArgs[]>.RaiseEvent(ref OnLedLevel, this, PanelArray);
            }
           
        }

        // ---------------------------------------------------------------------
        public void LedLevel(int PanelId, int LedId, int Value)
        {
            // Builds the PanelItemArgs from the three values and reuses the single-item overload
            // below.
            LedLevel(new PanelItemArgs(PanelId, LedId, Value));
        }
        // ---------------------------------------------------------------------
        public void LedLevel(PanelItemArgs Value)
        {
            // Wraps the single item in a one-element array so OnLedLevel handlers always receive
            // the same array shape.
            PanelItemArgs[] PanelArray = new PanelItemArgs[1];

            if (OnLedLevel != null)
            {
                PanelArray[0] = Value;
                // This will result in the parent panel processing which
                // should process the USB data as part of this same thread.
                AcwEventsProvider<AllPanels, PanelItemArgs[]>.RaiseEvent(ref OnLedLevel, this, PanelArray);
            }
        }
        // ---------------------------------------------------------------------
        public void LedLevel(PanelItemArgs[] Value)
        {
            PanelItemArgs[] PanelArray = new PanelItemArgs[Value.Length];

            Value.CopyTo(PanelArray, 0);

            // Raises with the caller's array itself, so handlers see the same array instance the
            // caller passed in.
            if (OnLedLevel != null)
            {
                // This will result in the parent panel processing which
                // should process the USB data as part of this same thread.
                AcwEventsProvider<AllPanels, PanelItemArgs[]>.RaiseEvent(ref OnLedLevel, this, Value);
            }
        }

        // ---------------------------------------------------------------------
        public void LedOnOff(int PanelId, int LedId, int Value)
        {
            // The args are filled and the event raised only when OnLedOnOff has a handler;
            // otherwise the call does nothing.
            PanelItemArgs RelayArgs = new PanelItemArgs();

            if (OnLedOnOff != null)
            {
                RelayArgs.PanelId = PanelId;
                RelayArgs.ItemId = LedId;
                RelayArgs.Value = Value;
                // This will result in the parent panel processing which
                // should process the USB data as part of this same thread.
                AcwEventsProvider<AllPanels, PanelItemArgs>.RaiseEvent(ref OnLedOnOff, this, RelayArgs);
            }
        }
        /// <summary>
        /// Passes the Data array reference through unchanged in EchoArgs along with the panel and
        /// command numbers; nothing is raised when OnEcho has no handler.
        /// </summary>
        public void SendEcho(int PanelId, int Command, byte[] Data)
        {
            EchoArgs EchoProperties = new EchoArgs();

            if (OnEcho != null)
            {
                EchoProperties.PanelId = PanelId;
                EchoProperties.Command = Command;
                EchoProperties.Data = Data;

                AcwEventsProvider<AllPanels, EchoArgs>.RaiseEvent(ref OnEcho, this, EchoProperties);
            }

        }

    }
}
