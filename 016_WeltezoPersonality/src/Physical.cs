/*
 * Holds a fixture's physical description for editing in a property grid, and reads and writes it
 * as XML. Bulb, lens, weight and size are free text strings, while the fixture type and the
 * pan/tilt limits are typed values. Each property setter raises PropertyChanged only when the
 * value actually changes. ReadXml writes the backing fields directly, so loading raises no
 * notifications. WriteXml produces a "Physical" element with Bulb, Lens, Weight, Size and Focus
 * children, which is the same shape ReadXml expects to find under the node it is given.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;

namespace Weltezo.Personality
{
    /// <summary>
    /// Fixture physical data
    /// </summary>
    [Serializable]
    public class Physical : FixtureElement
    {
        /// <summary>
        /// The parent is passed to FixtureElement. Until ReadXml runs or a setter is called, the
        /// strings are null, the ints are 0 and Type holds the enum's zero value.
        /// </summary>
        public Physical(Fixture parent)
            : base(parent)
        {
        }

        #region Properties

        /// <summary>
        /// The Category, DisplayName and Description attributes only group and label properties in
        /// a property grid. The string values are stored exactly as entered, with no numeric or
        /// unit check.
        /// </summary>
        [Category("Bulb")]
        public string Bulb
        {
            get
            {
                return this.bulb;
            }
            set
            {
                // Strings are compared ordinally, so assigning an identical value raises nothing,
                // but a change in letter case counts as a change and raises an event.
                if (this.bulb != value)
                {
                    this.bulb = value;
                    // The name passed must match the property name exactly, or bindings will not
                    // refresh.
                    this.RaisePropertyChanged("Bulb");
                }
            }
        }

        [Category("Bulb")]
        public string Lumens
        {
            get
            {
                return this.lumens;
            }
            set
            {
                if (this.lumens != value)
                {
                    this.lumens = value;
                    this.RaisePropertyChanged("Lumens");
                }
            }
        }

        /// <summary>
        /// The DisplayName differs from the property name, but the change event still uses
        /// "ColourTemp", the real property name.
        /// </summary>
        [Category("Bulb"), DisplayName("Colour Temperature")]
        public string ColourTemp
        {
            get
            {
                return this.colourTemp;
            }
            set
            {
                if (this.colourTemp != value)
                {
                    this.colourTemp = value;
                    this.RaisePropertyChanged("ColourTemp");
                }
            }
        }

        [Category("Lens")]
        public string Lens
        {
            get
            {
                return this.lens;
            }
            set
            {
                if (this.lens != value)
                {
                    this.lens = value;
                    this.RaisePropertyChanged("Lens");
                }
            }
        }
        
        /// <summary>
        /// Although the description speaks of degrees, the value is held as text, so something like
        /// "15-30" is accepted.
        /// </summary>
        [Category("Lens"), DisplayName("Beam Angle"), Description("Maximum beam size in degrees")]
        public string LensDegrees
        {
            get
            {
                return this.lensDegrees;
            }
            set
            {
                if (this.lensDegrees != value)
                {
                    this.lensDegrees = value;
                    this.RaisePropertyChanged("LensDegrees");
                }
            }
        }

        [Category("Weight")]
        public string Weight
        {
            get
            {
                return this.weight;
            }
            set
            {
                if (this.weight != value)
                {
                    this.weight = value;
                    this.RaisePropertyChanged("Weight");
                }
            }
        }

        [Category("Size")]
        public string Height
        {
            get
            {
                return this.height;
            }
            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    this.RaisePropertyChanged("Height");
                }
            }
        }
        
        [Category("Size")]
        public string Width
        {
            get
            {
                return this.width;
            }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }

        [Category("Size")]
        public string Depth
        {
            get
            {
                return this.depth;
            }
            set
            {
                if (this.depth != value)
                {
                    this.depth = value;
                    this.RaisePropertyChanged("Depth");
                }
            }
        }

        /// <summary>
        /// Enum values are compared directly, so reassigning the current type raises no event.
        /// </summary>
        [Category("Movement"), DisplayName("Fixture Type")]
        public FixtureType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// No range check is made, so negative or out-of-range values are stored unchanged.
        /// </summary>
        [Category("Movement"), DisplayName("Pan Maximum"), Description("Maximum pan movement in degrees")]
        public int PanMax
        {
            get
            {
                return this.panMax;
            }
            set
            {
                if (this.panMax != value)
                {
                    this.panMax = value;
                    this.RaisePropertyChanged("PanMax");
                }
            }
        }

        [Category("Movement"), DisplayName("Tilt Maximum"), Description("Maximum tilt movement in degrees")]
        public int TiltMax
        {
            get
            {
                return this.tiltMax;
            }
            set
            {
                if (this.tiltMax != value)
                {
                    this.tiltMax = value;
                    this.RaisePropertyChanged("TiltMax");
                }
            }
        }
        
        [Category("Movement"), DisplayName("Maximum Pan Speed"), Description("Maximum pan speed in degrees per second")]
        public int PanMaxSpeed
        {
            get
            {
                return this.panMaxSpeed;
            }
            set
            {
                if (this.panMaxSpeed != value)
                {
                    this.panMaxSpeed = value;
                    this.RaisePropertyChanged("PanMaxSpeed");
                }
            }
        }

        [Category("Movement"), DisplayName("Maximum Tilt Speed"), Description("Maximum tilt speed in degrees per second")]
        public int TiltMaxSpeed
        {
            get
            {
                return this.tiltMaxSpeed;
            }
            set
            {
                if (this.tiltMaxSpeed != value)
                {
                    this.tiltMaxSpeed = value;
                    this.RaisePropertyChanged("TiltMaxSpeed");
                }
            }
        }

		#endregion

        #region Import/Export

		/// <summary>
		/// Read in this physical element from the given XML
		/// </summary>
		internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            // Bail if necessary
            if (xml == null)
                return;

			// Bulb
			XPathNavigator bulb = xml.SelectSingleNode("Bulb");
			// Each child element is optional. When one is missing, its fields keep whatever they
			// already held rather than being cleared, so reading into an existing instance leaves
			// earlier values in place.
			if (bulb != null)
			{
				// The XML attribute names differ from the property names. For example, the bulb's
				// "Type" attribute fills Bulb, not the fixture Type.
				this.bulb = this.ReadAttributeString(bulb, "Type");
				this.lumens = this.ReadAttributeString(bulb, "Lumens");
				this.colourTemp = this.ReadAttributeString(bulb, "ColourTemp");
			}

			// Lens
			XPathNavigator lens = xml.SelectSingleNode("Lens");
			if (lens != null)
			{
				// The "Name" attribute fills Lens and "Degrees" fills LensDegrees.
				this.lens = this.ReadAttributeString(lens, "Name");
				this.lensDegrees = this.ReadAttributeString(lens, "Degrees");
			}

			// Weight
			XPathNavigator weight = xml.SelectSingleNode("Weight");
			if (weight != null)
			{
				// Weight is read from the "Kg" attribute as text, with no unit conversion.
				this.weight = this.ReadAttributeString(weight, "Kg");
			}

			// Size
			XPathNavigator size = xml.SelectSingleNode("Size");
			if (size != null)
			{
				this.height = this.ReadAttributeString(size, "Height");
				this.width = this.ReadAttributeString(size, "Width");
				this.depth = this.ReadAttributeString(size, "Depth");
			}

			// Movement
			XPathNavigator focus = xml.SelectSingleNode("Focus");
			// Movement data lives under a "Focus" element, matching what WriteXml emits.
			if (focus != null)
			{
				var fixtureType = this.ReadAttributeString(focus, "Type");
				// Enum.IsDefined with a string checks member names only and is case-sensitive. Any
				// unknown name, wrong-cased name or numeric text such as "2" fails the check, so
				// type keeps its previous value. Checking first means Enum.Parse is never reached
				// with input it would reject.
				if (!string.IsNullOrEmpty(fixtureType) && Enum.IsDefined(typeof(FixtureType), fixtureType))
				{
					this.type = (FixtureType)Enum.Parse(typeof(FixtureType), fixtureType);
				}
				// Unlike type, these four fields are reassigned whenever a Focus element exists,
				// whatever ReadAttributeInteger returns for a missing attribute.
				this.panMax = this.ReadAttributeInteger(focus, "PanMax");
				this.tiltMax = this.ReadAttributeInteger(focus, "TiltMax");
				this.panMaxSpeed = this.ReadAttributeInteger(focus, "PanMaxSpeed");
				this.tiltMaxSpeed = this.ReadAttributeInteger(focus, "TiltMaxSpeed");
			}
		}

        /// <summary>
        /// Write out this element in Xml format
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            // This wrapping element is not read by ReadXml itself, which selects Bulb, Lens and
            // the rest relative to the node it is handed. That node must therefore be this
            // Physical element.
            xml.WriteStartElement("Physical");

			// Bulb
			xml.WriteStartElement("Bulb");
			// Every attribute is written unconditionally, so after a round trip all five child
			// elements are present.
			xml.WriteAttributeString("Type", this.bulb);
			xml.WriteAttributeString("Lumens", this.lumens);
			xml.WriteAttributeString("ColourTemp", this.colourTemp);
			xml.WriteEndElement();

			// Lens
			xml.WriteStartElement("Lens");
			xml.WriteAttributeString("Name", this.lens);
			xml.WriteAttributeString("Degrees", this.lensDegrees);
			xml.WriteEndElement();

			// Weight
			xml.WriteStartElement("Weight");
			xml.WriteAttributeString("Kg", this.weight);
			xml.WriteEndElement();

			// Size
			xml.WriteStartElement("Size");
			xml.WriteAttributeString("Height", this.height);
			xml.WriteAttributeString("Width", this.width);
			xml.WriteAttributeString("Depth", this.depth);
			xml.WriteEndElement();

			// Movement
			xml.WriteStartElement("Focus");
			// ToString gives the member name, which ReadXml's IsDefined check accepts. A value
			// that is not a defined member would be written as a number, and reading it back would
			// then leave type unchanged.
			xml.WriteAttributeString("Type", this.type.ToString());
			xml.WriteAttributeString("PanMax", this.panMax.ToString());
			xml.WriteAttributeString("TiltMax", this.tiltMax.ToString());
			xml.WriteAttributeString("PanMaxSpeed", this.panMaxSpeed.ToString());
			xml.WriteAttributeString("TiltMaxSpeed", this.tiltMaxSpeed.ToString());
			xml.WriteEndElement();

			// Closes the Physical element opened at the start of this method.
			xml.WriteEndElement();
        }
        #endregion

		/// <summary>
		/// Function not used by this class
		/// </summary>
		public override IFixtureElement Remove()
		{
			// Physical data cannot be detached from its fixture through the IFixtureElement
			// removal path. Callers walking elements to remove them must not include this one.
			throw new NotSupportedException();
		}

		#region Member Variables

		/// <summary>
		/// These fields are assigned directly by ReadXml and read directly by WriteXml. Only the
		/// property setters raise change notifications.
		/// </summary>
		private string bulb;
		private string lumens;
		private string colourTemp;
		private string lens;
		private string lensDegrees;
		private string weight;
		private string height;
		private string width;
		private string depth;
		/// <summary>
		/// This field starts at the enum's zero value and keeps it if the XML has no valid Focus
		/// Type.
		/// </summary>
		private FixtureType type;
		private int panMax;
		private int tiltMax;
		private int panMaxSpeed;
		private int tiltMaxSpeed;
		#endregion
	}
}
