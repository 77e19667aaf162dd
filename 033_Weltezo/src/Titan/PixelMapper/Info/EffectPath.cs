using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// Where an item sits in an effect tree: the (type, id) of each item from the root down to the
    /// item itself (the head). For example a trigger of a track of a timeline is
    /// Timeline:1/TimelineTrack:2/TimelineTrigger:5.
    /// </summary>
    [DataContract]
    public class EffectPath : IEquatable<EffectPath>
    {
        [DataMember]
        private List<string> types = new List<string>();

        [DataMember]
        private List<int> ids = new List<int>();

        public int Count
        {
            get { return types.Count; }
        }

        public string RootType
        {
            get { return types.Count > 0 ? types[0] : null; }
        }

        public int RootId
        {
            get { return ids.Count > 0 ? ids[0] : 0; }
        }

        public string HeadType
        {
            get { return types.Count > 0 ? types[types.Count - 1] : null; }
        }

        public int HeadId
        {
            get { return ids.Count > 0 ? ids[ids.Count - 1] : 0; }
        }

        /// <summary>
        /// Adds an item below the current head.
        /// </summary>
        public void Add(string type, int id)
        {
            types.Add(type);
            ids.Add(id);
        }

        /// <summary>
        /// A new path for a child of the head; this path is not changed.
        /// </summary>
        public EffectPath PushHead(string type, int id)
        {
            var path = new EffectPath();
            path.types.AddRange(types);
            path.ids.AddRange(ids);
            path.Add(type, id);
            return path;
        }

        /// <summary>
        /// A new path for the head's parent (the head taken off); this path is not changed.
        /// </summary>
        public EffectPath PopHead()
        {
            var path = new EffectPath();
            path.types.AddRange(types.Take(types.Count - 1));
            path.ids.AddRange(ids.Take(ids.Count - 1));
            return path;
        }

        /// <summary>
        /// The same path with another id for its head.
        /// </summary>
        internal EffectPath WithHeadId(int id)
        {
            var path = PushHead(HeadType, id);
            path.types.RemoveAt(path.types.Count - 2);
            path.ids.RemoveAt(path.ids.Count - 2);
            return path;
        }

        public bool Equals(EffectPath other)
        {
            return !ReferenceEquals(other, null) && types.SequenceEqual(other.types) && ids.SequenceEqual(other.ids);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EffectPath);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Join("/", types.Select((type, i) => type + ":" + ids[i]));
        }
    }
}
