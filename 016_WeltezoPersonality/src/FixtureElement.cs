using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Weltezo.Personality
{
    /// <summary>
    /// The base of every element of a personality: it knows its parent, passes its property
    /// changes up to it, and reads and writes itself as XML.
    /// </summary>
    [Serializable]
    public abstract class FixtureElement : IFixtureElement, INotifyPropertyChanged
    {
        private string name;

        /// <summary>
        /// Raised when a property of this element, or of an element below it, changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected FixtureElement()
        {
        }

        protected FixtureElement(IFixtureElement parent)
        {
            this.Parent = parent;
            // Every change is passed on to the parent under the same name and source, so the
            // fixture at the top sees the edits of all its elements.
            PropertyChanged += (source, e) => this.Parent?.RaisePropertyChanged(source, e.PropertyName);
        }

        [Browsable(false)]
        [XmlIgnore]
        public IFixtureElement Parent
        {
            get;
            protected set;
        }

        /// <summary>
        /// The base setter only stores the value; the overrides validate it and raise the change.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Detaches the element from its parent; the overrides also take it out of the parent's
        /// collection.
        /// </summary>
        public virtual IFixtureElement Remove()
        {
            this.Parent = null;
            return this;
        }

        public void RaisePropertyChanged(object source, [CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Raises the change with both values, as PersonalityPropertyChangedEventArgs.
        /// </summary>
        protected void RaisePropertyChanged<T>(T oldValue, T newValue, string propertyName)
        {
            PropertyChanged?.Invoke(this, new PersonalityPropertyChangedEventArgs<T>(propertyName, oldValue, newValue));
        }

        internal abstract void ReadXml(XPathNavigator xml, ParseData data);

        public abstract void WriteXml(XmlWriter xml);

        /// <summary>
        /// A missing attribute reads as an empty string.
        /// </summary>
        protected string ReadAttributeString(XPathNavigator xml, string attributeName)
        {
            return xml.GetAttribute(attributeName, string.Empty);
        }

        /// <summary>
        /// A missing or non-numeric attribute gives the default value.
        /// </summary>
        protected int ReadAttributeInteger(XPathNavigator xml, string attributeName, int defaultValue = 0)
        {
            int value;
            return int.TryParse(ReadAttributeString(xml, attributeName), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Reads the value of the first node the XPath selects, or an empty string when none does.
        /// </summary>
        protected string ReadXmlString(XPathNavigator xml, string xpath)
        {
            XPathNavigator node = xml.SelectSingleNode(xpath);
            return node != null ? node.Value : string.Empty;
        }

        protected int ReadXmlInteger(XPathNavigator xml, string xpath, int defaultValue = 0)
        {
            int value;
            return int.TryParse(ReadXmlString(xml, xpath), out value) ? value : defaultValue;
        }
    }
}
