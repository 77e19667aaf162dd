/*
 * Holds the AtlaBase mode identifier of a mode and round-trips it through XML as the ModeID
 * attribute of an AtlaBase element. It works like the device counterpart, with one difference in
 * the setter. Reading ignores a ModeID that does not parse as a Guid. Writing omits the element
 * while the identifier is Guid.Empty.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;


namespace Weltezo.Personality {
    [Serializable]
    [TypeConverter( typeof( ExpandableObjectConverter ) )]
    public class AtlaBaseMode : FixtureElement {
        #region Base Overrides...

        private Mode Fixture => Parent as Mode;
        private Guid modeID = Guid.Empty;

        public AtlaBaseMode( Mode mode ) : base( mode ) { }


        public override IFixtureElement Remove() {
            return null;
        }

        public override string ToString() {
            return ModeID.ToString();
        }

        [Category( "AtlaBase" )]
        [DisplayName( "Mode ID" )]
        [Description( "The AtlaBase mode identifier." )]
        [Browsable( true )]
        [DefaultValue( typeof( Guid ), "00000000-0000-0000-0000-000000000000" )]
        public Guid ModeID {
            get { return modeID; }
            set {
                // The setter has no equality check, so ModeID raises a change notification on
                // every assignment, even when the same Guid is assigned again.
                modeID = value;
                RaisePropertyChanged( "ModeID" );
            }
        }

        #endregion

        #region Xml implementation...

        internal override void ReadXml( XPathNavigator xml, ParseData data ) {
            Guid mid;

            // A missing or malformed ModeID leaves the current value untouched.
            if ( Guid.TryParse( ReadXmlString( xml, "@ModeID" ), out mid ) ) {
                ModeID = mid;
            }
        }

        public override void WriteXml( XmlWriter xml ) {
            // An empty identifier produces no output at all.
            if ( ModeID != Guid.Empty ) {
                xml.WriteStartElement( "AtlaBase" );
                xml.WriteAttributeString( "ModeID", ModeID.ToString() );
                xml.WriteEndElement();
            }
        }

        #endregion
    }
}
