using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Collections.Generic;

namespace Weltezo.Personality
{
    /// <summary>
    /// Used to set an attribute setting.
    /// </summary>
    [Serializable]
    public class Set : FixtureElement
    {
		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		public Set(IFixtureElement parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Construct from source Set
		/// </summary>
		public Set(IFixtureElement parent, Set source) : this(parent)
		{
			// Copies values only; the new Set takes the given parent and not the parent of the
			// source.
			this.type = source.type;
			this.attributeId = source.attributeId;
			this.functionId = source.functionId;
			this.level = source.level;
			this.dmxValue = source.dmxValue;
		}
		#endregion

		/// <summary>
		/// The name is built from the set's contents; the setter ignores any value it is given.
		/// </summary>
		public override string Name
		{
			get
			{
				string name;

				// May be null when no fixture is reachable or the ID matches no attribute; each
				// branch falls back to the raw IDs.
				Attribute attribute = this.GetLinkedAttribute();

				switch (this.Type)
				{
					case "DMX":
						{
							// For example an attribute named Gobo with DMX value 128 gives
							// "Gobo@128".
							name = (attribute != null ? attribute.Name : this.attributeId) + "@" + this.dmxValue;
						}
						break;
					// Everything that is not DMX, including a null type, is named like a Control
					// set.
					default:
						{
							if (attribute != null)
							{
								name = attribute.Name + ": ";

								Function function = attribute.LookupFunction(this.functionId);

								name += function != null ? function.Name : this.functionId.ToString();
							}
							else
							{
                                // Without a linked attribute, "3" and function 2 give "3:2".
                                name = String.Format("{0}:{1}", this.attributeId, this.functionId);
							}
							// Append level
							if (this.level != -1)
								name = name + ":" + this.level.ToString(System.Globalization.CultureInfo.InvariantCulture);
							break;
						}
				}
				// A level of -1 means none, so ":level" is appended only when a level was set.
				return name;
			}
			set
			{

			}
		}

		#region Properties
		/// <summary>
		/// The type of this set
		/// </summary>
		[Browsable(false), Category("Set Control/DMX"), Description("Returns or Sets the type of this Set Command, 'Control' = Set Control, 'DMX' = Set DMX channel to specific value"
		 )]
		public string Type
		{
			get
			{
				return this.type;
			}
			set
			{
				if (value != this.type)
				{
					this.type = value;
					this.RaisePropertyChanged("Type");
					// Name is derived from these fields, so every setter also raises a change for
					// Name.
					this.RaisePropertyChanged("Name");
				}
			}
		}
        /// <summary>
        /// The one-based attribute id
        /// </summary>
        [Browsable(true), Category("Control"), Description("Returns or Sets the ID or Name of the Attribute to Set")]
        public string AttributeId
        {
            get
            {
                return this.attributeId;
            }
            set
            {
                if (value != this.attributeId)
                {
                    this.attributeId = value;
                    this.RaisePropertyChanged("AttributeId");
                    this.RaisePropertyChanged("Name");
                }
            }
        }
		/// <summary>
		/// The one-based function id
		/// </summary>
        [Browsable(true), Category("Control"), DisplayName("Function ID"), Description("Returns or Sets the ID or Name of the Function that the specified Attribute is to be set to")]
		public int FunctionId
		{
			get 
			{ 
				return this.functionId; 
			}
			set 
			{
                if (value != this.functionId)
				{
                    this.functionId = value;
					this.RaisePropertyChanged("FunctionId");
					this.RaisePropertyChanged("Name");
				}
			}
		}
        /// <summary>
        /// The level to set the function to
        /// </summary>
        [Browsable(true), Category("Control"), Description("The percentage value to set the specified Function to. (Not Required)")]
        public float Level
        {
            get
            {
                return this.level;
            }
            set
            {
                if (value != this.level)
                {
                    this.level = value;
                    this.RaisePropertyChanged("Level");
                    this.RaisePropertyChanged("Name");
                }
            }
        }
		/// <summary>
		/// The DmxValue to set
		/// </summary>
        [Browsable(false), Category("Control"), Description("The DMX value to set the specified channel to"), NotifyParentProperty(true)]
		public byte DmxValue
		{
			get
			{
				return this.dmxValue;
			}
			set
			{
				if (value != this.dmxValue)
				{
					this.dmxValue = value;
					this.RaisePropertyChanged("DmxValue");
					this.RaisePropertyChanged("Name");
				}
			}
		}
		#endregion

        #region Import/Export

        /// <summary>
        /// Read in this Set element from the given XML
        /// </summary>
        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
        }

        /// <summary>
        /// Write this control element out in Xml format
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
        }
		#endregion

		#region Linking/Unlinking

		/// <summary>
		/// Get the fixture linked to this set.
		/// </summary>
		public Fixture GetLinkedFixture()
		{
			IFixtureElement parent = this.Parent;

			// Walks up through palettes, macro steps and so on until it reaches a Fixture or runs
			// out of parents.
			while (parent != null && !(parent is Fixture))
			{
				parent = parent.Parent;
			}

			return parent as Fixture;
		}

		/// <summary>
		/// The attribute linked to this set or null. 
		/// </summary>
		/// <param name="fixture">Optional source fixture for the attribute, if null then attempt to figure it out from the parent tree.</param>
		[Browsable(false)]
		public Attribute GetLinkedAttribute(Fixture fixture = null)
		{
			// An empty attribute ID never links, which avoids a lookup with an empty key.
			if (String.IsNullOrEmpty(this.attributeId))
				return null;

			if (fixture == null)
				fixture = this.GetLinkedFixture();

			if (fixture == null)
				return null;

			return fixture.LookupAttribute(this.attributeId);
		}

		/// <summary>
		/// The function of the attribute linked to this set or null. 
		/// </summary>
		/// <param name="fixture">Optional source fixture for the attribute, if null then attempt to figure it out from the parent tree.</param>
		[Browsable(false)]
		public Function GetLinkedFunction(Fixture fixture = null)
		{
			Attribute attribute = this.GetLinkedAttribute(fixture);

			if (attribute == null)
				return null;

			return attribute.LookupFunction(this.functionId);
		}

		/// <summary>
		/// Validate our link to our attribute
		/// </summary>
		/// <param name="correctLevel">True to correct our level to function limits</param>
		/// <returns>True if set is valid</returns>
		public bool Validate(bool correctLevel)
		{
            // Function IDs are one-based, so anything below 1 counts as invalid.
            if (string.IsNullOrEmpty(this.attributeId) || this.functionId < 1)
				return false;

			Fixture fixture = this.GetLinkedFixture();

			// A set with no reachable fixture cannot be checked further and is treated as valid.
			if (fixture == null)
				return true;

			// Validate our function
			Function function = this.GetLinkedFunction(fixture);

			if (function == null)
				return false;

			if (correctLevel)
			{
				// Step functions take no level, so the level is cleared to the -1 "none" marker.
				if (function.Display.Type == DisplayTextFormat.TextOnly)
				{
					this.Level = -1;
				}
				else if (function.RangeStart < function.RangeEnd)
				{
					this.Level = Math.Min(Math.Max(this.Level, function.RangeStart), function.RangeEnd);
				}
				else
				{
					// For a descending range such as 100 down to 0, level 120 becomes 100 and
					// level -5 becomes 0.
					this.Level = Math.Max(Math.Min(this.Level, function.RangeStart), function.RangeEnd);
				}
			}

			return true;
		}
		#endregion

        #region IFixtureElement Members

        public override IFixtureElement Remove()
        {
            // Removes itself only from a Palette or MacroStep parent; with any other parent
            // nothing changes, yet it still returns this.
            if (this.Parent is Palette)
                ((Palette)this.Parent).Code.Remove(this);
            else if (this.Parent is MacroStep)
                ((MacroStep)this.Parent).Set.Remove(this);

            return this;
        }

        #endregion

        #region Standard Overloads

        /// <summary>
        /// Standard ToString() method
        /// </summary>
        public override string ToString()
        {
			// A Set whose type is neither Control nor DMX prints as an empty string, and Code then
			// drops it.
			string retVal = "";
			switch (this.Type)
			{
				case "Control":
					retVal = this.attributeId + ":" + this.functionId;
					// Written in invariant culture so Parse, which also uses invariant culture,
					// reads the level back, for example "3:2:50.5".
					if (this.level != -1)
						retVal = retVal + ":" + this.level.ToString(System.Globalization.CultureInfo.InvariantCulture);
					break;
				case "DMX":
					retVal = this.attributeId + "@" + this.dmxValue;
					break;
				default:
					break;
			}
            return retVal;
        }

        /// <summary>
        /// Parses a Set string to a set
        /// </summary>
        public static Set Parse(IFixtureElement parent, string value)
        {
            Set retVal = new Set(parent);
            // Checked before '@', so a string holding both characters is parsed as Control.
            if (value.IndexOf(":") != -1)
            {
                if (value.Split(':').Length > 1)
                {
					retVal.Type = "Control";
                    retVal.AttributeId = value.Split(':')[0].Trim();
                    // Throws FormatException when the function part is not an integer; nothing
                    // here catches it.
                    retVal.FunctionId = int.Parse(value.Split(':')[1].Trim());
                    if (value.Split(':').Length > 2)
                    {
                        // Only the third field is used, so "3:2:50:x" ignores everything after the
                        // level.
                        retVal.Level = float.Parse(value.Split(':')[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            else if (value.IndexOf("@") != -1)
            {
                if (value.Split('@').Length > 1)
                {
					retVal.Type = "DMX";
                    // Unlike the Control branch, the attribute part is not trimmed.
                    retVal.AttributeId = value.Split('@')[0];
                    // byte.Parse throws for a value outside 0 to 255.
                    retVal.DmxValue = byte.Parse(value.Split('@')[1]);
                }
            }
            // A string with neither separator gives a Set with a null type and default fields.
            return retVal;
        }
		#endregion

		#region Member Variables

		private string type;
		private string attributeId;
		private int functionId;
		private byte dmxValue;
		/// <summary>
		/// -1 means no level was given.
		/// </summary>
		private float level = -1f;
		#endregion
    }
}
