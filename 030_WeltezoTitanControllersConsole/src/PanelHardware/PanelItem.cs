/*
 * Describes one panel control, such as a button, fader or dial. It has ids packed into one
 * integer, a stack of LED states and a motor fader state. Type names map to integers through a
 * dictionary shared by all items. Only the levelLed, binaryLed and colourLed types get an LED
 * state. The top of the stack is the current LED state, and PushLedState and PopLedState layer
 * overrides over the base state. A pending counter, changed by State and SetUninitialised, decides
 * IsInitialised.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{

    /// <summary>
    /// A singular item that exists on a panel. This might be a fader, a button, a dial.
    /// </summary>
    public class PanelItem
    {
        private int panelId;
        private int panelItemId;
        private int globalId;
        private string caption;
        private string itemClassName;

        /// <summary>
        /// Shared by all instances and filled in the order names are first seen, so ids depend on
        /// that order.
        /// </summary>
        private static Dictionary<string, int> itemTypes = new Dictionary<string, int>();

        private int index = -1;
        private int type = -1;
        private string group;
        private int state = -1;
        private MenuEvent conditionScript;

        public float LevelScaleFactor { get; set; } = 1f;

        private object initialiseLock = new object();
        /// <summary>
        /// At zero or above the item counts as initialised, and each State write adds one.
        /// </summary>
        private int initialisePending = 0;
        private Stack<ILedState> ledStates = new Stack<ILedState>();
        private MotorFaderState faderState = new MotorFaderState();

        public PanelItem( PanelItem source )
        {
            this.index = source.Index;
            this.itemClassName = source.itemClassName;
            this.type = source.Type;
            this.group = source.Group;
            this.panelId = source.PanelId;
            this.panelItemId = source.PanelItemId;
            this.globalId = source.GlobalId;
            this.caption = source.Caption;
            // Enumerating a Stack starts at the top, so it is reversed to rebuild the same order.
            // The new stack holds the same LED state objects. State, condition, scale factor and
            // fader state are not copied.
            this.ledStates = new Stack<ILedState>( source.ledStates.Reverse() );
        }

        public PanelItem(int panelId, int panelItemId, string typename)
        {
            type = ItemNameToId(typename);
            this.panelId = panelId;
            this.panelItemId = panelItemId;
            this.globalId = GlobalItemIdentifier(panelId, panelItemId, type);
            // Non-LED types push nothing, so their stack stays empty.
            PushLedState();
        }

        public PanelItem( int panelId, int panelItemId, string typename, string itemClassName, int index, string group, string caption)
            : this(panelId, panelItemId, typename)
        {
            this.itemClassName = itemClassName;
            if( group != null )
            {
                this.group = group;
            }
            else
            {
                this.group = NoGroupValue;
            }
            this.index = index;
            this.caption = caption;      
        }

        public int PanelId
        {
            get { return this.panelId; }
        }

        public int PanelItemId
        {
            get { return this.panelItemId; }
        }

        public int GlobalId
        {
            get { return this.globalId; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public string ClassName
        {
            get { return itemClassName; }
        }

        public string Group
        {
            get { return this.group; }
        }

        public static string NoGroupValue
        {
            get { return HandleController.SpecialIgnoreGroup; }
        }

        /// <summary>
        /// Returns the type INT
        /// </summary>
        public int Type
        {
            get { return this.type; }

        }

        /// <summary>
        /// Gets the index for this group.
        /// </summary>
        public int Index
        {
            get { return this.index; }
        }

        /// <summary>
        /// The state of this control.
        /// </summary>
        public int State
        {
            get 
            { 
                return state; 
            }
            set
            {
                lock (initialiseLock)
                {
                    ++initialisePending;
                }
                state = value;
            }
        }

        /// <summary>
        /// A conditional script to determine whether this panel item is activated. No script should be applied if not conditionally driven.
        /// </summary>
        public MenuEvent Condition
        {
            get { return conditionScript; }
            set
            {
                conditionScript = value;
            }
        }

        public bool IsInitialised
        {
            get
            {
                lock (initialiseLock)
                {
                    // Worked trace: after SetUninitialised the counter is -1 and this is false;
                    // the next State write brings it to 0 and true again.
                    return 0 <= initialisePending;
                }
            }
        }

        public void SetUninitialised()
        {
            lock (initialiseLock)
            {
                // A positive count jumps to -1, so a single State write restores it. A count
                // already at zero or below goes one lower, so one more State write is needed for
                // each extra call.
                if (0 < initialisePending)
                {
                    initialisePending = -1;
                }
                else
                {
                    --initialisePending;
                }
                state = -1;
            }
        }

        public void ClearUninitialised()
        {
            lock (initialiseLock)
            {
                initialisePending = 0;
            }
        }

        public ILedState LedState
        {
            get
            {
                // Peek throws InvalidOperationException when the stack is empty, which is the case
                // for items that are not LED types.
                return this.ledStates.Peek();
            }
        }

        public MotorFaderState FaderState
        {
            get
            {
                return this.faderState;
            }
        }

        public void PushLedState( bool overrideState = false)
        {
            ILedState newState = ConstructLedState();
            if ( newState != null )
            {
                if( overrideState ) {
                    // Peek needs a current state to wrap, so an override push needs a non-empty
                    // stack.
                    this.ledStates.Push( new OverrideLedState( newState, this.ledStates.Peek()));
                }
                else {
                    this.ledStates.Push(newState);
                }
            }
        }

        protected ILedState ConstructLedState()
        {
            if (this.IsType("levelLed"))
            {
                return new LevelLedState(this);
            }
            else if (this.IsType("binaryLed"))
            {
                return new BinaryLedState(this);
            }
            else if( this.IsType("colourLed") )
            {
                return new ColourLedState(this);
            }
            return null;
        }

        public void PopLedState()
        {
            // The bottom state is never popped. After a pop, the state now on top is notified so
            // it gets shown again.
            if (this.ledStates.Count > 1)
            {
                ILedState state = this.ledStates.Pop();
                this.LedState.OnChanged();
            }
        }

        public ILedState GetLedStateStackFrame( int frame )
        {
            // Frame 0 is the top of the stack. A frame past the bottom gives null.
            if( this.ledStates.Count < frame + 1 )
            {
                return null;
            }
            return this.ledStates.ElementAt( frame );
        }

        public int GetLedStateStackSize()
        {
            return this.ledStates.Count;
        }

        public static int ItemNameToId(string name)
        {
            int value;
            // Unknown names get the next free id. IsType calls this too, so asking about a new
            // name registers it.
            if (itemTypes.TryGetValue(name, out value))
            {
                return value;
            }
            value = itemTypes.Count;
          itemTypes.Add(name, value);
            return value;
        }

        public bool IsType( string typeName )
        {
            return ItemNameToId(typeName) == this.Type;
        }

        public bool IsLed()
        {
            return this.ledStates.Count > 0;
        }

        public static int GlobalItemIdentifier( int panelId, int panelItemId, int typeId )
        {
            // Packs type, panel and item into 8-bit fields. For example, type 2, panel 3 and item
            // 5 give 131845, which is 0x020305. The decoders below get each field back only when
            // it is below 256.
            return ( typeId << 16 ) + ( panelId << 8 ) + panelItemId;
        }

        public static int GlobalItemIdentifier( int panelId, int itemId, string typeName )
        {
            return GlobalItemIdentifier( panelId, itemId, ItemNameToId( typeName ) );
        }

        public static int PanelIdFromGlobal( int globalId )
        {
            return ( globalId & 0x00ff00 ) >> 8;
        }

        public static int ItemIdFromGlobal( int globalId )
        {
            return globalId & 0x0000ff;
        }

        public static int TypeIdFromGlobal(int globalId)
        {
            return (globalId & 0x00ff0000) >> 16;
        }

        public override bool Equals(object obj)
        {
            if( obj is PanelItem )
            {
                // Equality uses GlobalId only, and GetHashCode returns the same value, so the two
                // agree for dictionaries and sets.
                return ((PanelItem)obj).GlobalId == this.GlobalId;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.GlobalId;
        }

        public override string ToString()
        {
            return ClassName + " " + Group + " " + Index.ToString();
        }

        public void Reset()
        {
            this.state = 0;
            if( this.IsType( "levelLed" ) || this.IsType( "binaryLed") || this.IsType( "colourLed") )
            {
                try
                {
                    // Each of this item's LED states is taken out of the shared AnimatedLeds
                    // collection before the stack is cleared.
                    foreach (var led in ledStates)
                    {
                        if( Weltezo.Titan.Controllers.Console.LedState.AnimatedLeds.Contains( led ) )
                        {
                            Weltezo.Titan.Controllers.Console.LedState.AnimatedLeds.Remove( led );
                        }
                    }
                    this.ledStates.Clear();
                }
                catch( System.InvalidOperationException e )
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
            // The stack is rebuilt even when the clear failed, so a Reset item ends with only its
            // base LED state.
            this.ledStates = new Stack<ILedState>();
            PushLedState();
        }
    }
}
