/*
 * Maps a media server's layers to fixture personalities using a CITP mapping document held in a
 * FixtureDefinitionsLoader. Both lookups first find the server's node by name. They then take its
 * layer nodes, either from its personality list filtered by requested IDs or from the first patch
 * whose test expression matches the current DMX addresses. Each layer becomes a
 * LayerPersonalityMapping whose channel count is read from the fixture file that the layer names.
 * Fixture files and the personality library are both resolved against a directory read once from
 * the registry, and patch tests are parsed by a small recursive evaluator over or/and clauses and
 * layer-address sums.
 */
using Weltezo.Citp.PersonalityMapping;
using Weltezo.General.ExceptionHandling;
using Weltezo.Personality.Library;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace Weltezo.Citp.ActiveFixture
{
    public class PersonalityManager
    {
        /// <summary>
        /// The download directory for the personalities
        /// </summary>
        string personalityDirectory = null;
        XmlDocument parentPersonalities = new XmlDocument();
        XmlDocument childPersonality = new XmlDocument();
        /// <summary>
        /// Both lookup methods query this loader by media server name; replacing it through Mapping
        /// changes what they see.
        /// </summary>
        FixtureDefinitionsLoader mapping = new FixtureDefinitionsLoader();
        PersonalityLibrary search;
        /// <summary>
        /// The list of mappings
        /// </summary>
        public FixtureDefinitionsLoader Mapping
        {
            get
            {
                return mapping;
            }
            set
            {
                mapping = value;
            }
        }
        /// <summary>
        /// A personality library to find and look things up in.
        /// </summary>
        public PersonalityLibrary Search
        {
            get
            {
                // The library is built on first access and then reused, so it scans the
                // personality directory only once; later changes on disk need ReBuildCache.
                if (search == null)
                {
                    search = new PersonalityLibrary(new BasicPersonalitySearch(true));
                    search.AddSearchPath(PersonalityDirectory);
                    search.ScanPaths();
                }
                return search;
            }
        }

        /// <summary>
        /// Clears the library's cache and rescans the personality directory, creating the library
        /// first if Search has never been read.
        /// </summary>
        public void ReBuildCache()
        {
            if (search == null)
            {
                search = new PersonalityLibrary(new BasicPersonalitySearch(true));
            }
            search.ClearCache();
            search.AddSearchPath(PersonalityDirectory);
            search.ScanPaths();
        }
        /// <summary>
        /// Look up the given personalities in the given mapping and then return what the layer number, fixture number,
        /// and fixture mode is for
        /// </summary>
        /// <param name="mediaServerName"></param>
        /// <param name="layerPersonalityIds"></param>
        /// <returns></returns>
        public List<LayerPersonalityMapping> LookupLayerPersonalities(string mediaServerName, List<Guid> layerPersonalityIds)
        {
            XmlNode personality = this.mapping.NameSearch(mediaServerName);
            if (personality == null)
            {
                throw new ApplicationException(
                    string.Format("Unable to find mapping for media server '{0}'", mediaServerName));
            }
            List<LayerPersonalityMapping> availableLayers = LookupFixtureModes(personality.SelectNodes("Personality/Layer"));
            // This local list shadows the mapping field, which is why the line above reaches the
            // field through this.mapping.
            List<LayerPersonalityMapping> mapping = new List<LayerPersonalityMapping>();
            foreach(Guid id in layerPersonalityIds)
            {
                // Only the first available layer with a matching ID is used, and IDs with no layer
                // are skipped, so the result can be shorter than the input.
                LayerPersonalityMapping selectedLayer = availableLayers.FirstOrDefault(item => item.PersonalityID == id);
                if(selectedLayer != null)
                {
                    // The copy lets the layer be renumbered without changing the entry in
                    // availableLayers. LayerIndex becomes the position in the result and replaces
                    // any number from the file, so IDs [A, unknown, B] give A at 0 and B at 1.
                    selectedLayer = new LayerPersonalityMapping(selectedLayer);
                    selectedLayer.LayerIndex = mapping.Count;
                    mapping.Add(selectedLayer);
                }
            }
            return mapping;
        }

        public List<LayerPersonalityMapping> LookupLayerPatch(string mediaServerName, List<Weltezo.Acw.DmxAssignment> layerAddresses)
        {
            XmlNode personality = mapping.NameSearch(mediaServerName);
            if (personality == null)
            {
                throw new ApplicationException(
                    string.Format("Unable to find mapping for media server '{0}'", mediaServerName));
            }
            XmlNode foundPatch = null;
            // Patches are tried in document order and the first whose test holds wins; a patch
            // without a test attribute is never chosen here.
            foreach (XmlNode patch in personality.SelectNodes("Patch"))
            {
                XmlNode test = patch.SelectSingleNode("@test");

                if (test != null && TestCondition(test.Value, layerAddresses, new[] { "||","&&" }))
                {
                    foundPatch = patch;
                    break;
                }
            }
            if (foundPatch == null)
            {
                // With no matching patch the server's default mode is used. The exception is built
                // either way, with one Data entry per layer ("Layer 1", "Layer 2", ...) holding
                // its address. It is thrown when there is no default and only logged at
                // Information level otherwise.
                foundPatch = mapping.GetDefaultMode(mediaServerName);
                ApplicationException ex = new ApplicationException(
                    string.Format("Unable to find suitable patch for '{0}' in the CITP mapping file.", mediaServerName));
                int counter = 1;
                foreach (Weltezo.Acw.DmxAssignment assignment in layerAddresses)
                {
                    ex.Data.Add(string.Format("Layer {0}", counter), assignment.Address);
                    counter++;
                }
                if(foundPatch == null)
                {
                    throw ex;
                }
                else
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                }
            }
            return LookupFixtureModes(foundPatch.SelectNodes("Layer"));
        }

        /// <summary>
        /// Evaluates a patch test recursively. At the top level splitString holds the or and and
        /// separators, and each resulting clause is evaluated again with "==" as separator, which
        /// is the level that does the arithmetic. A test containing "||" anywhere is treated as an
        /// or of all its clauses, and otherwise as an and.
        /// </summary>
        private bool TestCondition(string test, List<Weltezo.Acw.DmxAssignment> layerAddresses, string[] splitString)
        {
            bool result = false;
            int sum = 0;

            string[] operations = test.Split(splitString, StringSplitOptions.None);

            // At the "==" level none of these branches apply, so the loop leaves result false and
            // control falls through to the comparison below.
            foreach (string operation in operations)
            {
                if (test.Contains("||"))
                {
                    if (TestCondition(operation, layerAddresses, new[] { "==" }))
                        return true;
                }
                else if (operations.Length > 1 && splitString.Length > 0 && splitString[0] != "==")
                {
                    result = TestCondition(operation, layerAddresses, new[] { "==" });
                    if (!result)
                    {
                        return false;
                    }
                }
                else if (splitString[0] != "==")
                {
                    result = TestCondition(operation, layerAddresses, new[] { "==" });
                    if (!result)
                    {
                        return false;
                    }
                }
            }
            //Stop the code from continuing once the operands of an or/and test have decided it (an or with no true operand is false)
            if (result == true || splitString[0] != "==")
                return result;
            // Rejoins both sides of the "==" so the space split below sees one token list; "l1 +
            // l2 == 22" becomes the tokens l1, +, l2, 22.
            if (operations.Length > 1)
            {
                operations[0] = string.Join(" ", operations);
            }

            string[] addition = operations[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int layerA = 0, layerB = 0, answer = 0;
            // Three or more tokens is the two-layer form, and the expected value comes from the
            // right side of "==". Otherwise the form is "lN == value": layerB is layer N, and the
            // default switch branch below compares it alone, without using layerA.
            if (addition.Length > 2)
            {
                // The l prefix is stripped from layer tokens, and layer numbers are 1-based.
                int.TryParse(addition[0].TrimStart('l'), out layerA);
                int.TryParse(addition[2].TrimStart('l'), out layerB);
                int.TryParse(operations[1], out answer);
            }
            else
            {
                int.TryParse(addition[0].TrimStart('l'), out layerB);
                int.TryParse(addition[1], out answer);
                layerA = 1;
            }
            //Convert layer into its array position
            layerA--;
            layerB--;
            //Obtain answer 
            if (layerA < layerAddresses.Count)
            {
                // A parked layer counts as address 1, and a layer number past the end of the list
                // counts as -1.
                if (layerAddresses[layerA].IsParked())
                {
                    layerA = 1;
                }
                else
                {
                    layerA = layerAddresses[layerA].Address;
                }
            }
            else
            {
                layerA = -1;
            }
            if (layerB < layerAddresses.Count)
            {
                if (layerAddresses[layerB].IsParked())
                {
                    layerB = 1;
                }
                else
                {
                    layerB = layerAddresses[layerB].Address;
                }
            }
            else
            {
                layerB = -1;
            }
            switch (addition[1])
            {
                case "+":
                    sum = layerA + layerB;
                    break;
                case "-":
                    sum = layerA - layerB;
                    break;
                default:
                    sum = layerB;
                    break;
            }

            // An expected value of 0 becomes -1, so "== 0" matches a layer missing from the list.
            // With addresses [1, 21], "l1 + l2 == 22" gives 1 + 21 = 22, which is true, and "l3 ==
            // 0" compares -1 with -1, also true.
            if (answer == 0)
            {
                answer = -1;
            }
            if (sum == answer)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        private List<LayerPersonalityMapping> LookupFixtureModes(XmlNodeList layers)
        {
            List<LayerPersonalityMapping> mapping = new List<LayerPersonalityMapping>();
            LayerPersonalityMapping layerMapping;

            foreach (XmlNode layer in layers)
            {
                string layerName = string.Empty;
                XmlNode nameNode = layer.SelectSingleNode("@name");
                if (nameNode != null)
                {
                    layerName = nameNode.Value;
                }
                string mappingModeName = layer.SelectSingleNode("@mode").Value;
                // The fixture file is loaded from the personality directory again for every layer,
                // and the mode whose name matches @mode supplies the channel count.
                string mappingFilename = layer.SelectSingleNode("@fileName").Value;

                //Grab the channel count from the fixture, because we don't have the ability to grab it from the device currently
                ModeDescription mode = GrabChannelInformation(Path.Combine(PersonalityDirectory, mappingFilename)).FirstOrDefault(item => item.ModeName == mappingModeName);
                // @number is 1-based and defaults to 1, and it is stored 0-based, so number 3
                // becomes LayerIndex 2.
                ushort number = 1;
                XmlNode layerNumberNode = layer.SelectSingleNode("@number");
                if (layerNumberNode != null)
                {
                    ushort.TryParse(layerNumberNode.Value, out number);
                }
                number--;
                layerMapping = new LayerPersonalityMapping()
                {
                    LayerIndex = number,
                    ChannelCount = mode.ChannelCount,
                    ModeName = mappingModeName,
                    LayerName = layerName,
                    Filename = Path.Combine(PersonalityDirectory, mappingFilename)
                };
                XmlNode searchID = layer.SelectSingleNode("@id");
                if (searchID != null)
                {
                    // Guid.Parse throws on a malformed @id.
                    layerMapping.PersonalityID = Guid.Parse(searchID.Value);
                }
                mapping.Add(layerMapping);
            }

            return mapping;
        }
        /// <summary>
        /// Reads each /Fixture/Mode node of a fixture file into a name and channel count. A
        /// Channels value that does not parse gives 0, and a missing Channels or Name attribute
        /// throws.
        /// </summary>
        private List<ModeDescription> GrabChannelInformation(string fileName)
        {
            List<ModeDescription> channels = new List<ModeDescription>();
            XmlDocument parent = new XmlDocument();
            parent.Load(fileName);

            foreach (XmlNode mode in parent.SelectNodes("/Fixture/Mode"))
            {
                int channelCount;
                ModeDescription newMode = new ModeDescription();
                newMode.FileName = fileName;
                int.TryParse(mode.Attributes["Channels"].Value, out channelCount);
                newMode.ChannelCount = channelCount;
                newMode.ModeName = mode.Attributes["Name"].Value;
                channels.Add(newMode);
            }

            return channels;
        }
        /// <summary>
        /// The current personality directory.
        /// </summary>
        protected string PersonalityDirectory
        {
            get
            {
                // The path is resolved once and cached. The library path key is preferred, with
                // the desk base directory plus its FixtureLibrary subfolder as fallback. If
                // neither key yields a value the field stays null or empty, and a null result is
                // looked up again on the next access.
                if (personalityDirectory == null)
                {
                    personalityDirectory = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries", "FixtureLibraryPath", null) as string;
                    if (string.IsNullOrEmpty(personalityDirectory))
                    {
                        personalityDirectory = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Desk\FactorySettings", "BaseDir", null) as string;
                        if (!string.IsNullOrEmpty(personalityDirectory))
                        {
                            // Add the old desk subfolder
                            personalityDirectory = Path.Combine(personalityDirectory, "FixtureLibrary");
                        }
                    }
                }
                return personalityDirectory;
            }
        }
        private void LookupFixture(string manufacturer, string model, int channelCount)
        {
        }
    }
}
