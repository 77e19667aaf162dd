/*
 * Key pairing a handle type string with a KeyType. Its text form is handleType:type, equality
 * compares both parts, and the hash is taken once from the text form.
 */
using System;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers.KeyProfiles
{
    [DebuggerDisplay("{HandleType}:{Type}")]
	public struct KeyProfileKey
	{
		private readonly KeyType type;
		private readonly string handleType;
        /// <summary>
        /// A default-constructed key, such as the one TryParse returns on failure, has hash 0 and a
        /// null handle type.
        /// </summary>
        private int hashCode;

		public KeyType Type
		{
			get { return type; }
		}

		public string HandleType
		{
			get { return handleType; }
		}

		public KeyProfileKey(string handleType, KeyType key)
		{
			this.handleType = handleType;
			type = key;
            // Every struct field must be assigned before the constructor may call ToString, so
            // hashCode is zeroed first and then replaced.
            hashCode = 0;
			// lets prime the hash code
			hashCode = ToString().GetHashCode();
		}

		public override int GetHashCode()
		{
			return hashCode;
		}
        public override bool Equals(object obj)
        {
            if (obj is KeyProfileKey)
            {
                var other = (KeyProfileKey)obj;
                return other.Type == Type && other.HandleType == HandleType;
            }

            // For anything that is not a KeyProfileKey, including null, this comparison returns
            // false.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return handleType + ":" + type;
        }

        internal static bool TryParse(string keyText, out KeyProfileKey profileKey)
        {
            // Exactly one colon is accepted, so a handle type containing a colon splits into three
            // parts and fails to parse. The enum part is matched case-sensitively and also accepts
            // numeric text.
            var parts = keyText.Split(':');
            KeyType keyType;
            if (parts.Length == 2 && Enum.TryParse(parts[1], out keyType))
            {
                profileKey = new KeyProfileKey(parts[0], keyType);
                return true;
            }
            profileKey = new KeyProfileKey();
            return false;
        }
    }
}
