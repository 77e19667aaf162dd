/*
 * Stacks one LED state over another. The overriding state supplies what is displayed: state,
 * level, item and lock. Writes to state, on and intensity go to the parent underneath. So the
 * parent keeps tracking its own settings while the override is shown.
 */
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
internal class OverrideLedState : ILedState
{
    protected readonly ILedState OverrideState;
    protected readonly ILedState ParentState;

    public OverrideLedState(ILedState overrideState, ILedState parentState)
    {
        this.OverrideState = overrideState;
        this.ParentState = parentState;
    }

    /// <summary>
    /// The getter and setter reach different objects, so a value written here may not be the one
    /// read back.
    /// </summary>
    public LedState.FlashStates State
    {
        get
        {
            return this.OverrideState.State;
        }
        set
        {
            this.ParentState.State = value;
        }
    }

    public int Level
    {
        get
        {
            return this.OverrideState.Level;
        }
    }

    public PanelItem Item
    {
        get
        {
            return this.OverrideState.Item;
        }
    }

    public object RenderLock
    {
        get
        {
            return this.OverrideState.RenderLock;
        }
    }

    public bool On
    {
        set
        {
            this.ParentState.On = value;
        }
    }

    /// <summary>
    /// The only member that writes to the override state.
    /// </summary>
    public bool OverrideOn
    {
        set
        {
            this.OverrideState.On = value;
        }
    }

    public float Intensity
    {
        get
        {
            return this.ParentState.Intensity;
        }
        set
        {
            this.ParentState.Intensity = value;
        }

    }

    public bool Changed
    {
        get
        {
            // Reports a change in either state, but clearing it only clears the parent's flag. It
            // reads true while the override's flag stays set.
            return this.ParentState.Changed || this.OverrideState.Changed;
        }
        set
        {
            this.ParentState.Changed = value;
        }

    }

    public void OnChanged()
    {
        ParentState.OnChanged();
    }

    public void SetOnStateDeferUpdate(bool state)
    {
        this.ParentState.SetOnStateDeferUpdate(state);
    }
}
}
