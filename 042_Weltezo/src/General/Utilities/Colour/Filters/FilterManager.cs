using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Weltezo.General.Utilities.Colour.Filters
{
    /// <summary>
    /// Member of the Filter stack of classes that concerns itself with a collection of libraries.
    /// Management of Libraries, hunting filters by names and numbers, etc.
    /// </summary>
    internal class FilterManager
    {
        /// <summary>
        /// Cache of the all useable filters, reset by <see cref="LoadLibrary(IFilterLibrary)"/>.
        /// </summary>
        protected IEnumerable<Filter> allFilters;

        /// <summary>
        /// Load a library (probably from <see cref="XmlFilterLibrary"/>) and add its filters after
        /// those of its predecessors in <see cref="AllFilters"/>
        /// </summary>
        /// <param name="library">The library to load.</param>
        public void LoadLibrary(IFilterLibrary library)
        {
            libraries.Add(library);
            // Dropping the cache makes AllFilters rebuild on the next read. Without this, the new
            // library's filters would not appear.
            allFilters = null;
        }

        /// <summary>
        /// Load a library from an embedded resource file within the assembly (see .csproj definition).
        /// </summary>
        /// <param name="name">The name of the library to DISCOVER.</param>
        public void LoadLibrary(string name)
        {
            // The resource name is scoped by FilterManager's namespace. A missing resource returns
            // null, which is turned into FileNotFoundException below.
            Stream embeddedStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(FilterManager), $"Libraries.{name}.xml");
            if (embeddedStream == null)
            {
                throw new FileNotFoundException($"Libraries.{name}.xml");
            }
            this.LoadLibrary(embeddedStream);
        }

        /// <summary>
        /// Load a library from the stream using a default XmlReader parser. The FilterManager does NOT own this stream.
        /// </summary>
        public void LoadLibrary(Stream libraryStream)
        {
            this.LoadLibrary(XmlFilterLibrary.Read(libraryStream));
        }

        /// <summary>
        /// An enumeration of the loaded libraries.
        /// </summary>
        public IEnumerable<IFilterLibrary> Libraries => libraries;

        /// <summary>
        /// Return a collection of all filters in the library. The filters appear in the order
        /// their libraries were added.
        /// </summary>
        public IEnumerable<Filter> AllFilters {
            get {
                if (allFilters != null)
                {
                    return allFilters;
                }

                var availableFilters = new List<Filter>();
                foreach (var filterLibrary in libraries)
                {
                    // Contents is copied when the cache is rebuilt. Later changes to a library's
                    // contents are not seen until another LoadLibrary clears the cache. Filters
                    // present in several libraries appear once per library.
                    availableFilters.AddRange(filterLibrary.Contents);
                }

                return allFilters = availableFilters;
            }
        }

        /// <summary>
        /// Search the given filter enumeration. The strings are searched as described in <see cref="Filter.DisplayIndex"/>
        /// and by name in the filter. All terms are included (not just the peak match).
        /// </summary>
        public IEnumerable<Filter> SearchFilters(string query, IEnumerable<Filter> filters)
        {
            Regex nameExp = null;
            Regex indexExp = null;
            // A null separator splits on any whitespace. An all-blank query gives no terms, so
            // both regexes never match and nothing is returned. A null query throws.
            var terms = query.Split((string[])null /*any whitespace*/, System.StringSplitOptions.RemoveEmptyEntries);
            this.BuildFilterRegexes(terms, out nameExp, out indexExp);
            // Where is lazy; the regexes built here are captured and run only when the result is
            // enumerated.
            return filters.Where(f => nameExp.IsMatch(f.Name) || indexExp.IsMatch(f.DisplayIndex));
        }

        /// <summary>
        /// Builds Regex structures accepting names or display indexes for filters.
        /// </summary>
        /// <param name="terms">Terms to build regexes from. They will be joined with | in all cases of failure.</param>
        /// <param name="nameExp">The name matching regex. It is case insensitive - all four cases and any suffix is accepted.</param>
        /// <param name="indexExp">
        /// The display index matching regex. Display indexing is described in <see cref="Filter.DisplayIndex"/>
        /// but padding is ignored by the regex to the hand of the user.
        /// </param>
        protected void BuildFilterRegexes(string[] terms, out Regex nameExp, out Regex indexExp)
        {
            // The pattern is an optional single letter, leading zeros discarded, then digits.
            // "x045" yields "x" and "45"; "000" yields "" and "0".
            var displayTermDetector = new Regex(@"^([a-zA-Z]?)0*([0-9]+)$", RegexOptions.Compiled);
            var displayTerms = new List<string>();
            var nameTerms = new List<string>();

            foreach (string t in terms)
            {
                var trimmed = t.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }

                // Each term must start at a word boundary. "red" matches "Deep Red" but not
                // "Bored".
                nameTerms.Add(@"\b" + Regex.Escape(trimmed));

                var displayMatch = displayTermDetector.Match(trimmed);
                if (displayMatch.Success)
                {
                    var single = displayMatch.Groups[1].Captures[0].ToString();
                    // With no letter typed, any prefix letter is accepted. A typed letter is
                    // uppercased because indexExp is case-sensitive.
                    var prefix = string.IsNullOrEmpty(single) ? "[a-zA-Z]" : Regex.Escape(single.ToUpperInvariant());
                    var number = displayMatch.Groups[2].Captures[0].ToString();

                    if (!string.IsNullOrEmpty(number))
                    {
                        // padded form will come out as number.ToString("D3").
                        string postfix;
                        // After leading zeros are stripped, three or more digits means the value
                        // is at least 100, and D3 reproduces those digits. For example, "X245"
                        // searches for "X245". A digit run too large for int makes int.Parse throw
                        // OverflowException.
                        if (number.Length >= 3)
                        {
                            // This is a proper display index, see if we can get this number exactly.
                            var num = int.Parse(number);
                            postfix = Regex.Escape(num.ToString("D3"));
                        }
                        else
                        {
                            // Infill with optional padding and suffix characters.
                            postfix = $@"0*{Regex.Escape(number)}\d*";
                        }
                        
                        displayTerms.Add($@"{prefix}{postfix}");
                    }
                }
            }

            Regex emptyRegex = null;
            // ".^" can never match, since ^ without Multiline cannot follow a consumed character.
            // Every kept term is added to nameTerms, so an empty nameTerms always means
            // displayTerms is empty too.
            if (nameTerms.Count == 0 || displayTerms.Count == 0)
            {
                emptyRegex = new Regex(".^", RegexOptions.Compiled);
            }

            // Terms are joined with |, so a filter that matches any one term is returned. No regex
            // is anchored at the end, so it matches a substring.
            nameExp = nameTerms.Count > 0 ? new Regex(string.Join("|", nameTerms), RegexOptions.Compiled | RegexOptions.IgnoreCase) :
                emptyRegex;

            indexExp = displayTerms.Count > 0 ? new Regex(string.Join("|", displayTerms), RegexOptions.Compiled) :
                emptyRegex;
        }

        /// <summary>
        /// AllFilters concatenates libraries in this list's order.
        /// </summary>
        protected readonly List<IFilterLibrary> libraries = new List<IFilterLibrary>();
    }
}
