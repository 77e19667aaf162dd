/*
 * Keeps a FixtureEditor's mapping from control wheel index to the attribute shown on that wheel,
 * and relays those attributes' events back to the editor. Assigning a wheel first detaches the
 * handlers from any attribute already there, then prepares the new attribute, stores it and
 * attaches the handlers to it. Fixture attributes that lack control information are rebuilt from
 * the AB programmer or the context fixture and registered with the editor too. Every assign and
 * unassign ends by telling the editor which wheel changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
	public class WheelAttributesEditor
	{
		private FixtureEditor Editor {
			get; set;
		}
		
		/// <summary>
		/// A wheel with no entry has no attribute; nothing stops one attribute from sitting under
		/// several indexes.
		/// </summary>
		private Dictionary<int, IAttribute> wheelAttributeAssignment = new Dictionary<int, IAttribute>();

		public WheelAttributesEditor(FixtureEditor parent)
		{
			this.Editor = parent;
		}
		
		private Dictionary<int, IAttribute> WheelAttributeAssignment {
			get { return wheelAttributeAssignment; }
		}
		/// <summary>
		/// Returns null for an unassigned wheel, since TryGetValue leaves the out value at its
		/// default.
		/// </summary>
		public IAttribute SelectedWheelAttribute(int wheelIndex)
		{
			IAttribute result = null;

			WheelAttributeAssignment.TryGetValue(wheelIndex, out result);

			return result;
		}

		public bool IsAttributteInCurrentWheelAssignement(string attributeId)
		{
			// Matches by AttributeId, not by reference.
			return WheelAttributeAssignment.Where(kvp => kvp.Value.AttributeId == attributeId).Count() != 0;
		}

		public int FindWheelIndex(IAttribute attribute)
		{
			// The Any check gives -1 for no match, because FirstOrDefault alone would return 0,
			// which could be taken for a real wheel index; if several wheels hold the id, the
			// first in dictionary enumeration order wins.
			if (!WheelAttributeAssignment.Any(kvp => kvp.Value.AttributeId == attribute.AttributeId))
			{
				return -1;
			}

			return WheelAttributeAssignment.Where(kvp => kvp.Value.AttributeId == attribute.AttributeId).Select(kvp => kvp.Key).FirstOrDefault();
		}
		
		public void AssignAttributeToWheel(int wheelIndex, IAttribute attribute)
		{
			
			if (WheelAttributeAssignment.ContainsKey(wheelIndex))
			{

 				// Removing through a new delegate works because delegates with the same target and
 				// method compare equal; the old attribute is detached here but not disposed.
 				WheelAttributeAssignment[wheelIndex].ValueChanged -= new EventHandler(wheel_ValueChanged);
				
				if (WheelAttributeAssignment[wheelIndex] is IFixtureAttribute)
				{
					((IFixtureAttribute)WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged -= new EventHandler<Handles.EventArgs<bool>>(wheel_SelectedFunctionChanged);
				}
			}
			
			if (attribute as IFixtureAttribute != null)
			{
				IFixtureAttribute attr = (IFixtureAttribute)attribute;

				// The attribute passed in is not stored; a new FixtureAttribute is built from
				// current control state and takes its place.
				if (attr.ControlInfo == null)
				{
					FixtureAttribute attributeResultFixture = null;
					Weltezo.Acw.Titan.FixtureControlInformation control = null;

					//
					// Check for programmers first.
					// The AssignAttributeToWheel can be used to fill in attribute data if the user is in AB mode.
					//
					if (Editor.Programmers.IsInABMode)
					{
						// In AB mode the programmer's cue state is preferred; if the cue fixture
						// or the control is not found there, the context fixture is used below.
						var programmerCueFixture = Editor.Programmers.GetProgrammerCueFixtureHandle(Editor.ContextFixture.FixtureId).Info;
						if (null != programmerCueFixture)
						{
							PlaybackCueControlStateInfo foundControlState;
							if (programmerCueFixture.ControlMap.TryGetValue(attr.ControlId, out foundControlState))
							{
								attributeResultFixture = FixtureAttribute.CreateFromControlInfo(foundControlState);
								attributeResultFixture.LevelInABProgrammer = true;
								// Make sure we update the up-to-date control information - it may have changed with the programmer
								control = foundControlState.ControlInfo;
							}
						}
					}

					if (attributeResultFixture == null)
					{
						FixtureControlStateInfo state = Editor.ContextFixture.Info.ControlMap[attr.ControlId];

						//Use factory method create instance, and fill information that was not available when the attribute was created
						attributeResultFixture = FixtureAttribute.CreateFromControlInfo(state);
						attributeResultFixture.LevelInABProgrammer = false;
						// Make sure we update the up-to-date control information
						control = state.ControlInfo;
					}

					attributeResultFixture.FixtureId = Editor.ContextFixture.FixtureId;
					attributeResultFixture.FixtureController = Editor.Fixtures;
					attributeResultFixture.ProgrammerController = Editor.Programmers;
					attributeResultFixture.Fill(Editor.Fixtures, Editor.Programmers);

					Editor.SetAttributeProperties(attributeResultFixture, control);

					// Registers the rebuilt attribute in the editor's group for its bank, keyed by
					// its control's wheel, and by attribute id, replacing earlier entries so
					// editor and wheel share one object.
					Editor.ContextAttributeGroups[attributeResultFixture.Group][attributeResultFixture.ControlInfo.ControlInfo.Wheel] = attributeResultFixture;

					Editor.ContextAttributes[attributeResultFixture.AttributeId] = attributeResultFixture;

					WheelAttributeAssignment[wheelIndex] = attributeResultFixture;
				}
				else
				{
					((FixtureAttribute)attr).Fill(Editor.Fixtures, Editor.Programmers);

					WheelAttributeAssignment[wheelIndex] = attribute;
				}
			}
			else if (attribute as IMenuPropertyAttribute != null)
			{
				((IMenuPropertyAttribute)attribute).Fill();

				WheelAttributeAssignment[wheelIndex] = attribute;
			}
			else
			{
				WheelAttributeAssignment[wheelIndex] = attribute;
			}
			
			// Read back from the dictionary so the handlers go on whichever object the branch
			// above stored.
			WheelAttributeAssignment[wheelIndex].ValueChanged += new EventHandler(wheel_ValueChanged);

			if (WheelAttributeAssignment[wheelIndex] is IFixtureAttribute)
			{
				((IFixtureAttribute)WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged += new EventHandler<Handles.EventArgs<bool>>(wheel_SelectedFunctionChanged);
			}

			Editor.RaiseWheelAssignmentChanged(wheelIndex);
		}

		public void UnassignAttributeFromWheel(int wheelIndex)
		{
			if (WheelAttributeAssignment.ContainsKey(wheelIndex))
			{
				WheelAttributeAssignment[wheelIndex].ValueChanged -= new EventHandler(wheel_ValueChanged);

				if (WheelAttributeAssignment[wheelIndex] is IFixtureAttribute)
				{
					((IFixtureAttribute)WheelAttributeAssignment[wheelIndex]).SelectedFunctionChanged -= new EventHandler<Handles.EventArgs<bool>>(wheel_SelectedFunctionChanged);
				}

				WheelAttributeAssignment[wheelIndex].Dispose();
			}

			// Remove on an absent key does nothing, so the change notification is still raised for
			// an empty wheel.
			WheelAttributeAssignment.Remove(wheelIndex);

			Editor.RaiseWheelAssignmentChanged(wheelIndex);
		}

		internal void UnAssignWheelAttributes(List<IFixtureAttribute> attributes)
		{
			List<int> keyToUnassign;
			
			foreach (IFixtureAttribute attribute in attributes)
			{
 				// Keys are copied with ToList first because UnassignAttributeFromWheel removes
 				// entries, and changing a Dictionary while enumerating it throws; matching here is
 				// by reference.
 				keyToUnassign = WheelAttributeAssignment.Where(kvp => kvp.Value == attribute).Select(kvp => kvp.Key).ToList();
				foreach (int key in keyToUnassign)
				{
					UnassignAttributeFromWheel(key);
				}
			}
		}
		private void wheel_SelectedFunctionChanged(object sender, Handles.EventArgs<bool> e)
		{
			IFixtureAttribute attributeFixture = sender as IFixtureAttribute;
			if (null != attributeFixture)
			{
				// Only when the event flag is true is the newly selected function's control value
				// written to the editor for that control.
				if (e.Data)
				{
					Editor.SetControlValue(attributeFixture.ControlId, attributeFixture.SelectedFunction.GetControlValue(), true);
				}
			}
		}
		private void wheel_ValueChanged(object sender, System.EventArgs e)
		{
			// Forwards the attribute's change with its original sender.
			Editor.RaiseFunctionRangeValueChanged(sender, e);
		}
	}
}
