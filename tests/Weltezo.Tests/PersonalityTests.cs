/*
 * Tests fixture personality files. Personality builds XML for one fixture: a dimmer spread over
 * two channels, a gobo attribute with a swatch, one mode and RDM ids, with extra attributes and a
 * dimmer Update value spliced in. Tests parse it with Fixture.Load or Fixture.ParseXml, check the
 * resolved model, then save and reparse it. PersonalityLibrary indexes folders of such files.
 * ParseResults and ParseFlags let errors be collected, fixed or thrown. Files are written to
 * GUID-named temp folders, so runs do not share state.
 */
using System;
using System.IO;
using System.Linq;
using Weltezo.Personality;
using Weltezo.Personality.Library;
using Weltezo.Personality.Validation;
using Xunit;

namespace Weltezo.Tests
{
    public class PersonalityTests
    {
        /// <summary>
        /// A personality file with two attributes, one mode, an RDM id, a thumbnail swatch and
        /// whatever extra control attributes a test adds.
        /// </summary>
        private static string Personality(string company, string name, string extraAttributes = "", string dimmerUpdate = "")
        {
            // Dimmer's size 2 and two channel offsets give a 16-bit attribute, and with Gobo1's
            // one channel the mode has three. extraAttributes lands inside Control after Gobo1.
            return $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Fixture Name=""{name}"" ShortName=""Spot"" Company=""{company}"" Version=""3"">
  <Thumbnail>sw1</Thumbnail>
  <RDM ManufacturerID=""100"" ModelID=""7"" />
  <Control>
    <Attribute ID=""Dimmer"" Name=""Dimmer"" Group=""D"" Size=""2"">
      <Locate Locate=""1:100"" />
      <Function ID=""1"" Name=""Dimmer"" Display=""'Dimmer %3p',0~100"" Dmx=""0~65535"" Update=""{dimmerUpdate}"" />
    </Attribute>
    <Attribute ID=""Gobo1"" Name=""Gobo"" Group=""G"">
      <Function ID=""1"" Name=""Open"" Display=""'Open'"" Dmx=""0~9"" />
      <Function ID=""2"" Name=""Stars"" Display=""'Stars'"" Dmx=""10~19""><Swatch>sw1</Swatch></Function>
    </Attribute>{extraAttributes}
  </Control>
  <Mode Name=""Basic"">
    <RDM><Version SoftwareID=""1"" PersonalityID=""2"" /></RDM>
    <Include>
      <Attribute ID=""Dimmer"" ChannelOffset=""1,2"" Wheel=""1"" />
      <Attribute ID=""Gobo1"" ChannelOffset=""3"" Wheel=""5"" />
    </Include>
  </Mode>
  <swatchLibrary><Swatch ID=""sw1"">AQID</Swatch></swatchLibrary>
</Fixture>";
        }

        /// <summary>
        /// A new GUID-named folder under the temp path on every call.
        /// </summary>
        private static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "personality-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void PersonalityLoadsValidatesSavesAndReloadsTheSame()
        {
            var folder = TempFolder();
            var file = Path.Combine(folder, "Acme Spot.d4");
            File.WriteAllText(file, Personality("Acme", "Spot 1"));

            var fixture = new Fixture();
            // Load returns its parse errors, so an empty result plus a clean IsDirty means the
            // file read without changes.
            Assert.Empty(fixture.Load(file));
            Assert.False(fixture.IsDirty);

            var mode = Assert.Single(fixture.Modes);
            Assert.Equal(3, mode.Channels);
            Assert.Equal(ResolutionValues._16_Bit, mode.LookupAttribute("Dimmer").Resolution);
            var gobo = mode.LookupAttribute("Gobo1");
            Assert.Equal(new[] { "Gobo", "Wheel 2", "Intensity" }, new[] { gobo.RootAttribute.Group, gobo.Wheel, gobo.Bank });
            Assert.Equal(2, mode.RDMModeInfo.Versions.Single().PersonalityId);
            var dimmer = fixture.LookupAttributeFunction("Dimmer", 1);
            Assert.Equal(DisplayTextFormat.Percentage, dimmer.Display.Type);
            Assert.Equal("Dimmer", dimmer.DisplayText);
            // a function put in a palette without a level takes the middle of its range (0~100), not of its DMX
            var palette = new Palette(fixture);
            // The palette code reads attribute:function:level, so the dimmer with its 0~100
            // display range gives Dimmer:1:50; Remove then empties the code.
            palette.AddFunction(dimmer);
            Assert.Equal("Dimmer:1:50", palette.Code.Code);
            palette.Code.Remove();
            Assert.Empty(palette.Code);
            Assert.Equal(new byte[] { 1, 2, 3 }, fixture.LookupAttributeFunction("Gobo1", 2).SwatchImage.Resource.Data);
            Assert.Equal(100, fixture.RDMDeviceInfo.Manufacturer);

            // Saving under a new name and reloading must reproduce identical XML, including the
            // swatch library entry.
            fixture.FileName = Path.Combine(folder, "copy.d4");
            fixture.Save(true, false);
            var reloaded = new Fixture();
            Assert.Empty(reloaded.Load(fixture.FileName));
            Assert.Equal(fixture.ToXmlString(), reloaded.ToXmlString());
            Assert.Contains("<Swatch ID=\"sw1\">AQID</Swatch>", reloaded.ToXmlString());
        }

        [Fact]
        public void SavingClampsLocateAndCountsDefaultModeChannels()
        {
            // Locate 1:150 lies outside the 0~100 display range and is written back as 1:100. With
            // every mode cleared, the saved XML still states three channels.
            var fixture = Fixture.ParseXml(Personality("Acme", "Spot 1").Replace("1:100", "1:150"), ParseFlags.Empty, new ParseResults());
            fixture.Modes.Clear();

            var xml = fixture.ToXmlString();
            Assert.Contains("<Locate Locate=\"1:100\" />", xml);
            Assert.Contains("Channels=\"3\"", xml);
        }

        [Fact]
        public void LibraryIndexesFolderAndFindsByManufacturerAndName()
        {
            // Of the four files, only a.d4 and b.d4 are indexed; the truncated file and the Spot 2
            // file whose Gobo1 include lacks a Wheel are left out.
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "a.d4"), Personality("Acme", "Spot 1"));
            File.WriteAllText(Path.Combine(folder, "b.d4"), Personality("Other", "Wash"));
            File.WriteAllText(Path.Combine(folder, "broken.d4"), "<Fixture");
            File.WriteAllText(Path.Combine(folder, "nowheel.d4"), Personality("Acme", "Spot 2").Replace(" Wheel=\"5\"", ""));

            var library = new PersonalityLibrary();
            library.AddSearchPath(folder);
            library.ScanPaths();

            Assert.Equal(2, library.GetAllFixtures().Count());
            // Lookup ignores case in both the manufacturer and the name.
            var found = library.GetFixture("acme", "SPOT 1");
            Assert.Equal(Path.Combine(folder, "a.d4"), found.Path);
            var mode = Assert.Single(found.Modes);
            Assert.Equal(new object[] { "Basic", 3, 3 }, new object[] { mode.Name, mode.ChannelCount, mode.DmxRange });
            // FindFixtureMode matches on manufacturer, short name Spot and a channel count of 3,
            // and returns the same fixture object GetFixture found.
            Assert.Same(found, library.FindFixtureMode("Acme", "Spot", 3).Single().Fixture);
            Assert.Equal("sw1", found.Thumbnail.ResourceId);
            Assert.Equal(new byte[] { 1, 2, 3 }, library.GetThumbnail("sw1").Data);
            // Names are looked up within a manufacturer; Wash exists only under Other.
            Assert.Null(library.GetFixture("Acme", "Wash"));

            // Rescanning after the delete drops that fixture from the index.
            File.Delete(Path.Combine(folder, "b.d4"));
            library.ScanPaths();
            Assert.Single(library.GetAllFixtures());
        }

        [Fact]
        public void ValidationReportsAndFixesErrors()
        {
            // Adds an Iris function whose swatch id is absent from the library, and gives the
            // dimmer an Update list naming Gobo1 twice; that makes two errors.
            var missingSwatch = @"
    <Attribute ID=""Iris"" Name=""Iris"" Group=""B""><Function ID=""1"" Name=""Iris"" Display=""'Iris'"" Dmx=""0~255""><Swatch>nope</Swatch></Function></Attribute>";
            var text = Personality("Acme", "Spot 1", missingSwatch, "Gobo1, Gobo1");

            var results = new ParseResults();
            var fixture = Fixture.ParseXml(text, ParseFlags.Empty, results);
            Assert.Equal(2, results.Count);
            var duplicate = results.OfType<DuplicateAttributeIdParseError>().Single();
            Assert.False(duplicate.IsFixed);
            // Without FixErrors the duplicate stays unfixed and Update keeps both entries; with
            // FixErrors, the second parse below, Update is reduced to one Gobo1.
            Assert.Equal("Gobo1, Gobo1", fixture.LookupAttributeFunction("Dimmer", 1).Update);
            Assert.Contains("'nope' does not exist", results.Single(e => !(e is DuplicateAttributeIdParseError)).Message);

            fixture = Fixture.ParseXml(text, ParseFlags.FixErrors, new ParseResults());
            Assert.Equal("Gobo1", fixture.LookupAttributeFunction("Dimmer", 1).Update);

            // ThrowOnAdd turns a recorded error into a PersonalityException, and the exception's
            // Data holds the duplicate error's type name.
            var error = Assert.Throws<PersonalityException>(() => Fixture.ParseXml(text, ParseFlags.Empty, new ParseResults { ThrowOnAdd = true }));
            Assert.Equal(typeof(DuplicateAttributeIdParseError).ToString(), error.Data["Type"]);

            var file = Path.Combine(TempFolder(), "bad.d4");
            // The mode's include is renamed to an unknown attribute. Load then throws with the
            // file name attached and the missing id in the inner message.
            File.WriteAllText(file, text.Replace("<Attribute ID=\"Gobo1\" ChannelOffset", "<Attribute ID=\"Gone\" ChannelOffset"));
            var loadError = Assert.Throws<PersonalityException>(() => new Fixture().Load(file));
            Assert.Equal(file, loadError.FileName);
            Assert.Contains("'Gone'", loadError.InnerException.Message);

            // A percentage display with no range after its text fails to parse, even when no
            // results collection is given.
            Assert.Throws<PersonalityException>(() => Fixture.ParseXml(text.Replace("'Dimmer %3p',0~100", "'Dimmer %3p'"), ParseFlags.Empty, null));
        }

        [Fact]
        public void ConditionsPickFunctionsFromOtherControlsAndReportBadOnes()
        {
            // GoboRot's condition names function ids 2 and 9 though only 1 and 2 exist, and
            // Prism's condition has an unfinished expression. Both are reported as already fixed:
            // id 9 and Prism's condition are dropped.
            var rotation = @"
    <Attribute ID=""GoboRot"" Name=""Rotate"" Group=""G"">
      <Condition Name=""Stars"" ID=""2,9"" If=""'Gobo1' == 2 || 'Dimmer' &gt; 50"" />
      <Else ID=""1"" />
      <Function ID=""1"" Name=""Index"" Display=""'Index'"" Dmx=""0~127"" />
      <Function ID=""2"" Name=""Spin"" Display=""'Spin'"" Dmx=""128~255"" />
    </Attribute>
    <Attribute ID=""Prism"" Name=""Prism"" Group=""B"">
      <Condition Name=""Broken"" ID=""1"" If=""'Gobo1' =="" />
      <Function ID=""1"" Name=""In"" Display=""'In'"" Dmx=""0~255"" />
    </Attribute>";
            var results = new ParseResults();
            var fixture = Fixture.ParseXml(Personality("Acme", "Spot 1", rotation), ParseFlags.Empty, results);

            Assert.Equal(2, results.Count);
            Assert.All(results, e => Assert.True(e.IsFixed));
            Assert.Contains("Function ID '9'", results.First().Message);
            Assert.Empty(fixture.LookupAttribute("Prism").Conditions);
            // The same fixes apply when no results collection is passed.
            Assert.Empty(Fixture.ParseXml(Personality("Acme", "Spot 1", rotation), ParseFlags.Empty, null).LookupAttribute("Prism").Conditions);

            var attribute = fixture.LookupAttribute("GoboRot");
            var condition = attribute.Conditions.Single();
            Assert.Equal("2", condition.FunctionIDs);
            Assert.Equal("1", attribute.ElseCondition.FunctionIDs);
            // Execute takes each attribute's value from the callback. Gobo1 at 2, or Dimmer at 60,
            // satisfies one side of the or; 1 for every attribute satisfies neither.
            Assert.True(condition.Execute(id => id == "Gobo1" ? 2 : 0));
            Assert.True(condition.Execute(id => id == "Dimmer" ? 60 : 0));
            Assert.False(condition.Execute(id => 1));
            Assert.Equal(new[] { "Dimmer", "Gobo1" }, condition.GetConditionAttributes().OrderBy(id => id));

            // The escaped &gt; in the file reads as >, and the expression survives a save and
            // reparse unchanged.
            var reread = Fixture.ParseXml(fixture.ToXmlString(), ParseFlags.Empty, new ParseResults());
            Assert.Equal("'Gobo1' == 2 || 'Dimmer' > 50", condition.If);
            Assert.Equal(condition.If, reread.LookupAttribute("GoboRot").Conditions.Single().If);

            // An expression naming an unknown attribute is rejected and the old one kept. A valid
            // new one adds GoboRot to the Update list of Gobo1's first function.
            Assert.Throws<PersonalityException>(() => condition.If = "'Nope' == 1");
            Assert.Equal("'Gobo1' == 2 || 'Dimmer' > 50", condition.If);
            condition.If = "'Gobo1' != 1";
            Assert.Contains("GoboRot", fixture.LookupAttribute("Gobo1").Functions.First().Update);
        }
    }
}
