/*
 * Holds one fixture personality, loaded from a file or an XML string, and rewrites its attributes
 * so a media server's libraries and elements appear as selectable functions. After loading, a
 * caller passes each media item to AddMediaFunctionToPersonality. On its first call, that method
 * prepares the mapped attributes once. Later, FinalisePersonalityMediaLibrary fills each element
 * condition with fallback functions. The mapping document is queried by the personality's file
 * name, and updatesAdded and mediaPrepped carry state across calls.
 */
using Weltezo.Citp.PersonalityMapping;
using Weltezo.General.ExceptionHandling;
using Weltezo.Personality;
using Weltezo.Personality.Conditions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using System.Xml;
using Attribute = Weltezo.Personality.Attribute;

namespace Weltezo.Citp.ActiveFixture
{
    public class ActivePersonality
    {
        /// <summary>
        /// Set once the Library and Element preparation has run; guarded by mediaPrep so the
        /// preparation happens at most once per instance, and finalising is skipped until it is
        /// true.
        /// </summary>
        private bool mediaPrepped;
        private bool personalityComplete;

        public bool Complete
        {
            get { return personalityComplete; }
            set { personalityComplete = value; }
        }

        private string m_DeviceName;

        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        private string m_FixtureName;

        public string FixtureName
        {
            get { return m_FixtureName; }
            set { m_FixtureName = value; }
        }

        /// <summary>
        /// Backing field for ShortName, which is at most 10 characters long.
        /// </summary>
        private string m_ShortName;

        public string ShortName
        {
            get { return m_ShortName; }
            // Longer values are cut to their first 10 characters; a null value throws because
            // Length is read first.
            set
            {
                if (value.Length > 10)
                    m_ShortName = value.Substring(0, 10);
                else
                    m_ShortName = value;
            }
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The fixtureName argument goes into ShortName (and so is truncated to 10 characters),
        /// while FixtureName starts empty.
        /// </summary>
        public ActivePersonality(string deviceName, string fixtureName)
        {
            DeviceName = deviceName;
            ShortName = fixtureName;
            FixtureName = string.Empty;
        }

        ~ActivePersonality()
        {
        }

        /// <summary>
        /// Serialises the loaded Fixture into memory and reloads it through XmlDocument to return
        /// the markup as a string; PersonalityData must be loaded first.
        /// </summary>
        public string SaveXml()
        {
            var xmlDocument = new XmlDocument();
            var memoryStream = new MemoryStream();
            PersonalityData.Save(memoryStream, false, false);
            // Rewinds the stream after saving so the load reads from the start rather than from
            // the end.
            memoryStream.Position = 0;
            xmlDocument.Load(memoryStream);
            return xmlDocument.OuterXml;
        }

        public void ClearPersonality()
        {
            PersonalityData = null;
        }

        Fixture PersonalityData;

        /// <summary>
        /// Loads the personality from disk, names it "&lt;DeviceName&gt;-&lt;modeName&gt;" and
        /// keeps only the chosen mode. The stored file name later keys every lookup in the mapping
        /// document.
        /// </summary>
        public void LoadXml(string fileName, string modeName)
        {
            FileName = fileName;
            PersonalityData = new Fixture();
            PersonalityData.Load(fileName);
            PersonalityData.Name = this.DeviceName + "-" + modeName;
            // The file's own short name is kept unless this instance has a non-empty ShortName.
            if (!string.IsNullOrEmpty(this.ShortName))
            {
                PersonalityData.ShortName = this.ShortName;
            }

            FilterMode(modeName);
        }

        /// <summary>
        /// Removes every mode whose name differs from modeName, so a name matching no mode leaves
        /// none. Removal is enabled only for the duration of the loop.
        /// </summary>
        private void FilterMode(string modeName)
        {
            PersonalityData.Modes.AllowRemove = true;
            // The ToList snapshot lets modes be removed without changing the collection being
            // enumerated.
            foreach (var mode in this.PersonalityData.Modes.Where(x => x.Name != modeName).ToList())
            {
                PersonalityData.Modes.Remove(mode);
            }
            PersonalityData.Modes.AllowRemove = false;
        }

        /// <summary>
        /// Replaces the personality with one parsed from markup; FileName is not set here, so
        /// mapping lookups use whatever file name was stored before.
        /// </summary>
        public void LoadXmlString(string xmlPersonality)
        {
            PersonalityData = Fixture.ParseXml(xmlPersonality, ParseFlags.Empty, null);
        }

        /// <summary>
        /// Update attribute IDs whose conditions have already been cleared, so the first media
        /// function naming an attribute resets it and later ones append to it.
        /// </summary>
        HashSet<string> updatesAdded = new HashSet<string>();

        object mediaPrep = new object();

        /// <summary>
        /// Adds one media library or element as a function on the mapped attributes. An elementID
        /// of -1 marks a library entry: the IDs shift so the library number becomes the element
        /// number. Example: libraryID 3 becomes elementID 3 with libraryID 0, giving function ID 4
        /// and condition "4".
        /// </summary>
        internal void AddMediaFunctionToPersonality(byte libraryID, short elementID, byte minDmx, byte maxDmx, string name, Uri swatchId, FixtureDefinitionsLoader mapping)
        {
            var fixtureDefinitions = mapping.FixtureDefinitionsXml;
            // Preparation runs inside the lock so concurrent first calls cannot prepare the
            // attributes twice.
            lock (mediaPrep)
            {
                if (!mediaPrepped)
                {
                    this.PreparePersonalityForMediaLibrary(mapping);
                    mediaPrepped = true;
                }
            }

            XmlNodeList attribNodes;
            if (elementID == -1)
            {
                attribNodes = fixtureDefinitions.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@update]", System.IO.Path.GetFileName(fileName)));
                elementID = libraryID;
                libraryID = 0;
            }
            else
            {
                // Element entries go to attributes marked updatedBy. If there are none, they go to
                // attributes whose msexType is Element.
                attribNodes = fixtureDefinitions.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@updatedBy]", System.IO.Path.GetFileName(fileName)));
                if (attribNodes.Count == 0)
                {
                    attribNodes = fixtureDefinitions.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@msexType='Element']", System.IO.Path.GetFileName(fileName)));
                }
            }

            // Single and double quotes are stripped from the name before it becomes the function's
            // name and display text.
            name = name.Replace("'", string.Empty).Replace("\"", string.Empty);

            foreach (XmlNode attrib in attribNodes)
            {
                AddFunctionToPersonality(libraryID, elementID, minDmx, maxDmx, name, swatchId, attrib, false);
            }
        }

        /// <summary>
        /// Creates the function under the attribute whose ID matches the mapping node; if no such
        /// attribute exists the problem is only logged and nothing is added. Functions are editable
        /// only while this runs.
        /// </summary>
        private void AddFunctionToPersonality(byte libraryID, short elementID, byte minDmx, byte maxDmx, string name, Uri swatchId, XmlNode attrib, bool leaveCurrent)
        {
            var functionParent = PersonalityData.Attributes.FirstOrDefault(x => x.Id == attrib.Attributes["ID"].Value); // Parent Attribute
            if (functionParent != null)
            {
                functionParent.Functions.AllowNew = true;
                functionParent.Functions.AllowEdit = true;
                var newFunction = CreateFunction(libraryID, elementID, ref functionParent, name, minDmx, maxDmx);
                if (swatchId != null)
                {
                    newFunction.SwatchImage.CreateFromUrl(swatchId.ToString(), swatchId);
                }

                if (attrib.Attributes["update"] != null)
                {
                    // The update value is a comma-separated list of attribute IDs. Each of these
                    // gets a condition that activates when this attribute holds the element's
                    // value.
                    newFunction.Update = attrib.Attributes["update"].Value;
                    var updates = newFunction.Update.Split(',');
                    for (int i = 0; i < updates.Length; i++)
                    {
                        var updateId = updates[i];
                        var updateAttrib = PersonalityData.Attributes.FirstOrDefault(x => x.Id == updateId);
                        if (updateAttrib == null)
                        {
                            // Unknown attribute IDs are logged at Information level with the
                            // personality file name in the exception data, and the remaining IDs
                            // are still processed.
                            ExceptionManager.LogException(new System.ApplicationException(string.Format("Unable to find attribute '{0}' specified in CITP mapping file for thumbnail update. Please see exception data for personality file name.", newFunction.Update)) { Data = { { "PersonalityFile", fileName } } }, TraceEventType.Information);
                            continue;
                        }
                        else
                        {
                            // Check to see if this update attribute has been processed before, if not remove all conditions and start again.
                            lock (updatesAdded)
                            {
                                // Clears the target's conditions only the first time its ID is
                                // seen, so conditions from earlier media items are not lost.
                                // Because removeId stays 0, the loop removes the first entry until
                                // none remain.
                                if (!updatesAdded.Contains(updateId) && !leaveCurrent)
                                {
                                    lock (updateAttrib.Conditions)
                                    {
                                        updateAttrib.Conditions.AllowRemove = true;
                                        int removeId = 0;
                                        while (removeId < updateAttrib.Conditions.Count)
                                        {
                                            updateAttrib.Conditions.RemoveAt(removeId);
                                        }
                                        updatesAdded.Add(updateId);
                                        updateAttrib.Conditions.AllowRemove = false;
                                    }
                                }
                            }

                            lock (updateAttrib.Conditions)
                            {
                                updateAttrib.Conditions.AllowNew = true;
                                var condition = new Condition(updateAttrib);
                                // The condition is named after elementID + 1, which is how the
                                // updatedBy branch later finds it. Example: elementID 3 gives name
                                // "4" and the test "'<ID>'==4".
                                condition.Name = (elementID + 1).ToString();
                                condition.If = string.Format("'{0}'=={1}", attrib.Attributes["ID"].Value, (elementID + 1));
                                updateAttrib.Conditions.Add(condition);
                                updateAttrib.Conditions.AllowNew = false;
                            }
                        }
                    }
                }
                else if (attrib.Attributes["updatedBy"] != null)
                {
                    // For an updatedBy attribute, the function joins the condition named libraryID
                    // + 1, created earlier by the library pass. If that condition does not exist
                    // yet, the function stays only in the attribute's function list.
                    lock (functionParent.Conditions)
                    {
                        functionParent.Conditions.AllowNew = true;
                        var condition = functionParent.Conditions.FirstOrDefault(x => x.Name == (libraryID + 1).ToString());
                        if (condition != null)
                        {
                            condition.Add(newFunction);
                        }
                        functionParent.Conditions.AllowNew = false;
                    }
                }

                functionParent.Functions.AllowNew = false;
                functionParent.Functions.AllowEdit = false;
                return;
            }

            ExceptionManager.LogException(new System.ApplicationException(string.Format("Unable to find attribute '{0}' specified in CITP mapping file for thumbnail update. Please see exception data for personality file name.", attrib.Attributes["ID"].Value)) { Data = { { "PersonalityFile", fileName } } }, TraceEventType.Information);
        }

        /// <summary>
        /// Fills a function covering the full 0 to 255 DMX range, showing the raw value with no
        /// decimal places.
        /// </summary>
        private void CreateRawDMX(ref Function rawDMX, int rawDMXVal)
        {
            rawDMX.Id = rawDMXVal;
            rawDMX.Name = "Raw DMX";
            DisplayFormat displayFormat = new DisplayFormat();
            displayFormat.DecimalPlaces = DecimalPlaces.None;
            displayFormat.Type = DisplayTextFormat.Value;
            rawDMX.RangeEnd = 255f;
            rawDMX.RangeStart = 0f;
            rawDMX.Display = displayFormat;
            rawDMX.DisplayText = "Raw DMX";
            rawDMX.DMXEnd = 255;
            rawDMX.DMXStart = 0;
        }

        /// <summary>
        /// Builds a function whose ID packs the library and element as libraryID * 1000 + elementID
        /// + 1. For example, library 2 and element 5 give 2006. An empty name falls back to that
        /// ID, and display text is cut to 28 characters.
        /// </summary>
        private Function CreateFunction(int libraryID, int elementID, ref Attribute parent, string name, int minDmx, int maxDmx)
        {
            var functionId = (libraryID * 1000) + elementID + 1;
            var function = new Function(parent) { Id = functionId };

            if (string.IsNullOrEmpty(name))
                name = functionId.ToString();

            function.Name = name;
            var displayText = (name.Length > 28 ? name.Substring(0, 28) : name);
            function.DisplayText = displayText;
            function.DMXStart = minDmx;
            function.DMXEnd = maxDmx;

            // Check that we're not duplicating an existing function
            lock (parent.Functions)
            {
                // An existing function with the same ID and DMX range is replaced. One with a
                // different range is renumbered to the current highest ID plus one. Example:
                // existing 2006 at 10–20 and new 2006 at 30–40 moves the old one to max + 1.
                var existingFunctions = parent.Functions.Where(x => x.Id == functionId).ToList();
                foreach (var existingFunction in existingFunctions)
                {
                    if (existingFunction.DMXStart == minDmx && existingFunction.DMXEnd == maxDmx)
                    {
                        existingFunction.Remove();
                        continue;
                    }

                    existingFunction.Id = parent.Functions.Max(x => x.Id) + 1;
                }
            }

            // Insertion keeps the parent's function list ordered by ID.
            InsertAtId(ref parent, ref function);

            if (parent.Locate == function.Id)
            {
                parent.Locate = function.Id;
            }

            if (parent.PowerOn == function.Id)
            {
                parent.PowerOn = function.Id;
            }

            if (parent.Highlight == function.Id)
            {
                parent.Highlight = function.Id;
            }
            if (parent.Lowlight == function.Id)
            {
                parent.Lowlight = function.Id;
            }       
            
            return function;
        }

        /// <summary>
        /// Places the function before the first one with a larger ID, otherwise after the last one
        /// with a smaller ID, otherwise at index 0. Example: with IDs 1001 and 1003, 1002 lands at
        /// index 1. An empty list falls through to Add.
        /// </summary>
        private void InsertAtId(ref Attribute parent, ref Function newFunction)
        {
            int pos = 0;
            var newFunctionId = newFunction.Id;
            lock(parent.Functions)
            {
                var nextFunction = parent.Functions.FirstOrDefault(x => newFunctionId < x.Id);
                if (nextFunction != null)
                {
                    pos = parent.Functions.IndexOf(nextFunction);
                }
                else
                {
                    var previousFunction = parent.Functions.LastOrDefault(x => newFunctionId > x.Id);
                    if (previousFunction != null)
                    {
                        pos = parent.Functions.IndexOf(previousFunction) + 1;
                    }
                }

                if (pos < parent.Functions.Count)
                    parent.Functions.Insert(pos, newFunction);
                else
                    parent.Functions.Add(newFunction);
            }
        }

        /// <summary>
        /// Library attributes are prepared before element attributes.
        /// </summary>
        public void PreparePersonalityForMediaLibrary(FixtureDefinitionsLoader mapping)
        {
            // Perform Library updates
            PrepareLibrary(mapping, "Library");
            PrepareElement(mapping, "Element");
        }

        /// <summary>
        /// Copies the mapping node's update list onto every existing function of each Library
        /// attribute. Each Library node must carry an update attribute, since its value is read
        /// without a null check.
        /// </summary>
        private void PrepareLibrary(FixtureDefinitionsLoader mapping, string libraryName)
        {
            // Get individual Attribute nodes to instantiate
            XmlNodeList libraryNodes = mapping.FixtureDefinitionsXml.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@msexType='{1}']", System.IO.Path.GetFileName(fileName), libraryName));

            // Work to do?
            if (libraryNodes != null && PersonalityData != null && PersonalityData.Attributes != null)
            {
                foreach (XmlNode folder in libraryNodes)
                {
                    Attribute attribute = PersonalityData.Attributes.FirstOrDefault(x => x.Id == folder.Attributes["ID"].Value);
                    string update = folder.Attributes["update"].Value;

                    if (attribute != null)
                    {
                        foreach (Function function in attribute.Functions)
                        {
                            function.Update = update;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves each mapped element attribute's current functions into its else condition,
        /// creating that condition if absent. These become the defaults when no media condition
        /// applies.
        /// </summary>
        private void PrepareElement(FixtureDefinitionsLoader mapping, string elementName)
        {
            // Get individual Attribute nodes to instantiate
            XmlNodeList libraryNodes = mapping.FixtureDefinitionsXml.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@msexType='{1}']", System.IO.Path.GetFileName(fileName), elementName));

            // Work to do?
            if (libraryNodes != null && PersonalityData != null && PersonalityData.Attributes != null)
            {
                // Work Through Attributes
                foreach (XmlNode folder in libraryNodes)
                {
                    Attribute attribute = PersonalityData.Attributes.FirstOrDefault(x => x.Id == folder.Attributes["ID"].Value);
                    string updatedBy = folder.Attributes["updatedBy"] != null ? folder.Attributes["updatedBy"].Value : null;

                    if (attribute != null)
                    {
                        lock (attribute.Conditions)
                        {
                            attribute.Conditions.AllowNew = true;
                            var currentValuesCondition = attribute.ElseCondition;
                            if (currentValuesCondition == null)
                            {
                                currentValuesCondition = new Condition(attribute);
                                attribute.ElseCondition = currentValuesCondition;
                            }

                            if (elementName != "EffectElement")
                            {
                                // We need to update the current functions on this attribute and add them as conditions to the else if
                                var startId = 300000;
                                foreach (var function in attribute.Functions)
                                {
                                    function.Id = startId;
                                    currentValuesCondition.Add(function);
                                    startId++;
                                }
                            }
                            else
                            {
                                // We've added functions to the effects attribute so we need to remove all of those functions and add in a 'RawDMX' function on it's own.

                                // Remove all conditional functions
                                attribute.Conditions.AllowNew = true;
                                attribute.Conditions.Clear();
                                attribute.Functions.Clear();
                                attribute.ElseCondition.Clear();

                                // Add RawDMX function
                                var rawDMX = new Function(attribute);
                                this.CreateRawDMX(ref rawDMX, 257);

                                attribute.Functions.Add(rawDMX);
                                currentValuesCondition.Add(rawDMX);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must follow the media additions. It completes each Element attribute's conditions with
        /// the defaults gathered during preparation.
        /// </summary>
        public void FinalisePersonalityMediaLibrary(FixtureDefinitionsLoader mapping)
        {
            FinaliseElementLibrary(mapping, "Element");
        }

        /// <summary>
        /// Does nothing until preparation has run. Locking mediaPrep keeps it from overlapping a
        /// first-time preparation.
        /// </summary>
        private void FinaliseElementLibrary(FixtureDefinitionsLoader mapping, string elementName)
        {
            lock (mediaPrep)
            {
                if (mediaPrepped)
                {
                    // Get individual Attribute nodes to instantiate
                    XmlNodeList libraryNodes = mapping.FixtureDefinitionsXml.SelectNodes(string.Format("/FixtureDefinitions/ThumbNailInformation[@fileName='{0}']/Attribute[@msexType='{1}']", System.IO.Path.GetFileName(fileName), elementName));

                    // Work to do?
                    if (libraryNodes != null && PersonalityData != null && PersonalityData.Attributes != null)
                    {
                        // Work Through Attributes
                        foreach (XmlNode folder in libraryNodes)
                        {
                            // Find attribute
                            Attribute attribute = PersonalityData.Attributes.FirstOrDefault(x => x.Id == folder.Attributes["ID"].Value);
                            string updatedBy = folder.Attributes["updatedBy"] != null ? folder.Attributes["updatedBy"].Value : null;

                            if (attribute != null)
                            {
                                lock (attribute.Conditions)
                                {
                                    attribute.Conditions.AllowNew = true;

                                    // Step through each conditional
                                    foreach(var conditional in attribute.Conditions)
                                    {
                                        // Find any functions that match the DMX Range present on the conditional
                                        var functions = conditional.ToList();
                                        // Takes a fresh copy of the else condition's functions for
                                        // each condition, so one condition's removals don't affect
                                        // the next.
                                        var currentFunctions = attribute.ElseCondition.ToList();

                                        foreach (var conditionFunc in functions)
                                        {
                                            // Drops defaults whose DMX range matches a function
                                            // already in this condition. Example: the condition
                                            // holds 0–9 and the defaults are 0–9 and 10–255, so
                                            // only 10–255 remains to add.
                                            currentFunctions.RemoveAll(x => x.DMXStart == conditionFunc.DMXStart && x.DMXEnd == conditionFunc.DMXEnd);
                                        }

                                        // We should now have a number of functions we haven't overlapped in our conditional list we need to move into the conditional.
                                        foreach(var cf in currentFunctions)
                                        {
                                            conditional.Add(cf);
                                        }
                                    }

                                    attribute.Conditions.AllowNew = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
