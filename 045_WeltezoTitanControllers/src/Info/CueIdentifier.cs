using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Identifier for cues
    /// </summary>
    public class CueIdentifier : IEquatable<CueIdentifier>
    {
        /// <summary>
        /// Equals and GetHashCode use only CueNumber, ParentNumber and ParentType. Changing any of
        /// these while the identifier is a dictionary key makes the entry unreachable. Category and
        /// AttemptToUseNotesAsName do not affect equality.
        /// </summary>
        private Decimal cueNumber = 0;
        private Decimal parentNumber = 0;
        private UserTypeConstants parentType = UserTypeConstants.INVALID;

        /// <summary>
        /// Gets or sets the cue number.
        /// </summary>
        public Decimal CueNumber
        {
            get { return cueNumber; }
            set { cueNumber = value; }
        }

        /// <summary>
        /// Gets or sets the parent number.
        /// </summary>
        public Decimal ParentNumber
        {
            get { return parentNumber; }
            set { parentNumber = value; }
        }

        /// <summary>
        /// Gets or sets the type of the parent.
        /// </summary>
        public UserTypeConstants ParentType
        {
            get { return parentType; }
            set { parentType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to attempt notes
        /// as the display name
        /// </summary>
        public bool AttemptToUseNotesAsName { get; set; }

        /// <summary>
        /// Equals override
        /// </summary>
        /// <param name="obj">The object to check</param>
        /// <returns>True if the objects are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj is CueIdentifier)
            {
                return Equals((CueIdentifier)obj);
            }

            return false;
        }

        /// <summary>
        /// Cue equals function
        /// </summary>
        /// <param name="other">The cue id to check</param>
        /// <returns>True if the cues are equal</returns>
        public bool Equals(CueIdentifier other)
        {
            // Decimal equality compares values, so 1.0 and 1.00 are equal cue numbers.
            return other != null && cueNumber == other.CueNumber && parentNumber == other.parentNumber && ParentType == other.ParentType;
        }

        /// <summary>
        /// Gets the hashcode of this object
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal identifiers hash alike.
            return new HashCoder(2).Hash(cueNumber).Hash(parentNumber).Hash(ParentType).HashCode;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // The category prefix appears only when it is not blank and AttemptToUseNotesAsName is
            // set, for example "Intro:3.00"; otherwise only the number is shown.
            return (string.IsNullOrWhiteSpace(Category) || AttemptToUseNotesAsName == false) ? Number : $"{Category}:{Number}";
        }

        /// <summary>
        /// A usable display name for the cue - based on notes if present
        /// </summary>
        public string Category
        {
            get;
            set;
        }

        /// <summary>
        /// A number as a string
        /// </summary>
        public string Number
        {
            get
            {
                // "F" formats with the culture's default decimal digits, for example 3.5 gives
                // "3.50" in a culture with two.
                string retVal = this.cueNumber.ToString("F");
                if (Titan.General.DisableDecimalPoints)
                {
                    // The digits are cut, not rounded: "3.99" becomes "3".
                    int dotPosition = retVal.IndexOf('.');
                    if (dotPosition >= 0)
                    {
                        retVal = retVal.Substring(0, dotPosition);
                    }
                }

                return retVal;
            }
        }
    }
}
