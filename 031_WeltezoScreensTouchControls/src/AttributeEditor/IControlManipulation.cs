/*
 * Operations a module uses on fixture controls. These include setting a level by attribute or by
 * control and function id, fanning a level adjustment, and toggling programmer membership or
 * switching a control off. It also looks up a control's attribute, locates, aligns, selects or
 * deselects groups, flips pan and tilt, and reads a module property through a Try method with an
 * out value.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    using System.Collections.Generic;
    using Weltezo.Menus;
    using Weltezo.Menus.Maths;
    using Titan.Controllers;
    using Titan.Controllers.Info;

    public interface IControlManipulation
    {
        void SetControlValue(IFixtureAttribute control, int functionId, float value);

        void SetControlValueById(int controlId, int functionId, float value);

        void FanControlValueById(int controlId, int functionId, LevelAdjust value);

        void SetControlProgrammer(int controlId, bool programmer);

        void SetControlOff(int controlId);

        FixtureAttribute GetFixtureAttribute(FixtureControlStateInfo info);

        void LocateControls(IEnumerable<int> ControlIds);

        void AlignControls(IEnumerable<int> controlIds);

        void FlipPanTilt();

        void SelectControls(List<IFixtureAttribute> attributes);

        void DeSelectControls(List<IFixtureAttribute> attributes);

        bool TryGetModuleProperty(string moduleId, string propertyId, out ActionParameter value);
    }
}
