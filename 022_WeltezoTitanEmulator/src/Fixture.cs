/*
 * Builds one fixture of a show from its XML element and a map of fixture models, then answers
 * control requests for it. Load reads the id, legend, icon, user number and optional DMX patch,
 * resolves the model and mode from the map and creates one FixtureControl per attribute of that
 * mode, keyed by control id. The other methods forward to those controls by id; those using the
 * indexer throw KeyNotFoundException for an unknown id, while SetControlValue ignores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Personality;
using Weltezo.TitanEmulator.Fixtures;

namespace Weltezo.TitanEmulator
{
    class Fixture : FixtureInformation
    {
        FixtureModel type;
        /// <summary>
        /// Keyed by each control's Id from the id manager; two attributes giving the same id leave
        /// only the later control.
        /// </summary>
        Dictionary<int, FixtureControl> controlMap = new Dictionary<int, FixtureControl>();

        public Fixture()
        {
            Programmers = new List<AcwProgrammerIdPair>();
            // a fixture of the show, not one a visualiser or media server hands in
            ActiveFixtureId = string.Empty;
        }
        /// <summary>
        /// A missing ID, Manufacturer, Fixture, Mode, Legend, Icon or Number attribute makes
        /// SelectSingleNode return null and the next access throw; a non-integer ID or Icon makes
        /// ValueAsInt throw.
        /// </summary>
        internal void Load(XPathNavigator fixtureInstanceNode, Dictionary<int, FixtureModel> fixtureTypeMap, IdManager idManager)
        {
            XPathNavigator fixtureIdPath = fixtureInstanceNode.SelectSingleNode("@ID");
            this.Id = fixtureIdPath.ValueAsInt;
            idManager.ClaimReservedId(Id);

            XPathNavigator manufacturerPath = fixtureInstanceNode.SelectSingleNode("@Manufacturer");
            String manufacturer = manufacturerPath.Value;
            XPathNavigator fixturePath = fixtureInstanceNode.SelectSingleNode("@Fixture");
            String fixture = fixturePath.Value;
            XPathNavigator modePath = fixtureInstanceNode.SelectSingleNode("@Mode");
            String mode = modePath.Value;

            XPathNavigator legendPath = fixtureInstanceNode.SelectSingleNode("@Legend");
            this.Legend = legendPath.Value;
            XPathNavigator iconPath = fixtureInstanceNode.SelectSingleNode("@Icon");
            base.IconId = iconPath.ValueAsInt;
            XPathNavigator numberPath = fixtureInstanceNode.SelectSingleNode("@Number");
            AcwUserNumber userNumber;
            AcwUserNumber.TryParse(numberPath.Value, out userNumber, false);
            // A two-part number whose second part is -1 is reduced to one part, e.g. 12 with -1
            // becomes 12; any other number is kept as parsed.
            base.UserNumber = userNumber.Length == 2 && userNumber[1] == -1 ? new AcwUserNumber(userNumber[0]) : userNumber;

            XPathNavigator dmxPath = fixtureInstanceNode.SelectSingleNode("Patch/@DmxStart");
            if (dmxPath != null)
            {
                // The file value is lowered by one, so DmxStart 1 becomes DmxAssignment(0);
                // without a patch DmxAddress is not set.
                DmxAddress = new DmxAssignment(dmxPath.ValueAsInt - 1);
            }

            // The map must hold the type id built from manufacturer and fixture, or the indexer
            // throws KeyNotFoundException.
            type = fixtureTypeMap[FixtureModel.GenerateTypeId(manufacturer, fixture, idManager)];
            FixtureModelModeId = new AcwModelIdPair(type.Id, FixtureModel.GenerateModeId(manufacturer, fixture, mode, idManager));

            Mode pfm = type.Personality.LookupMode(mode);

            foreach (ModeAttribute attr in pfm.Attributes)
            {
                // Set before loading so every change notice the control posts names this fixture.
                var control = new FixtureControl() { ParentFixtureId = Id };
                control.LoadFromPersonality(attr, idManager);
                controlMap[control.Id] = control;
            }
        }

        internal void SetControlValue(int controlId, ControlValue value, bool programmer)
        {
            FixtureControl control;
            if (controlMap.TryGetValue(controlId, out control))
            {
                control.SetValue(value, programmer);
            }
        }

        /// <summary>
        /// A control is included when its Group shares any bit with the mask, e.g. Intensity plus
        /// Colour picks a Colour-only control; results are clones, so changing them leaves the
        /// controls unchanged.
        /// </summary>
        internal List<FixtureControlInformation> GetControls(AcwRecordMask group)
        {
            return (from c in controlMap.Values
             where (c.Group & @group) != 0
             select c.Clone()).ToList();
        }

        public bool IsDummy { get; set; }

        internal List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(bool useCurrentControlCondition)
        {
            var list = new List<FixtureControlFunctionsList>();
            foreach (var c in controlMap.Values)
            {
                list.Add(c.GetFunctions(useCurrentControlCondition));
            }
            return list;
        }

        internal List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int controlId, bool UseCurrentControlCondition)
        {
            return controlMap[controlId].GetFunctions(UseCurrentControlCondition).Functions;
        }

        internal ControlDefaultValues GetControlDefaultValues(int controlId)
        {
            return controlMap[controlId].GetDefaultValues();
        }

        internal FixtureControlInformation GetControlInformation(int controlId)
        {
            return controlMap[controlId].Clone();
        }

        internal void IncrementControlValue(int controlId, float value, double timeDelta)
        {
            controlMap[controlId].IncrementValue(value, timeDelta);
        }

        internal void Highlight()
        {
            
        }

        internal void Lowlight()
        {
            
        }

        internal void ClearHighlightLowlight()
        {
            
        }
    }
}
