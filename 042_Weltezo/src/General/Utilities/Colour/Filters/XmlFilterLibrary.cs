using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Weltezo.General.Utilities.Colour.Filters
{
    /// <summary>
    /// Instancable filter lirbary that can be produced from a stream containing the appropriate XML.
    /// The schema and serialised-format is attached in the assembly as a resource.
    /// The code and format is fairly trustworthy if you decide to use it to construct your own filter collections.
    /// </summary>
    internal class XmlFilterLibrary : IFilterLibrary
    {
        /// <inheritdoc/>
        public int UserId { get; protected set; }

        /// <inheritdoc/>
        public string Name { get; protected set; }

        /// <inheritdoc/>
        public bool ReadOnly { get { return true; } } // may as well assume any library defined in this way is.

        /// <inheritdoc/>
        public IEnumerable<Filter> Contents { get { return this.filters; } }

        protected readonly List<Filter> filters = new List<Filter>();

        /// <summary>
        /// Create an empty XmlFilterLibrary. Use the static <see cref="Read"/> method to generate a populated one.
        /// </summary>
        protected XmlFilterLibrary()
        {

        }

        protected const string SchemaFilename = "FilterLibrary.xsd";
        protected const string SchemaURI = "http://filterlibrary.example/FilterLibrary.xsd";

        /// <summary>
        /// Read the XML from the given stream containing a serialised library. This method is statically validating
        /// against the embedded schema DEFINEd within the assembly. If the format is invalid the exception returned by the
        /// XmlReader underlying this Read(...) method will be returned - so be warned.
        /// </summary>
        public static XmlFilterLibrary Read(Stream libraryXml)
        {
            var readerSettings = new XmlReaderSettings();
            readerSettings.Schemas = GetLibrarySchemata();
            // With no ValidationEventHandler set, any schema violation throws from reader.Read()
            // part-way through the loop.
            readerSettings.ValidationType = ValidationType.Schema;

            // Validation throws an exception if it doesn't exist.
            var reader = XmlReader.Create(libraryXml, readerSettings);
            var lib = new XmlFilterLibrary();
            // The prefix comes from the filterLibrary element and applies to every filter after
            // it. It is null if the attribute is absent, and the display index then has no prefix.
            var prefix = "";
            var f = new Filter();

            while (reader.Read())
            {
                // Elements are matched by local name only, so namespaces are ignored.
                switch ((reader.NodeType, reader.LocalName))
                {
                    case (XmlNodeType.Element, "filterLibrary"):
                        prefix = ProcessLibraryTag(lib, reader);
                        break;
                    case (XmlNodeType.Element, "filter"):
                        // A fresh filter starts for each filter element. It is only kept if a
                        // colour with an accepted illuminant sets its Transmission before the end
                        // tag.
                        f = ProcessFilterTag(prefix, reader);
                        break;
                    case (XmlNodeType.Element, "colour"):
                        // Filter is a struct, so it is passed by ref. Otherwise the new
                        // Transmission would be set on a copy and lost.
                        ProcessFilterColour(ref f, reader);
                        break;
                    case (XmlNodeType.EndElement, "filter"):
                        // If several accepted colour elements appear inside one filter, the last
                        // one wins.
                        if (f.HasColour)
                        {
                            lib.filters.Add(f);
                        }
                            
                        break;
                }
            }
            
            return lib;
        }

        protected static string ProcessLibraryTag(XmlFilterLibrary lib, XmlReader reader)
        {
            lib.Name = reader.GetAttribute("name");
            lib.UserId = int.Parse(reader.GetAttribute("id"));
            return reader.GetAttribute("prefix");
        }

        protected static Filter ProcessFilterTag(string prefix, XmlReader reader)
        {
            var index = int.Parse(reader.GetAttribute("index"));
            var name = reader.GetAttribute("name");
            var f = new Filter(prefix, index, name, new CIE1931_xyY());
            
            return f;
        }

        protected static void ProcessFilterColour(ref Filter filter, XmlReader reader)
        {
            // Only measurements under illuminant "A" or "3200K" are used. Other illuminants and a
            // missing attribute (null) are skipped.
            if (!IlluminantFilter.Contains(reader.GetAttribute("illuminant")))
            {
                return;
            }
            // Invariant culture makes "0.5" parse the same whatever the machine's locale.
            var coords = (x: double.Parse(reader.GetAttribute("chromaticityX"), System.Globalization.CultureInfo.InvariantCulture), y: double.Parse(reader.GetAttribute("chromaticityY"), System.Globalization.CultureInfo.InvariantCulture));
            var luminance = double.Parse(reader.GetAttribute("luminance"), System.Globalization.CultureInfo.InvariantCulture);
            filter.Transmission = new CIE1931_xyY(coords, luminance);
        }

        protected static readonly List<string> IlluminantFilter = new List<string>() { "A", "3200K" };

        protected static XmlSchemaSet librarySchemata;

        protected static XmlSchemaSet GetLibrarySchemata()
        {
            // The schema set is built on the first Read and reused by every later one.
            if (librarySchemata != null)
            {
                return librarySchemata;
            }

            // The resource name is scoped by XmlFilterLibrary's namespace.
            Stream schemaStream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(XmlFilterLibrary), SchemaFilename);
            if (schemaStream == null)
            {
                throw new FileNotFoundException("Failed to load library schema document");
            }

            // Throwing from the handler turns both schema errors and warnings into exceptions, so
            // a flawed schema stops loading.
            var errorHandler = new ValidationEventHandler((object o, ValidationEventArgs args) => {throw args.Exception; });
            librarySchemata = new XmlSchemaSet();
            librarySchemata.Add(XmlSchema.Read(schemaStream, errorHandler));
            librarySchemata.Compile();
            return librarySchemata;
        }
    }
}
