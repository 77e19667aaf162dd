namespace Weltezo.Screens.Touch.Controls
{
    using System.Collections.Generic;
    using NewTek.NDI;
    using NewTek;

    /// <summary>
    /// SourceLookup is a custom dictionary of sources which implements looking up source stream IDs.
    /// The set method is passthrough but the get method uses the internal section id mapping to
    /// look up the "true" source stream name to look up.
    /// </summary>
    /// <example>
    /// lookup.sectionIdMap contains { "Section1" => "Crowd", "Section2" => "Stage" }
    /// lookup.Add("Crowd", new NewTek.NDI.Source("STUDIO-PC1", "Video"));
    /// lookup["Section1"] returns "Crowd" => source).
    /// </example>
    public class SourceLookup : Dictionary<string, Source>
    {
        /// <summary>
        /// Null when built with the parameterless constructor. In that case every key is treated as
        /// a stream id.
        /// </summary>
        private Dictionary<string, string> sectionIdMap;

        public SourceLookup()
            : base()
        {
        }

        public SourceLookup(Dictionary<string, Source> sources, Dictionary<string, string> sectiopnIdMap)
            : base(sources)
        {
            this.sectionIdMap = sectiopnIdMap;
        }

        public string GetStreamId(string key)
        {
            if (this.sectionIdMap != null && this.sectionIdMap.TryGetValue(key, out string value))
            {
                return value;
            }
            else
            {
                return key;
            }
        }

        /// <summary>
        /// This hides the base indexer only when the variable is typed as SourceLookup. The getter
        /// maps section names and returns null for a missing id instead of throwing. The setter
        /// stores the key exactly as given.
        /// </summary>
        public new Source this[string key]
        {
            get
            {
                key = this.GetStreamId(key);

                if (TryGetValue(key, out Source value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                base[key] = value;
            }
        }
    }
}
