using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// Names a show the console has open, such as the current show ("Current") or a show being
    /// imported from. Two ids are equal when their names are; null stands for no show.
    /// </summary>
    [DataContract]
    public class AcwShowId : IEquatable<AcwShowId>
    {
        public static readonly AcwShowId Empty = new AcwShowId(string.Empty);

        public AcwShowId(string id)
        {
            Id = id;
        }

        [DataMember]
        public string Id { get; private set; }

        public bool Equals(AcwShowId other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Id ?? string.Empty, other.Id ?? string.Empty);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AcwShowId);
        }

        public override int GetHashCode()
        {
            return (Id ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(AcwShowId a, AcwShowId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AcwShowId a, AcwShowId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
