/*
 * Models one step of a macro: a SetCollection that holds the attribute/function commands, and a
 * delay in milliseconds before the next step runs. Change events from the collection are re-raised
 * as "Set" and "Code" changes on the step, so anything bound to the step refreshes when its
 * commands change. XML stores control commands and DMX commands in separate attributes, which
 * ReadXml joins into one comma-separated code.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
	[Serializable]
	public class MacroStep : FixtureElement
	{
		#region - Private Members -
		private SetCollection set;
		private int delay;

		#endregion

        #region - Class Functions -

        public MacroStep(Macro parent)
			: base(parent)
		{
			set = new SetCollection(this);
			// List changes inside the collection surface as a "Set" change on the step, with the
			// collection as the event source.
			set.ListChanged += (src, _) => RaisePropertyChanged(src, "Set");
			set.PropertyChanged += Set_PropertyChanged;
		}

		public MacroStep(Macro parent, MacroStep source)
			: base(parent)
		{
			// Copies the source's command set into a new collection.
			set = new SetCollection(parent, source.set);
			set.ListChanged += (src, _) => RaisePropertyChanged(src, "Set");
			set.PropertyChanged += Set_PropertyChanged;
			delay = source.delay;
		}
        #endregion

        #region - Events -
        /// <summary>
        /// Every inner property change is reported as "Set"; an inner "Code" change is also
        /// reported as "Code" so the Code property grid row updates.
        /// </summary>
        private void Set_PropertyChanged(object src, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(src, "Set");
			if (e.PropertyName == "Code")
			{
				RaisePropertyChanged(src, "Code");
			}
		}
        #endregion

        #region - Public Properties -

        [Browsable(false)]
		[Category("Macro Step")]
		[Description("Step name to be displayed")]
		public override string Name
		{
            // Computed from position: the third step in its macro shows "Step 3". A step not found
            // in the list shows "Step 0", and one without a Macro parent shows an empty string.
            // Assigning Name does nothing.
            get
            {
                var macro = Parent as Macro;
                if (macro != null)
                {
                    return String.Format("Step {0}", macro.Steps.IndexOf(this) + 1);
                }
                return string.Empty;
            }
            set { }
		}

		[Browsable(true)]
		[Category("Functions")]
		[DisplayName("Set String")]
		[Description("Command to set an attribute to a specific function. Each command is separated by a comma and takes the form [Attribute ID]:[Function ID]:[Value as Percentage].")]
		public string Code
		{
			get { return set.Code; }
			set { set.Code = value; }
		}

		[Browsable(false)]
		[Category("Functions")]
		[Description("Command to set an attribute to a specific function. Each command is separated by a comma and takes the form [Attribute ID]:[Function ID]:[Value as Percentage].")]
		public SetCollection Set
		{
			get { return set; }
		}

		[Browsable(true)]
		[Category("Control")]
		[Description("Delay before next step is executed in milliseconds.")]
		public int Delay
		{
			get { return delay; }
			set
			{
				// Negative values are silently ignored, leaving the previous delay.
				if (value >= 0)
				{
					delay = value;
					RaisePropertyChanged("Delay");
				}
			}
		}
        #endregion

        #region - XML Methods -

        internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			var channel = ReadAttributeString(xml, "Channel");
			if (!string.IsNullOrEmpty(channel))
			{
				// Channel holds the control commands and becomes the base code.
				Set.Code = channel;
			}
			var dmx = ReadAttributeString(xml, "Dmx");
			if (!string.IsNullOrEmpty(dmx))
			{
				// DMX commands are appended after a comma, with each ':' turned into '@' so they
				// stay distinct from attribute:function entries.
				Set.Code += "," + dmx.Replace(":", "@");
			}
			// Trims the stray comma left when Channel was absent. Example: no Channel and Dmx
			// "1:255" gives ",1@255", which becomes "1@255".
			Set.Code = Set.Code.Trim(',');
			// Assigns the field directly, so the setter's non-negative check and change event are
			// bypassed.
			delay = ReadXmlInteger(xml, "@Delay");
		}

		public override void WriteXml(XmlWriter xml)
		{
			xml.WriteStartElement("Set");
			// The collection splits the code back into its control and DMX parts. Each XML
			// attribute is omitted when its part is empty.
			string values = Set.ToString("Control");
			if (!string.IsNullOrEmpty(values))
			{
				xml.WriteAttributeString("Channel", values);
			}
			values = Set.ToString("DMX");
			if (!string.IsNullOrEmpty(values))
			{
				xml.WriteAttributeString("Dmx", values);
			}
			if (delay != -1)
			{
				xml.WriteAttributeString("Delay", delay.ToString());
			}
			xml.WriteEndElement();
		}

		#endregion

		#region - IFixtureElement Methods -
		public override IFixtureElement Remove()
		{
			Macro macro = Parent as Macro;
			if (macro != null)
			{
				macro.Steps.Remove(this);
			}

			return this;
		}
        #endregion
    }
}
