/*
 * Holds the AtlaBase type identifier of a fixture, shows it in a property grid under the
 * "AtlaBase" category, and round-trips it through XML. ReadXml takes the TypeID attribute only
 * when its text parses as a Guid. WriteXml emits an AtlaBase element only for a non-empty
 * identifier. A fresh object left at Guid.Empty therefore writes nothing and keeps Guid.Empty when
 * read back.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;


namespace Weltezo.Personality {
    [Serializable]
    [TypeConverter( typeof( ExpandableObjectConverter ) )]
    public class AtlaBaseDevice : FixtureElement {
        Guid typeID = Guid.Empty;
        private Fixture Fixture => Parent as Fixture;


        public AtlaBaseDevice( Fixture fixture ) : base( fixture ) { }


        public override IFixtureElement Remove() {
            return null;
        }

        [Category( "AtlaBase" )]
        [DisplayName( "Type ID" )]
        [Description( "The AtlaBase global Type ID." )]
        [Browsable( true )]
        [DefaultValue( typeof( Guid ), "00000000-0000-0000-0000-000000000000" )]
        public Guid TypeID {
            get { return typeID; }
            set {
                // The change notification is raised only on a real change, so assigning the
                // current Guid again stays silent.
                if ( value != typeID ) {
                    typeID = value;
                    RaisePropertyChanged( "TypeID" );
                }
            }
        }

        public override string ToString() {
            return TypeID.ToString();
        }

        #region Xml implementation...

        internal override void ReadXml( XPathNavigator xml, ParseData data ) {
            Guid tid;

            // If the text is absent or does not parse, TryParse fails and TypeID keeps its current
            // value instead of being reset to Guid.Empty.
            if ( Guid.TryParse( ReadXmlString( xml, "@TypeID" ), out tid ) ) {
                TypeID = tid;
            }
        }

        public override void WriteXml( XmlWriter xml ) {
            // Guid.Empty stands for no identifier here, so the whole AtlaBase element is skipped
            // rather than written with an all-zero value.
            if ( TypeID != Guid.Empty ) {
                xml.WriteStartElement( "AtlaBase" );
                xml.WriteAttributeString( "TypeID", TypeID.ToString() );
                xml.WriteEndElement();
            }
        }

        #endregion
    }
}
