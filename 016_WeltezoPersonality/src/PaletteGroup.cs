namespace Weltezo.Personality {
	using System;
	using System.Linq;
	using System.ComponentModel;
	using System.Xml;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using Weltezo.Personality.Converters;

	/// <summary>
	/// Class to allow palettes to be split into different categories.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(PaletteGroupPropertyFilter))]
	public class PaletteGroup : FixtureElementBindingList<Palette> {
		public PaletteGroup(IFixtureElement parent) : base(parent) 
		{

		}

		/// <summary>
		/// Copies each palette with this group as its new parent.
		/// </summary>
		public PaletteGroup(PaletteGroup source, IFixtureElement parent) : this(parent) {			
			Name = source.Name;
			foreach(Palette palette in source) {
				Add(new Palette(this, palette));	
			}
		}

		/// <summary>
		/// Gets the name of the Group
		/// </summary>
		[Browsable(true)]
		[Category("Palette Group")]
		[Description("Name of Palette the Group.")]
		public override string Name {
			get {
				return base.Name;
			}
			set {
				base.Name = value;
			}
		}

		/// <summary>
		/// Resolve an Palette from its ID
		/// </summary>
		/// <param name="id">The Palette ID</param>
		/// <returns>The Palette that matches the ID or NULL if no match</returns>
		public Palette LookupPalette(int id) {
			return this.FirstOrDefault(item => item.Id == id);
		}

		internal void ReadXml(XPathNavigator xml, ParseData data) {
			// Unlike palettes, a missing name reads as empty here.
			this.Name = xml.GetAttribute("Name", string.Empty);

			foreach(XPathNavigator chanXml in xml.Select("Palette"))
			{
				Palette p = new Palette(this);
				p.ReadXml(chanXml, data);
				this.Add(p);
			}
		}

		public void WriteXml(XmlWriter xml) {
			xml.WriteStartElement("Group");
			xml.WriteAttributeString("Name", this.Name);

			foreach(Palette p in this) {
				p.WriteXml(xml);
			}
			xml.WriteEndElement();
		}

		public static PaletteGroup FromXml(FixtureElement parent, XPathNavigator xml) {
			PaletteGroup group = new PaletteGroup(parent);
			// Reading is done with no parse data, which is passed on to each palette.
			group.ReadXml(xml, null);
			return group;
		}

		public override IFixtureElement Remove() {

			Fixture parentFixture = this.Parent as Fixture;
			
			if(parentFixture != null)
			{
				// Detaches from the fixture's palette list before the base removal runs.
				parentFixture.Palettes.Remove(this);
			}

			return base.Remove();
		}
	}
}
