using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;

namespace Weltezo.Personality
{
	/// <summary>
	/// Represents a valid version of a device RDM mode
	/// </summary>
	[Serializable]
	public class RDMModeVersion : FixtureElement
	{
		#region Construction

        /// <summary>
        /// Null when the parent is not an RDMMode, for example after the default constructor.
        /// </summary>
        private RDMMode RDMMode
		{
			get { return this.Parent as RDMMode; }
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public RDMModeVersion()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public RDMModeVersion(RDMMode rdmMode)
			: base(rdmMode)
		{
		}
		#endregion

        #region IFixtureElement Members

        /// <summary>
        /// Remove this RDMModeVersion from its parent RDMMode 
        /// </summary>
        /// <returns>This RDMModeVersion if  removal was successful, otherwise null</returns>
        public override IFixtureElement Remove()
        {
            // Dereferences the parent mode directly, so calling this on a version with no RDMMode
            // parent throws.
            if (this.RDMMode.Versions.Remove(this))
                return this;

            return null;
        }

        #endregion

		#region Properties

		/// <summary>
		/// The device software ID
		/// </summary>
		[Category("RDM")]
		[DisplayName("Software ID")]
		[Description("The RDM device software version number for the fixture.")]
		[Browsable(true)]
		public int SoftwareId
		{
			get { return this.softwareId; }
			set
			{
				if (value != this.softwareId)
				{
					this.softwareId = value;
					this.RaisePropertyChanged("SoftwareId");
				}
			}
		}
		/// <summary>
		/// The RDM mode id
		/// </summary>
		[Category("RDM")]
		[DisplayName("Personality ID")]
		[Description("The RDM mode ID.")]
		[Browsable(true)]
		public int PersonalityId
		{
			get { return this.personalityId; }
			set
			{
				if (value != this.personalityId)
				{
					this.personalityId = value;
					this.RaisePropertyChanged("PersonalityId");
				}
			}
		}

        public override string ToString()
        {
            return String.Format("Software: {0}, Personality: {1}", this.SoftwareId, this.PersonalityId);
        }
		#endregion

		#region Import/Export

		/// <summary>
		/// Read in this version element from the given XML
		/// </summary>
		internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			// Both IDs default to -1 when the attribute is absent, matching the field
			// initialisers, so -1 means unset.
			this.softwareId = this.ReadAttributeInteger(xml, "SoftwareID", -1);
			this.personalityId = this.ReadAttributeInteger(xml, "PersonalityID", -1);
		}

		/// <summary>
		/// Write out this element in Xml format
		/// </summary>
		public override void WriteXml(XmlWriter xml)
		{
			// Write out our Version element
            xml.WriteStartElement("Version");
            // Always written, so an unset ID round-trips as -1.
            xml.WriteAttributeString("SoftwareID", this.softwareId.ToString());
            xml.WriteAttributeString("PersonalityID", this.personalityId.ToString());
			xml.WriteEndElement();
		}
		#endregion

		#region Member Variables

		/// <summary>
		/// -1 marks an ID that has not been given.
		/// </summary>
		private int softwareId = -1;
		private int personalityId = -1;
		#endregion
	}
}
