using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
    /// <summary>
    /// The RDM manufacturer and model ids of the fixture, used to find its personality from a
    /// discovered device. -1 marks an id that has not been given.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RDMDevice : FixtureElement
    {
        private int manufacturer = -1;
        private int model = -1;

        public RDMDevice(Fixture fixture) : base(fixture) { }

        [Category("RDM")]
        [DisplayName("Manufacturer ID")]
        [Description("The RDM manufacturer ID of the fixture.")]
        public int Manufacturer
        {
            get { return manufacturer; }
            set
            {
                if (value != manufacturer)
                {
                    manufacturer = value;
                    RaisePropertyChanged("Manufacturer");
                }
            }
        }

        [Category("RDM")]
        [DisplayName("Model ID")]
        [Description("The RDM device model ID of the fixture.")]
        public int Model
        {
            get { return model; }
            set
            {
                if (value != model)
                {
                    model = value;
                    RaisePropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// RDM information belongs to the fixture and cannot be removed from it.
        /// </summary>
        public override IFixtureElement Remove()
        {
            return null;
        }

        public override string ToString()
        {
            return string.Format("Manufacturer: {0}, Model: {1}", Manufacturer, Model);
        }

        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            manufacturer = ReadAttributeInteger(xml, "ManufacturerID", -1);
            model = ReadAttributeInteger(xml, "ModelID", -1);
        }

        /// <summary>
        /// Nothing is written while both ids are unset.
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            if (manufacturer != -1 || model != -1)
            {
                xml.WriteStartElement("RDM");
                xml.WriteAttributeString("ManufacturerID", manufacturer.ToString());
                xml.WriteAttributeString("ModelID", model.ToString());
                xml.WriteEndElement();
            }
        }
    }
}
