/*
 * Defines event-argument types that each carry one batch of fixture, macro, control, group or
 * swatch data as an AcwEventDataCollection. Every class has the same shape as
 * LineChangedEventArgs: a private field behind a virtual get/set property, with no validation or
 * logic of its own. Until the setter runs, the property returns the field's default value, so a
 * handler should not assume a collection is present.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.Fixtures.Events;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Carries macro status entries; the setter overwrites any earlier collection, so handlers see
    /// only the last assignment.
    /// </summary>
    public class MacroStatusChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureMacroStatus> status;
        public virtual AcwEventDataCollection<FixtureMacroStatus> Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }
    }
    /// <summary>
    /// Carries control data; the property is virtual, so a derived args type can change how the
    /// collection is stored or returned.
    /// </summary>
    public class ControlChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureControlData> fixtureControls;
        public virtual AcwEventDataCollection<FixtureControlData> FixtureControls
        {
            get
            {
                return this.fixtureControls;
            }
            set
            {
                this.fixtureControls = value;
            }
        }
    }
    /// <summary>
    /// Uses the same property name as ControlChangedEventArgs but holds timing entries, so the two
    /// types are not interchangeable.
    /// </summary>
    public class ControlTimesChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureControlTimes> fixtureControls;
        public virtual AcwEventDataCollection<FixtureControlTimes> FixtureControls
        {
            get
            {
                return this.fixtureControls;
            }
            set
            {
                this.fixtureControls = value;
            }
        }
    }
    /// <summary>
    /// Holds control function change entries under the same FixtureControls name, again with a
    /// distinct element type.
    /// </summary>
    public class ControlFunctionsChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureControlFunctionChangedData> fixtureControls;
        public virtual AcwEventDataCollection<FixtureControlFunctionChangedData> FixtureControls
        {
            get
            {
                return this.fixtureControls;
            }
            set
            {
                this.fixtureControls = value;
            }
        }
    }
    /// <summary>
    /// Holds editor state entries; the property name matches FixtureChangedEventArgs, but the
    /// element type differs.
    /// </summary>
    public class EditorStateChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureEditorStateData> fixtureStates;
        public virtual AcwEventDataCollection<FixtureEditorStateData> FixtureStates
        {
            get
            {
                return this.fixtureStates;
            }
            set
            {
                this.fixtureStates = value;
            }
        }
    }
    
    /// <summary>
    /// Holds fixture change entries; the property is named FixtureStates, as in
    /// EditorStateChangedEventArgs.
    /// </summary>
    public class FixtureChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<FixtureChangedData> fixtureStates;
        public virtual AcwEventDataCollection<FixtureChangedData> FixtureStates
        {
            get
            {
                return this.fixtureStates;
            }
            set
            {
                this.fixtureStates = value;
            }
        }
    }

    /// <summary>
    /// Carries group change entries; the setter does not check for null.
    /// </summary>
    public class GroupChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<GroupChangedData> groupStates;
        public virtual AcwEventDataCollection<GroupChangedData> GroupStates
        {
            get
            {
                return this.groupStates;
            }
            set
            {
                this.groupStates = value;
            }
        }
    }

    /// <summary>
    /// Carries swatch change entries, stored exactly as assigned.
    /// </summary>
    public class SwatchChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<SwatchChangedData> swatchParameters;
        public virtual AcwEventDataCollection<SwatchChangedData> SwatchParameters
        {
            get
            {
                return this.swatchParameters;
            }
            set
            {
                this.swatchParameters = value;
            }
        }
    }
}
