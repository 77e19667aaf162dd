/*
 * Keeps the mapping from wheel index to the attribute each wheel edits, on behalf of a parent
 * FixtureEditor. A fixture attribute with no control information is replaced by a fresh
 * FixtureAttribute built from the A-B programmer cue or the context fixture's own state and
 * registered with the editor; other attributes are refilled. Each assigned attribute is subscribed
 * so value changes reach the editor and a newly selected function sets the control value, and
 * these handlers are removed before an attribute is replaced or unassigned. WheelAssignmentChanged
 * is raised after every assign and unassign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{

    public class WheelAttributesEditor : IWheelAttributeSource
    {
        /// <summary>
        /// Source of the programmers, the context fixture and the attribute tables that assignments
        /// read and update.
        /// </summary>
        private FixtureEditor Editor { get; set; }


        #region WheelAttributeSource

        /// <summary>
        /// One attribute per wheel index; the same attribute object may sit on several wheels.
        /// </summary>
        private Dictionary<int, IAttribute> wheelAttributeAssignment = new Dictionary<int, IAttribute>();

        public WheelAttributesEditor(FixtureEditor parent)
        {
            Editor = parent;
        }

        private Dictionary<int, IAttribute> WheelAttributeAssignment
        {
            get { return wheelAttributeAssignment; }
        }

        /// <summary>
        /// Returns null when the wheel has no assignment.
        /// </summary>
        public IAttribute SelectedWheelAttribute(int wheelIndex)
        {
            IAttribute ret = null;
            wheelAttributeAssignment.TryGetValue(wheelIndex, out ret);
            return ret;
        }

        #endregion WheelAttributeSource

        #region AssignedAttribute List

        public bool IsAttributteInCurrentWheelAssignement(string attributeId)
        {
            return WheelAttributeAssignment.Where(kvp => kvp.Value.AttributeId == attributeId).Count() > 0;
        }

        /// <summary>
        /// Returns the key of the first entry with the same AttributeId, or -1 when none matches;
        /// the Any check keeps an unmatched search from yielding 0, which could be a real wheel
        /// index. For example, with wheels 2 and 5 holding attributes A and B, searching for B
        /// gives 5.
        /// </summary>
        public int FindWheelIndex(IAttribute attribute)
        {
            return WheelAttributeAssignment.Any(kvp => kvp.Value.AttributeId == attribute.AttributeId)
                ? WheelAttributeAssignment.Where(kvp => kvp.Value.AttributeId == attribute.AttributeId).Select(kvp => kvp.Key).FirstOrDefault()
                : -1;
        }




        public void AssignAttributeToWheel(int wheelIndex, IAttribute attribute)
        {
            // unassign any old attribute
            if (WheelAttributeAssignment.ContainsKey(wheelIndex)) {
                // The replaced attribute is unhooked so it stops forwarding events, but it is not
                // disposed here.
                WheelAttributeAssignment[wheelIndex].ValueChanged -= wheel_ValueChanged;
                if (WheelAttributeAssignment[wheelIndex] is IFixtureAttribute) {
                    ((IFixtureAttribute)WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged -= wheel_SelectedFunctionChanged;
                }
            }

            // assign new Attribute to this wheel
            IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
            if (fixtureAttribute != null) {
                // a dummy FixtureAttribute will set the initial control value (before the user interacts with the wheel)
                if (fixtureAttribute.ControlInfo == null) {
                    // make a new attribute for the related control
                    // Try in A-B programmer first, then in the standard programmer
                    FixtureAttribute thisAttribute = null;
                    FixtureControlInformation controlInfo = null;

                    // In A-B mode the cue state for the context fixture is tried first; when it
                    // holds this ControlId, the new attribute is built from it and flagged as
                    // living in the A-B programmer.
                    if (Editor.Programmers.IsInABMode) {
                        PlaybackCueFixtureStateInfo cueFixtureInfo = Editor.Programmers.GetProgrammerCueFixtureHandle(Editor.ContextFixture.FixtureId).Info;

                        if (cueFixtureInfo != null) {
                            PlaybackCueControlStateInfo cueControlInfo;
                            if (cueFixtureInfo.ControlMap.TryGetValue(fixtureAttribute.ControlId, out cueControlInfo)) {
                                thisAttribute = FixtureAttribute.CreateFromControlInfo(cueControlInfo);
                                thisAttribute.LevelInABProgrammer = true;

                                controlInfo = cueControlInfo.ControlInfo;
                            }
                        }
                    }

                    // Fallback when not in A-B mode or when the cue lacks the control; the indexer
                    // requires ControlId to exist in the context fixture's ControlMap.
                    if (thisAttribute == null) {
                        FixtureControlStateInfo controlStateInfo;
                        controlStateInfo = Editor.ContextFixture.Info.ControlMap[fixtureAttribute.ControlId];
                        thisAttribute = FixtureAttribute.CreateFromControlInfo(controlStateInfo);
                        thisAttribute.LevelInABProgrammer = false;

                        controlInfo = controlStateInfo.ControlInfo;
                    }

                    thisAttribute.FixtureId = Editor.ContextFixture.FixtureId;
                    thisAttribute.FixtureController = Editor.Fixtures;
                    thisAttribute.ProgrammerController = Editor.Programmers;
                    // Ids and controllers are assigned first, then Fill is given the editor's
                    // fixture and programmer controllers.
                    thisAttribute.Fill(Editor.Fixtures, Editor.Programmers);

                    Editor.SetAttributeProperties(thisAttribute, controlInfo);

                    // The new attribute replaces the editor's entry for its group and wheel and
                    // its entry by AttributeId, so the editor and this wheel refer to the same
                    // object.
                    Editor.ContextAttributeGroups[thisAttribute.Group][thisAttribute.ControlInfo.ControlInfo.Wheel] = thisAttribute;
                    Editor.ContextAttributes[((IAttribute)thisAttribute).AttributeId] = thisAttribute;

                    // The wheel holds the newly built attribute, not the attribute that was passed
                    // in.
                    this.WheelAttributeAssignment[wheelIndex] = thisAttribute;

                }
                else {
                    FixtureAttribute fixtureAttributeObject = fixtureAttribute as FixtureAttribute;
                    // An attribute that already has control information is kept as it is and only
                    // refilled from the current controllers.
                    fixtureAttributeObject.Fill(Editor.Fixtures, Editor.Programmers);
                    WheelAttributeAssignment[wheelIndex] = attribute;
                }
            }
            else {
                IMenuPropertyAttribute menuAttribute = attribute as IMenuPropertyAttribute;
                if (menuAttribute != null) {
                    // Refilling a menu property attribute rebuilds its function from the property.
                    menuAttribute.Fill();
                }

                WheelAttributeAssignment[wheelIndex] = attribute;
            }

            // Attribute listens to the wheel
            this.WheelAttributeAssignment[wheelIndex].ValueChanged += wheel_ValueChanged;
            // Only fixture attributes expose SelectedFunctionChanged, so only they get the second
            // handler.
            if (this.WheelAttributeAssignment[wheelIndex] is IFixtureAttribute) {
                ((IFixtureAttribute)this.WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged += wheel_SelectedFunctionChanged;
            }


            RaiseWheelAssignmentChanged(wheelIndex);
        }

        public void UnassignAttributeFromWheel(int wheelIndex)
        {
            if (WheelAttributeAssignment.ContainsKey(wheelIndex)) {

                WheelAttributeAssignment[wheelIndex].ValueChanged -= wheel_ValueChanged;
                if (WheelAttributeAssignment[wheelIndex] is IFixtureAttribute) {
                    ((IFixtureAttribute)WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged -= wheel_SelectedFunctionChanged;
                }


                // Handlers are removed before Dispose; Remove and the event still run when the
                // wheel was empty, so unassigning a free wheel is allowed.
                WheelAttributeAssignment[wheelIndex].Dispose();
            }

            WheelAttributeAssignment.Remove(wheelIndex);

            RaiseWheelAssignmentChanged(wheelIndex);
        }

        internal void UnAssignWheelAttributes(List<IFixtureAttribute> attributes)
        {
            foreach (IFixtureAttribute controlAttribute in attributes) {
                // Matches by reference and copies the keys into a list first, because
                // UnassignAttributeFromWheel removes entries and the dictionary cannot be changed
                // while it is enumerated.
                var wheelIndices = WheelAttributeAssignment.Where(kvp => kvp.Value == controlAttribute).Select(kvp => kvp.Key).ToList();
                foreach (int wheelIndex in wheelIndices) {
                    UnassignAttributeFromWheel(wheelIndex);
                }

            }
        }

        #endregion AssignedAttribute List

        #region WheelAssignmentChanged

        public event EventHandler<EventArgs<int>> WheelAssignmentChanged;

        /// <summary>
        /// The wheel will fire ValueChanged events automatically.
        /// It might be wise to fire this event when a whole group of wheels has been re-assigned.
        /// The attributes need to update their state.
        /// </summary>
        public void RaiseWheelAssignmentChanged(int wheelIndex)
        {
            if (WheelAssignmentChanged != null)
                WheelAssignmentChanged(this, new EventArgs<int>(wheelIndex));
        }


        #endregion WheelAssignmentChanged

        #region Wheel ValueChanged

        private void wheel_SelectedFunctionChanged(object sender, EventArgs<bool> e)
        {
            IFixtureAttribute attribute = sender as IFixtureAttribute;
            // Acts only when the event data is true; the new function's control value is then sent
            // to the editor for this attribute's control.
            if (attribute != null && e.Data) {
                // set new control value
                Editor.SetControlValue(attribute.ControlId, attribute.SelectedFunction.GetControlValue(), true);
            }
        }


        private void wheel_ValueChanged(object sender, EventArgs e)
        {
            // Passes the attribute as sender so the editor sees which attribute changed.
            Editor.RaiseFunctionRangeValueChanged(sender, e);
        }


        #endregion Wheel ValueChanged
    }
}
