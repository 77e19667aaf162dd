/*
 * Holds one entry of a fixture's change history: a free-text date, author and comment, plus the
 * personality version the entry belongs to, where -1 means no version is set. The entry reads from
 * and writes to a "History" XML element. The overloads that take a ref version index let a caller
 * walking a list of entries carry the last known version forward. Entries with no Version
 * attribute then take the one before them on read, and are written with it on save.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
	[Serializable]
	public class History : FixtureElement
	{
		#region - Private Members -
		private string			date;
		private string			author;
		private string			comment;
        /// <summary>
        /// -1 marks "no version known"; both XML methods test for that value instead of storing a
        /// separate flag.
        /// </summary>
        private int             version = -1;
		#endregion

		#region - Class Functions -
		public History(Fixture parent)
	 	 :	base(parent)
		{
		}

		/// <summary>
		/// Copies all four fields directly, so no PropertyChanged events fire for the new instance.
		/// </summary>
		public History(Fixture parent, History source)
			: this(parent)
		{
			this.date = source.date;
			this.author = source.author;
			this.comment = source.comment;
            this.version = source.version;
		}

		#endregion

		#region - Public Properties -
		[Category("History")]
		[DisplayName("Date")]
		[Description("The date on which the change to the personality was made.")]
		public string Date
		{
			get { return this.date; }
			set
			{
				if (this.date != value)
				{
					this.date = value;
					RaisePropertyChanged("Date");
				}
			}
		}

		[Category("History")]
		[Description("The person who created or edited the personality.")]
		public string Author
		{
			get { return this.author; }
			set
			{
				if (this.author != value)
				{
					this.author = value;
					RaisePropertyChanged("Author");
				}
			}
		}

		[Category("History")]
		[Description("Information about any changes that have been made or errors that have been corrected.")]
		public string Comment
		{
			get { return this.comment; }
			set
			{
				if (this.comment != value)
				{
					this.comment = value;
					RaisePropertyChanged("Comment");
				}
			}
		}

		/// <summary>
		/// The display name is the date, so an entry can only be renamed through Date; setting Name
		/// always throws.
		/// </summary>
		public override string Name
		{
			get { return this.Date; }
			set { throw new InvalidOperationException(); }
		}

        [Category("History")]
        [DisplayName("Added In Version")]
        [Description("The personality version in which the history tag was added")]
        public int Version
        {
            get { return this.version; }
            set
            {
                if (this.version != value)
                {
                    this.version = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }



        //	This exists because people don't know about the Version tag or forget to set it,
        //	and it is better for the user to be able to set it to the correct version at the
        //	point of the edit than to have to go through and manually update the XML.
        public void SetCurrentVersion()
        {
            Fixture fix = Parent as Fixture;
            if (fix != null)
            {
                //	If we're dirty, then this will be the next version, otherwise we guess it'll be the following version.
                this.Version = fix.PersonalityVersion + (fix.IsDirty ? 0 : 1);
            }
        }



		#endregion

		#region - XML Methods -

        /// <summary>
        /// versionIndex is shared across consecutive calls. Example: entries with Version 3, none,
        /// then 5 read as 3, 3, 5, and versionIndex ends at 5.
        /// </summary>
        internal void ReadXml(XPathNavigator xml, ref int versionIndex)
        {
            date = ReadAttributeString(xml, "Date");
            author = ReadAttributeString(xml, "Author");
            comment = ReadAttributeString(xml, "Comment");
            int ver = ReadAttributeInteger(xml, "Version", -1);
            if (ver != -1)
            {
                version = versionIndex = ver;
            }
            else
            {
                // With no Version attribute, the entry inherits the running index, which is still
                // -1 if no earlier entry had one.
                version = versionIndex;
            }
        }

        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            // Starting at -1 means a lone entry without a Version attribute keeps the -1 "unset"
            // value.
            int versionIndex = -1;
            this.ReadXml(xml, ref versionIndex);
		}

        public void WriteXml(XmlWriter xml, ref int tagIndex)
        {
            xml.WriteStartElement("History");
            xml.WriteAttributeString("Date", this.date);
            xml.WriteAttributeString("Author", this.author);
            xml.WriteAttributeString("Comment", this.comment);
            // An entry with its own version also updates tagIndex. An unset entry writes whatever
            // tagIndex holds, so versions 4 then -1 are written as 4 and 4. tag is never null
            // here, so only the -1 test matters.
            int? tag = (this.version != -1) ? tagIndex = this.version : tagIndex;
            if ((tag != null) && (tag != -1))
            {
                xml.WriteAttributeString("Version", tag.ToString());
            }
            xml.WriteEndElement();
        }

        public override void WriteXml(XmlWriter xml)
        {
            int version = -1;
            this.WriteXml(xml, ref version);
		}

		public static History FromXml(Fixture parent, XPathNavigator xml)
		{
			History history = new History(parent);
			// No ParseData is passed; the ReadXml overload used here ignores it.
			history.ReadXml(xml, null);
			return history;
		}

		#endregion

		#region - IFixtureElement Methods -

		public override IFixtureElement Remove()
		{
			// Only detaches when the parent is a Fixture, and returns this either way, so the
			// caller can keep or re-add it.
			Fixture fixture = Parent as Fixture;
			if (fixture != null)
			{
				fixture.History.Remove(this);
			}
			return this;
		}

		#endregion
	}
}
