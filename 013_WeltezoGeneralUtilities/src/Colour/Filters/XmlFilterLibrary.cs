/*
 * Reads a filter library from an XML stream, validating it against a schema embedded as a
 * resource. Read streams the nodes and matches each on its node type and local name. The library
 * element sets the name and id and yields a prefix that every later filter receives. A filter
 * start tag begins a new Filter, matching colour children fill in its transmission, and the end
 * tag stores it. The compiled schema set is built on first use and then reused by every later
 * Read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using static System.ValueTuple;
namespace Weltezo.General.Utilities.Colour.Filters {
    class XmlFilterLibrary : IFilterLibrary {
        protected const string SchemaFilename = "FilterLibrary.xsd";
        protected const string SchemaURI = "http://weltezo.example/FilterLibrary.xsd";
        /// <summary>
        /// Null until GetLibrarySchemata first succeeds; after that it holds the compiled set.
        /// </summary>
        protected static XmlSchemaSet librarySchemata;

        public int UserId {
            get;
            protected set;
        }
        public string Name {
            get;
            protected set;
        }
        public bool ReadOnly {
            get {
                return true;
            }
        }

        public IEnumerable<Filter> Contents {
            get {
                return this.filters;
            }
        }

        protected XmlFilterLibrary() { }

        public static XmlFilterLibrary Read(Stream libraryXml) {
            XmlReaderSettings readerSettings = new XmlReaderSettings {
                Schemas = XmlFilterLibrary.GetLibrarySchemata(),
                ValidationType = ValidationType.Schema
            };
            // With schema validation on and no validation handler in the settings, a node that
            // breaks the schema throws while Read is looping, so no partial library is returned.
            XmlReader reader = XmlReader.Create(libraryXml, readerSettings);

            XmlFilterLibrary library = new XmlFilterLibrary();
            string prefix = "";
            // Carries the filter being built from its start tag, through its colour children, to
            // its end tag; each filter start tag replaces it completely.
            Filter currentFilter = default(Filter);
            while(reader.Read()) {
                // Create, imported from ValueTuple, pairs the node type with the local name so
                // that each case tests both; every other node, including text, matches no case.
                switch(Create(reader.NodeType, reader.LocalName)) {
                case (XmlNodeType.Element, "filterLibrary"):
                    prefix = ProcessLibraryTag(library, reader);
                    break;

                case (XmlNodeType.Element, "filter"):
                    currentFilter = ProcessFilterTag(prefix, reader);
                    break;

                case (XmlNodeType.Element, "colour"):
                    ProcessFilterColour(ref currentFilter, reader);
                    break;

                case (XmlNodeType.EndElement, "filter"):
                    // Filters are added only at their end tag and only when HasColour is true
                    // after their colour elements have run.
                    if(currentFilter.HasColour) {
                        library.filters.Add(currentFilter);
                    }
                    break;
                }
            }
            return library;
        }

        protected readonly List<Filter> filters = new List<Filter>();
        /// <summary>
        /// Illuminant values whose colour data is accepted; a colour element with no illuminant
        /// attribute gives null, which is not in the list, so it is skipped.
        /// </summary>
        protected static readonly List<string> IlluminantFilter = new List<string>() { "A", "3200K" };

        /// <summary>
        /// int.Parse throws if the id is missing or not an integer. The prefix is returned rather
        /// than stored, and a missing prefix attribute yields null.
        /// </summary>
        protected static string ProcessLibraryTag(XmlFilterLibrary lib, XmlReader reader) {
            lib.Name = reader.GetAttribute("name");
            lib.UserId = int.Parse(reader.GetAttribute("id"));
            return reader.GetAttribute("prefix");
        }

        protected static Filter ProcessFilterTag(string prefix, XmlReader reader) {
            // Transmission starts at its default, so the filter counts as coloured only if a later
            // accepted colour element sets it.
            int index = int.Parse(reader.GetAttribute("index"));
            string name = reader.GetAttribute("name");
            return new Filter(prefix, index, name, default(CIE1931_xyY));
        }

        /// <summary>
        /// Filter is passed by ref so the new transmission lands in Read's own variable rather than
        /// in a copy. If several accepted colour elements appear, the last one wins.
        /// </summary>
        protected static void ProcessFilterColour(ref Filter filter, XmlReader reader) {
            if(!XmlFilterLibrary.IlluminantFilter.Contains(reader.GetAttribute("illuminant"))) {
                return;
            }
            (double x, double y) = (
                double.Parse(reader.GetAttribute("chromaticityX"), CultureInfo.InvariantCulture),
                double.Parse(reader.GetAttribute("chromaticityY"), CultureInfo.InvariantCulture)
            );
            // The invariant culture makes "0.3127" parse the same way under any locale.
            double luminance = double.Parse(reader.GetAttribute("luminance"), CultureInfo.InvariantCulture);

            filter.Transmission = new CIE1931_xyY((x, y), luminance);
        }

        protected static XmlSchemaSet GetLibrarySchemata() {
            if(XmlFilterLibrary.librarySchemata != null) {
                return XmlFilterLibrary.librarySchemata;
            }
            Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(XmlFilterLibrary), XmlFilterLibrary.SchemaFilename);
            if(schemaStream == null) {
                throw new FileNotFoundException("Failed to load library schema document");
            }

            // The handler rethrows every schema read error, so a bad schema fails on first load
            // instead of giving partial validation.
            ValidationEventHandler eventHandler = new ValidationEventHandler((object o, ValidationEventArgs args) => throw args.Exception);
            XmlFilterLibrary.librarySchemata = new XmlSchemaSet();
            XmlFilterLibrary.librarySchemata.Add(XmlSchema.Read(schemaStream, eventHandler));
            // Compiled once here so that every reader created later uses the finished set.
            XmlFilterLibrary.librarySchemata.Compile();
            return XmlFilterLibrary.librarySchemata;
        }
    }
}
