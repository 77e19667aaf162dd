/*
 * Holds one page of handles keyed by integer, together with its zero-based position and an
 * optional name that can be read from XML. Changing the name raises NameChanged, and ToString
 * shows the name or, when it is empty, the raw index.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleGroupPage : Dictionary<int, Handle>
    {
        private int index;
        /// <summary>
        /// Starts empty rather than null, so ToString shows the index until a name is set.
        /// </summary>
        private string name = string.Empty;

        public HandleGroupPage(int index)
        {
            Index = index;
        }

        /// <param name="index">Zero based index</param>
        public HandleGroupPage(int index, int defaultWidth)
            : base(defaultWidth)
        {
            Index = index;
        }

        /// <summary>
        /// 0 based index
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public event EventHandler NameChanged;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Only a real change raises NameChanged; assigning the same value again fires
                // nothing.
                if (name != value)
                {
                    name = value;

                    if (NameChanged != null)
                        NameChanged(this, EventArgs.Empty);
                }
            }
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return Index.ToString();
            else
                return Name;
        }

        public string XmlNodeName
        {
            get { return "handleGroupPage"; }
        }

        public void Load(XmlNode node)
        {
            // The XPath "@name" selects the node's name attribute; when it is absent, Name keeps
            // its current value, which is empty on a new page.
            var nameNode = node.SelectSingleNode("@name");
            if (nameNode != null)
                Name = nameNode.Value;
        }
    }
}
