/*
 * Pairs a display text format with a number of decimal places as a value type.
 * DisplayFormatConverter handles its conversion for editors.
 */
using Weltezo.Personality.Converters;

using System;
using System.ComponentModel;


namespace Weltezo.Personality {
    [Serializable]
    [TypeConverter( typeof( DisplayFormatConverter ) )]
    public struct DisplayFormat {
        DisplayTextFormat type;
        DecimalPlaces decimalPlaces;

        /// <summary>
        /// As a struct, each copy is independent. Changing Type on a copy returned by a property
        /// getter leaves the stored value unchanged until it is assigned back.
        /// </summary>
        public DisplayFormat( DisplayTextFormat Type, DecimalPlaces DecimalPlaces ) {
            type = Type;
            decimalPlaces = DecimalPlaces;
        }

        public DisplayTextFormat Type {
            get { return type; }
            set { type = value; }
        }

        [DisplayName( "Decimal Places" )]
        public DecimalPlaces DecimalPlaces {
            get { return decimalPlaces; }
            set { decimalPlaces = value; }
        }
    }
}
