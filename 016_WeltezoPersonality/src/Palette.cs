namespace Weltezo.Personality {
	using System.ComponentModel;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using System;
	using System.Xml;

	/// <summary>
	/// Class to define palettes on the Weltezo Fixture
	/// </summary>
	[Serializable]
	public class Palette : FixtureElement {
		private int id = 1;

		private string legend = string.Empty;

		private int number = 1;

		private int page = 1;

		private SetCollection code;

		public Palette(IFixtureElement parent) : base(parent) {
			this.code = new SetCollection(this);

			// Raises the change on behalf of the collection, not this palette.
			this.code.ListChanged += delegate(object source, ListChangedEventArgs e) {
				this.RaisePropertyChanged(source, "Code");
			};
		}

		public Palette(IFixtureElement parent, Palette source) : this(parent) {
			this.id = source.id;
			base.Name = source.Name;
			this.legend = source.legend;
			this.number = source.number;
			this.page = source.page;
			// Replaces the collection built by the chained constructor, so the handler is attached
			// again to the new one.
			this.code = new SetCollection(this, source.Code);

			this.code.ListChanged += delegate(object src, ListChangedEventArgs e) {
				this.RaisePropertyChanged(src, "Code");
			};
		}

		public Palette(IFixtureElement parent, Function ExistingFunction, int Percentage) :
			this(parent) 
		{
			// The function is used without a null check here, unlike AddFunction.
			this.Code.Add(ExistingFunction, Percentage);
			this.Name = ExistingFunction.Name;
		}

		/// <summary>
		/// Gets or sets the palette ID.
		///	This ID should be unique to the palette.
		/// </summary>
		/// <remarks>
		/// This is used to determine the handle offset at which the palette is displayed on the desk.
		/// </remarks>
		[Browsable(true)]
		[Category("Palette")]
		[DisplayName("Palette ID")]
		[Description("Unique ID of Palette. Determines the handle offset at which the palette is displayed on the desk.")]
		public int Id {
			get {
				return this.id;
			}
			set {
				if (this.id != value) {
					this.id = value;
					this.RaisePropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// Gets or sets the palette name
		/// </summary>
		[Browsable(true)]
		[Category("Palette")]
		[Description("Name of the Palette.")]
		public override string Name {
			get {
				return base.Name;
			}
			set
			{
				if (base.Name != value) {
					base.Name = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Gets or sets the palette legend
		/// </summary>
		/// <exception cref="PersonalityException">
		/// Thrown when an attempt is made to set the legend to a string longer than 10 characters.
		/// </exception>
		/// <remarks>If the given legend is the standard (shortened) name, legend is then set to empty
		/// to indicate that it is at default.</remarks>
		[Browsable(true)]
		[Category("Palette")]
		[Description("Legend of Palette.")]
		public string Legend {
			get {
				if (string.IsNullOrEmpty(this.legend)) {	
					// An empty stored legend means the default, which is the name cut to 10
					// characters.
					return Name.Length > 10 ? Name.Substring(0, 10) : Name; 	
				} else {
					return this.legend;
				}

			}
			set {

				// maximum name string length is 10
				if (value.Length > 10) {
					throw new PersonalityException("The entered palette legend exceeds 10 characters.");
				}

				var nameTest = this.Name;

				if (nameTest.Length > 10) nameTest = nameTest.Substring(0, 10);

				// Update the legend based on the value entered
				if (value == nameTest)
					this.legend = "";
				else
					this.legend = value;

				RaisePropertyChanged("Legend");
			}
		}

		/// <summary>
		/// Gets or sets the palette number
		/// </summary>
		/// <remarks>Determines the position at which the palette is displayed on the desk.</remarks>
		[Browsable(true)]
		[Category("Palette")]
		[Description("Number of Palette. Determines the position at which the palette is displayed on the desk.")]
		public int Number {
			get {
				return this.number;
			}
			set {
				if (this.number != value) {
					this.number = value;
					this.RaisePropertyChanged("Number");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Page number of the desk which the palette is to be placed on.
		/// </summary>
		[Browsable(true)]
		[Category("Palette")]
		[Description("Sets or Returns the page on the desk which the palette is to be placed on.")]
		public int Page {
			get {
				return this.page;
			}
			set {
				if (this.page != value) {
					this.page = value;
					this.RaisePropertyChanged("Page");
				}
			}
		}

		/// <summary>
		/// Gets the collection of controls that are set in this Palette
		/// </summary>
		[Browsable(false)]
		[Description("Returns reference to a collection of Controls that are set in this Palette")]
		public SetCollection Code {
			get {
				return this.code;
			}
		}

		/// <see cref="FixtureElement.ReadXml(System.Xml.XPath.XPathNavigator, ParseData)"/>
		internal override void ReadXml(XPathNavigator xml, ParseData data) {
			this.id = ReadAttributeInteger(xml, "ID");
			// The name is set before the legend, because the Legend setter compares against it. A
			// legend over 10 characters in the file throws.
			base.Name = ReadAttributeString(xml, "Name");
			this.Legend = ReadAttributeString (xml, "Legend");
			this.number = ReadAttributeInteger(xml, "Number");
			this.page = ReadAttributeInteger(xml, "Page");
			this.code.Code = ReadAttributeString (xml, "SetControl");
		}

		/// <see cref="IFixtureElement.WriteXml(System.Xml.XmlWriter)"/>
		public override void WriteXml(XmlWriter xml) {
			xml.WriteStartElement("Palette");
			xml.WriteAttributeString("ID", this.id.ToString());
			xml.WriteAttributeString("Name", this.Name);
			
			// Only write the legend if there is one
			if(legend != null && !string.IsNullOrEmpty(legend))
				xml.WriteAttributeString("Legend", this.legend);

			xml.WriteAttributeString("Number", this.number.ToString());
			xml.WriteAttributeString("Page", this.page.ToString());
			xml.WriteAttributeString ("SetControl", this.Code.ToString());
			xml.WriteEndElement();
		}

		public void AddFunction(Function ExistingFunction) {
			// -1 is passed through as the percentage.
			this.AddFunction(ExistingFunction, -1);
		}

		public void AddFunction(Function ExistingFunction, int Percentage) {
			if (ExistingFunction != null) {
				this.Code.Add(ExistingFunction, Percentage);
			}
		}

		/// <see cref="IFixtureElement.Remove()"/>
		public override IFixtureElement Remove() {
			PaletteGroup paletteGroup = this.Parent as PaletteGroup;

			if (paletteGroup != null) {
				paletteGroup.Remove(this);
			}

			return this;
		}
	}
}
