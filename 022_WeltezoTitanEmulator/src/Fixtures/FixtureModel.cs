/*
 * Turns a fixture personality read from XML into a fixture model description. Load parses the
 * personality, copies its company and name into Manufacturer and Model, and derives the type Id.
 * It then builds one mode entry for each personality mode. Ids come from IdManager.StringToId
 * applied to concatenated strings, so the same manufacturer, model and mode names always give the
 * same input string.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Weltezo.Acw.Titan;
using Weltezo.Personality;

namespace Weltezo.TitanEmulator.Fixtures
{
    class FixtureModel : AcwFixtureModelInformation
    {
        public Weltezo.Personality.Fixture Personality { get; set; }
        public List<AcwFixtureModelModeInformation> Modes { get; protected set; }

        internal void Load(XPathNavigator typeNode, IdManager idSource)
        {
            Personality= Weltezo.Personality.Fixture.ParseXml(typeNode, ParseFlags.Empty, new ParseResults());

            Manufacturer = Personality.Company;
            Model = Personality.Name;
            // Names are joined with no separator, so manufacturer "AB" with model "C" and
            // manufacturer "A" with model "BC" both pass "ABC" to StringToId.
            Id = GenerateTypeId(Manufacturer, Model, idSource);

            Modes=new List<AcwFixtureModelModeInformation>();
            foreach (var mode in Personality.Modes)
            {
                Modes.Add(CreateMode(mode, idSource));
            }
        }

        private AcwFixtureModelModeInformation CreateMode(Mode mode, IdManager idSource)
        {
            // Needs Load to have set Personality, Manufacturer and Id first; the Id pair joins the
            // type Id with this mode's own Id.
            return new AcwFixtureModelModeInformation
            {
                Manufacturer = Manufacturer,
                Model = Model,
                Mode = mode.Name,
                Id = new AcwModelIdPair(base.Id, GenerateModeId(Manufacturer, Model, mode.Name, idSource)),
                ShortName = Personality.ShortName,
                ChannelCount = mode.Channels,
                AtlaBase = new AtlaBaseKey { TypeId = Personality.AtlaBaseDevice.TypeID, ModeId = mode.AtlaBaseMode.ModeID }
            };
        }


        public static int GenerateTypeId(string manufacturer, string model, IdManager idSource)
        {
            return idSource.StringToId(manufacturer+model);
        }

        public static int GenerateModeId(string manufacturer, string model, string mode, IdManager idSource)
        {
            return idSource.StringToId(manufacturer + model + mode);
        }
    }
}
