/*
 * Connects to the UsbExpert Panels pipe endpoint and carries panel input and fader commands both
 * ways. Public methods pass lists to the connected publisher channel and do nothing when none is
 * connected, while the explicit IPanelsEvents methods receive callbacks and raise the matching On*
 * event. Key press, fader and wheel callbacks also copy each item into a queue, but only once the
 * matching Read method has created it. This makes polling with ReadKeyPress, ReadFader or
 * ReadWheel an alternative to subscribing to events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// ComSourceInterfaces exposes IPanelsEvents to COM clients as the event source. The callback
    /// settings let handlers run on several callback threads at once, not on a UI thread.
    /// </summary>
    [ComVisible( true ), ClassInterface( ClassInterfaceType.None ), Guid( "B28D5479-7FC9-4C52-B511-12DBC7A1B6DB" )]
    [ComSourceInterfaces( typeof(IPanelsEvents) )]
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false )]
    public class Panels : AcwSubscriberBase<IPanelPublisher>, IPanels, IPanelsEvents, IPanelReader {
        public Panels() : base( new EndpointAddress( "net.pipe://localhost/UsbExpert/Panels" ) ) {}


        /// <summary>
        /// Poll queues stay null until the first call to the matching Read method; while a queue is
        /// null, incoming items of that kind reach the events only and are not stored.
        /// </summary>
        private Queue<KeyValue> readKeyPressBuffer;
        private Queue<FaderValue> readFaderBuffer;
        private Queue<WheelValue> readWheelBuffer;
        /// <summary>
        /// A single lock is shared by all three queues, so a read of one kind also waits while
        /// items of any other kind are being queued.
        /// </summary>
        private readonly object bufferLock = new object();

        /// <summary>
        /// Move faders to specified levels.
        /// </summary>
        public void MoveFader( List<FaderValue> faderLevels ) {
            if ( ConnectedChannel != null ) {
                ConnectedChannel.MoveFader( faderLevels );
            }
        }

        /// <summary>
        /// Calibrate the specified faders.
        /// </summary>
        /// <param name="mode">True to begin calibration, false to end calibration.</param>
        /// <param name="faderLevels">Items that identify which faders to calibrate.</param>
        public void CalibrateFader( CalibrationMode mode, List<FaderValue> faderLevels ) {
            if ( ConnectedChannel != null ) {
                ConnectedChannel.CalibrateFader( mode, faderLevels );
            }
        }

        /// <summary>
        /// Sends key press information.
        /// </summary>
        /// <param name="values">Key press information items.</param>
        public void KeyPress( List<KeyValue> values ) {
            if (ConnectedChannel != null) {
                ConnectedChannel.KeyPress( values );
            }
        }

        /// <summary>
        /// FaderMoved, WheelMoved and the methods below it go out to the publisher; callbacks with
        /// the same names are handled by the explicit IPanelsEvents methods further down.
        /// </summary>
        public void FaderMoved( List<FaderValue> values ) {
            if ( ConnectedChannel != null ) {
                ConnectedChannel.FaderMoved( values );
            }
        }

        public void WheelMoved( List<WheelValue> values ) {
            if(ConnectedChannel != null) {
                ConnectedChannel.WheelMoved( values );
            }
        }

        public void WheelVelocity(List<WheelVelocityValue> values) {
            if (ConnectedChannel != null) {
                ConnectedChannel.WheelVelocity(values);
            }
        }

        public void RollerMoved(List<RollerValue> values) {
            if (ConnectedChannel != null) {
                ConnectedChannel.RollerMoved(values);
            }
        }

        public event PanelItemsEventHandler<KeyValue> OnKeyPress;

        /// <summary>
        /// Handlers run first, on the callback thread; items are then queued in list order, so
        /// reads return them first in, first out.
        /// </summary>
        void IPanelsEvents.KeyPress( List<KeyValue> values ) {
            if ( OnKeyPress != null ) {
                OnKeyPress( values );
            }

            // Store the event in the buffer
            if(readKeyPressBuffer != null) {
                // The queues are locked, because callbacks may run at the same time as reads.
                lock (bufferLock) {
                foreach(var value in values) {
                    readKeyPressBuffer.Enqueue(value);
                }
                }
            }
        }

        public event PanelItemsEventHandler<FaderValue> OnFaderMoved;

        void IPanelsEvents.FaderMoved( List<FaderValue> values ) {
            if ( OnFaderMoved != null ) {
                OnFaderMoved( values );
            }

            // Store the event in the buffer
            if ( readFaderBuffer != null ) {
                lock (bufferLock) {
                foreach ( var value in values ) {
                    readFaderBuffer.Enqueue( value );
                }
                }
            }
        }

        public event PanelItemsEventHandler<WheelValue> OnWheelMoved;

        void IPanelsEvents.WheelMoved( List<WheelValue> values ) {
            if (OnWheelMoved != null) {
                OnWheelMoved( values );
            }

            // Store the event in the buffer
            if ( readWheelBuffer != null) { 
                lock (bufferLock) {
                foreach(var value in values) {
                    readWheelBuffer.Enqueue( value );
                }
                }
            }
        }

        public event PanelItemsEventHandler<WheelVelocityValue> OnWheelVelocity;
        /// <summary>
        /// Wheel velocity, roller and moving-fader callbacks are only raised as events and have no
        /// poll queue.
        /// </summary>
        void IPanelsEvents.WheelVelocity(List<WheelVelocityValue> values) {
            if (OnWheelVelocity != null) {
                OnWheelVelocity(values);
            }
        }

        public event PanelItemsEventHandler<RollerValue> OnRollerMoved;
        void IPanelsEvents.RollerMoved(List<RollerValue> values) {
            if (OnRollerMoved != null) {
                OnRollerMoved(values);
            }
        }

        public event PanelItemsEventHandler<FaderValue> OnMovingFader;

        void IPanelsEvents.MovingFader( List<FaderValue> values ) {
            if ( OnMovingFader != null ) {
                OnMovingFader( values );
            }
        }

        /// <summary>
        /// Read the key press event from buffer.
        /// </summary>
        public IPanelItemValue ReadKeyPress()
        {
            // Creating the queue here turns on key press buffering, so the first call always
            // returns null and only key presses that arrive afterwards are captured.
            lock (bufferLock) {
            if( readKeyPressBuffer == null )
            {
                readKeyPressBuffer = new Queue<KeyValue>();
            }
			 
            // Each call returns one item, oldest first, and returns null when the queue is empty,
            // so a caller drains it by looping until null.
            if( readKeyPressBuffer.Count > 0 )
                return readKeyPressBuffer.Dequeue();

            return null;
            }
        }


        /// <summary>
        /// Read the fader event from the buffer
        /// </summary>
        public IPanelItemValue ReadFader()
        {
            lock (bufferLock) {
            if (readFaderBuffer == null)
            {
                // Same lazy creation as ReadKeyPress: fader buffering starts with this first call.
                readFaderBuffer = new Queue<FaderValue>();
            }
		  
            if (readFaderBuffer.Count > 0)
                return readFaderBuffer.Dequeue();

            return null;
            }
        }


        /// <summary>
        /// Read the wheel event from the buffer
        /// </summary>
        public IPanelItemValue ReadWheel()
        {
            lock (bufferLock) {
            if (readWheelBuffer == null)
            {
                // Same lazy creation as ReadKeyPress: wheel buffering starts with this first call.
                readWheelBuffer = new Queue<WheelValue>();
            }

            if (readWheelBuffer.Count > 0)
                return readWheelBuffer.Dequeue();

            return null;
            }
        }
    }
}
