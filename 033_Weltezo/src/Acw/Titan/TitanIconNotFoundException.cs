/*
 * Missing-icon exception derived from TitanNotFoundException, so handlers for that base type catch
 * it; the icon id is serialized with it.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanIconNotFoundException : TitanNotFoundException
    {
        int iconId;

        /// <summary>
        /// Leaves IconId at 0.
        /// </summary>
        public TitanIconNotFoundException() { }

        public TitanIconNotFoundException(string message, int iconId)
            : base(message)
        {
            IconId = iconId;
        }

        [DataMember]
        public int IconId
        {
            get { return iconId; }
            set { iconId = value; }
        }
    }
}
