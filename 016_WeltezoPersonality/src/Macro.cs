/*
 * Represents a named macro on a fixture: an ordered list of steps, each of which sets attribute
 * functions and then waits a delay. Steps are read from and written as "Set" child elements of a
 * "Macro" element. BuildMacro creates a two-step macro from a single attribute function.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
	[Serializable]
	public class Macro : FixtureElement
	{
		#region - Private Members -
		/// <summary>
		/// BindingList is used so UI bindings see steps being added or removed.
		/// </summary>
		private BindingList<MacroStep> steps = new BindingList<MacroStep>();
		#endregion

		#region - Class Functions -

		public Macro(Fixture parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Deep-copies each step with this macro as its parent, so the copy's steps are independent
		/// of the source.
		/// </summary>
		public Macro(Fixture parent, Macro source)
			: base(parent)
		{
			Name = source.Name;
			foreach (var step in source.Steps)
			{
				Steps.Add(new MacroStep(this, step));
			}
		}

		#endregion

		#region - Public Properties -
		public override string Name
		{
			get { return base.Name; }
			set
			{
				// Only raises PropertyChanged when the name actually changes.
				if (base.Name != value)
				{
					base.Name = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		[Browsable(false)]
		[Description("Returns reference to a collection of steps associated with this macro.")]
		public BindingList<MacroStep> Steps
		{
			get { return steps; }
		}
		#endregion

		#region - XML Methods -

		internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			Name = ReadAttributeString(xml, "Name");
			// Each "Set" child becomes one step, appended in document order, which is also the
			// order steps are numbered in.
			foreach (XPathNavigator node in xml.Select("Set"))
			{
				var step = new MacroStep(this);
				step.ReadXml(node, data);
				Steps.Add(step);
			}
		}

		public override void WriteXml(XmlWriter xml)
		{
			xml.WriteStartElement("Macro");
			xml.WriteAttributeString("Name", Name);
			foreach (var step in steps)
			{
				step.WriteXml(xml);
			}
			xml.WriteEndElement();
		}

        public static Macro FromXml(Fixture parent, XPathNavigator xml)
		{
			var macro = new Macro(parent);
			macro.ReadXml(xml, null);
			return macro;
		}

		#endregion

		#region - IFixtureElement Methods -
		public override IFixtureElement Remove()
		{
			// The cast throws if Parent is set but is not a Fixture.
			if (Parent != null) ((Fixture)Parent).Macros.Remove(this);
			return this;
		}

		/// <summary>
		/// Returns a macro with no name and no steps when the function is null or its parent is not
		/// an attribute.
		/// </summary>
		public static Macro BuildMacro(Fixture parent, Function function)
		{
			Macro result = new Macro(parent);
			if(function!= null && function.Parent is Attribute)
			{
				result.Name = function.Name;
				MacroStep MacroStep1 = new MacroStep(result);
				MacroStep1.Delay = 6000;
				// First step selects the function and holds for 6000 ms. Example: attribute "12",
				// function "3" with RangeEnd 100 gives "12:3:100"; for a TextOnly display it stays
				// "12:3".
				MacroStep1.Code = ((Attribute)function.Parent).Id+ ":" + function.Id;
				if(function.Display.Type != DisplayTextFormat.TextOnly)
				{
					MacroStep1.Code += string.Format(":{0}", (int)function.RangeEnd);
				}
				result.Steps.Add(MacroStep1);
				
				MacroStep MacroStep2 = new MacroStep(result);
				MacroStep2.Delay = 0;
				// Second step applies the attribute's Locate value immediately. LocateAt is
				// appended, truncated to int, only when it is not -1.
				MacroStep2.Code = ((Attribute)function.Parent).Id + ":" + ((Attribute)function.Parent).Locate;
				if(((Attribute)function.Parent).LocateAt != -1f)
				{
					MacroStep2.Code += string.Format(":{0}", (int)((Attribute)function.Parent).LocateAt);
				}
				result.Steps.Add(MacroStep2);
			}
			return result;
		}
	}
	#endregion
}
