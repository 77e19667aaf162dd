/*
 * Holds a fixture's manual reference, a filename or path plus a summary text, and reads or writes
 * it as a "Manual" XML element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
	[Serializable]
	public class Manual : FixtureElement
	{
		#region - Private Members -
		private string filename;
		private string summary;
		#endregion

		#region - Class Functions -

		public Manual(Fixture parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Copies the fields directly, so no change events fire.
		/// </summary>
		public Manual(Fixture parent, Manual source)
			: this(parent)
		{
			this.filename = source.filename;
			this.summary = source.summary;
		}

        #endregion

        #region - Public Properties -

        [Category("Manual")]
		[Description("Filename and path specifying the location of the Manual for this fixture.")]
		public string Filename
		{
			get { return this.filename; }
			set
			{
				// Change events fire only on a real change, so rebinding to the same value is
				// quiet.
				if (this.filename != value)
				{
					this.filename = value;
					RaisePropertyChanged("Filename");
				}
			}
		}

		[Category("Manual")]
		[Description("Information about the manual file such as when it was last updated.")]
		public string Summary
		{
			get { return this.summary; }
			set
			{
				if (this.summary != value)
				{
					this.summary = value;
					RaisePropertyChanged("Summary");
				}
			}
		}

        #endregion

        #region - XML Methods -
        internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			// A missing attribute yields whatever ReadAttributeString returns for it; no default
			// is applied here.
			filename = ReadAttributeString(xml, "Filename");
			summary = ReadAttributeString(xml, "Summary");
		}

		public override void WriteXml(XmlWriter xml)
		{
			xml.WriteStartElement("Manual");
			xml.WriteAttributeString("Filename", filename);
			xml.WriteAttributeString("Summary", summary);
			xml.WriteEndElement();
		}
        #endregion
    }
}
