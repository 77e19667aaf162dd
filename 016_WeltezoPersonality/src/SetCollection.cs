using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Weltezo.Personality
{
    /// <summary>
    /// A list of Set commands that is also shown in the property grid as one comma-separated Code
    /// string.
    /// </summary>
    [Serializable]
    public class SetCollection : FixtureElementBindingList<Set>
    {
        #region Construction
        public SetCollection(IFixtureElement parent)
            : base(parent)
        {
        }

		/// <summary>
		/// Construct from source set collection
		/// </summary>
		public SetCollection(IFixtureElement parent, SetCollection source) : this(parent)
		{
			// Each copy is validated with level correction, so sets whose attribute or function no
			// longer resolves are dropped.
			foreach (Set fromSet in source)
			{
				// The copies are parented to the new parent, so validation resolves them against
				// that parent's fixture.
				Set toSet = new Set(parent, fromSet);
				if(toSet.Validate(true))
					this.Add(toSet);
			}
		}
        #endregion

        #region Standard Properties

        [Browsable(true), Category("Functions"), Description("Command to set an attribute to a specific function. Each command is separated by a comma and takes the form [Attribute ID]:[Function ID]:[Value as Percentage]. To set an attribute at a specific DMX value use [Attribute]@[DMX Value].")]
        public string Code
        {
            get
            {
                string retVal = string.Empty;
                foreach (Set set in this)
                {

                    // Includes DMX sets, unlike ToString, which keeps only Control sets.
                    retVal += "," + set.ToString();
                }

                // Removes the leading comma and any empty entries at either end.
                return retVal.Trim(',');
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    this.Clear();
                else
                {
                    this.Clear();
                    // Split on commas, so a part holding a comma cannot survive the round trip; an
                    // empty part becomes an untyped Set.
                    for (var count = 0; count <= value.Split(',').Length - 1; count++)
                    {
                        this.Add(value.Split(',')[count]);
                    }
                }
                this.RaisePropertyChanged("Code");
            }
        }
        #endregion

        #region Standard Methods

        public void Add(string setString)
        {
            Set newValueUnderMacro = Set.Parse(this.Parent, setString);
            this.Add(newValueUnderMacro);
        }

        public void Add(Function ExistingFunction)
        {
            Add(ExistingFunction, -1);
        }

        public void Add(Function ExistingFunction, float level)
        {
            Set newSetting = new Set(this.Parent);
			newSetting.Type = "Control";
			newSetting.AttributeId = ((Attribute)ExistingFunction.Parent).Id;
            newSetting.FunctionId = ExistingFunction.Id;
            // A level of -1 or lower asks for a default level; Step functions never take a level.
            if (level > -1 && ExistingFunction.Display.Type != DisplayTextFormat.TextOnly)
            {
                //We Have a custom level, Set it!
                newSetting.Level = level;
            }
            else
            {
                if (ExistingFunction.Display.Type == DisplayTextFormat.TextOnly)
                    newSetting.Level = -1;
                else
                    newSetting.Level = ExistingFunction.RangeStart + ((ExistingFunction.RangeEnd - ExistingFunction.RangeStart) / 2);
            }
            this.Add(newSetting);
        }

        /// <summary>
        /// Remove every Set and this collection from its parent
        /// </summary>
        /// <returns>This SetCollection if  removal was successful, otherwise null</returns>
        public override IFixtureElement Remove()
        {
            // Each element is removed from its own parent before the collection itself is removed;
            // a copy is walked, as a set of a palette or macro step leaves this collection.
            foreach (IFixtureElement element in new List<Set>(this))
            {
                element.Remove();
            }
            return base.Remove();
        }

        /// <summary>
        /// Returns the string representation of this object
        /// </summary>
        /// <returns>String containing the delimited representation of this object</returns>
        public string ToString(string filterType)
        {
            string retVal = null;
            retVal = String.Empty;
            foreach (Set set in this)
            {
                if (set.Type == filterType)
                {
                    retVal = retVal + "," + set.ToString();
                }
            }
            retVal = retVal.Trim(',');
            return retVal;
        }

        /// <summary>
        /// Returns the string representation of this object
        /// </summary>
        /// <returns>String containing the delimited representation of this object</returns>
        public override string ToString()
        {
            // DMX sets are left out of this string.
            return this.ToString("Control");
        }
        #endregion
    }
}
