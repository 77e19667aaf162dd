using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
namespace Weltezo.General.Utilities.Colour.Filters {
    public class FilterManager {
        protected readonly List<IFilterLibrary> libraries = new List<IFilterLibrary>();
        protected IEnumerable<Filter> allFilters;

        /// <summary>
        /// Load a FilterLibrary object
        /// </summary>
        /// <param name="library">The filter library to add to the system.</param>
        public void LoadLibrary(IFilterLibrary library) {
            this.libraries.Add(library);
            // Drops the cached union so AllFilters rebuilds it including the new library.
            this.allFilters = null;
        }

        /// <summary>
        /// Read a new library from a bundled library definition
        /// </summary>
        /// <param name="name">The name of the resource library to load</param>
        public void LoadLibrary(string name) {
            // Resource name is resolved relative to FilterManager's namespace; a missing resource
            // yields null, which is turned into FileNotFoundException.
            Stream libraryEnumerationStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(FilterManager), "Libraries." + name + ".xml");
            if(libraryEnumerationStream == null) {
                throw new FileNotFoundException("Libraries." + name + ".xml");
            }
            this.LoadLibrary(libraryEnumerationStream);
        }

        /// <summary>
        /// Read a new library from a stream
        /// </summary>
        /// <param name="libraryStream">A Stream object containing an XML library.</param>
        public void LoadLibrary(Stream libraryStream) {
            this.LoadLibrary(XmlFilterLibrary.Read(libraryStream));
        }

        public IEnumerable<IFilterLibrary> Libraries {
            get {
                return this.libraries;
            }
        }

        /// <summary>
        /// Caches the concatenation of all libraries in load order; duplicates across libraries are
        /// kept.
        /// </summary>
        public IEnumerable<Filter> AllFilters {
            get {
                if(this.allFilters != null) {
                    return this.allFilters;
                }
                List<Filter> all = new List<Filter>();
                foreach(IFilterLibrary lib in this.libraries) {
                    all.AddRange(lib.Contents);
                }
                return this.allFilters = all;
            }
        }

        /// <summary>
        /// Filter the list of filters based on a search keyword system.
        /// </summary>
        /// <returns>All items of the supplied filters that match to any stage of filter word.</returns>
        /// <param name="query">Query.</param>
        /// <param name="filters">The filters to search.</param>
        public IEnumerable<Filter> SearchFilters(string query, IEnumerable<Filter> filters) {
            Regex nameExp, indexExp;
            // Null separators split on whitespace; an empty or blank query yields no terms, so
            // nothing matches.
            string[] terms = query.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
            this.BuildFilterRegexes(terms, out nameExp, out indexExp);
            // A filter matches if any term matches its name or its display index.
            return filters.Where(f => nameExp.IsMatch(f.Name) || indexExp.IsMatch(f.DisplayIndex));
        }

        protected void BuildFilterRegexes(string[] terms, out Regex nameExp, out Regex indexExp) {
            Regex indexStringRx = new Regex("^([a-zA-Z]?)0*([0-9]+)$", RegexOptions.Compiled);
            List<string> indexExpList = new List<string>();
            List<string> nameExpList = new List<string>();

            foreach(string term in terms) {
                string rawTerm = term.Trim();
                if(string.IsNullOrEmpty(rawTerm)) {
                    continue;
                }

                // Name filter... it's simple. The term is just whatever you type
                nameExpList.Add(@"\b" + Regex.Escape(rawTerm));

                // Index filter: is a little more complicated. We need to understand if someone is searching
                // for a prefixed filter (e.g., "LEE 030") or a pure numeric search (e.g. "30", "030"). The second case
                // should match to both 030 and C030. Thus, the expression is made of the optional filter prefix and
                // the numeric search term. We always complete the match by permitting any number of trailing numbers.
                Match m = indexStringRx.Match(rawTerm);
                // Terms that are not an optional single letter followed by digits add no index
                // pattern, e.g. "L30" and "030" qualify but "LE30" does not.
                if(m.Success) {
                    string filterLetter = m.Groups[1].Captures[0].ToString();
                    string matchPrefix;
                    if(string.IsNullOrEmpty(filterLetter)) {
                        // A bare number may match an index with or without a letter prefix.
                        matchPrefix = "[a-zA-Z]?";
                    } else {
                        matchPrefix = Regex.Escape(filterLetter.ToUpperInvariant());
                    }
                    string fltNo = m.Groups[2].Captures[0].ToString();
                    if(!string.IsNullOrEmpty(fltNo)) {
                        // Leading zeros are ignored and extra trailing digits allowed, so "30"
                        // becomes "[a-zA-Z]?0*30\d*" and matches "030", "C030" and "3012". The
                        // index pattern is unanchored and case-sensitive, hence the uppercased
                        // letter.
                        string matchSuffix = "0*" + Regex.Escape(fltNo) + @"\d*";
                        indexExpList.Add(matchPrefix + matchSuffix);
                    }
                }
            }

            // Build the index match. If the terms provided a prefixed filter search, then this will be a precise match
            // Otherwise, the filter is less precise as it's a numeric search so we allow things like leading zeros and
            // suffixing characters.

            Regex none = null;
            if(nameExpList.Count == 0 || indexExpList.Count == 0) {
                // ".^" can never match; it stands in for whichever list is empty. When both lists
                // have entries none stays null, but it is then unused.
                none = new Regex(".^", RegexOptions.Compiled);
            }
            nameExp = nameExpList.Count > 0 ? new Regex(string.Join("|", nameExpList), RegexOptions.Compiled | RegexOptions.IgnoreCase) : none;
            indexExp = indexExpList.Count > 0 ? new Regex(string.Join("|", indexExpList), RegexOptions.Compiled) : none;
        }
    }
}
