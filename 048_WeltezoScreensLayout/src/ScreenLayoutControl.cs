/*
 * Describes a single control in a screen layout: its type, its font family and a dictionary of
 * properties filled from the control's XML. LoadXml records the type and remembers the node, but
 * the properties are read from that node only later, when Build runs, and the node reference is
 * then dropped. The action provider used for that read is owned here and is disposed whenever it
 * is replaced or the control is disposed.
 */
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutControl : ScreenLayoutSection
	{
        public const string XmlNodeName = "control";

        private string controlType;
        private ActionParameterDictionary controlProperties = new ActionParameterDictionary(true);
        private string fontFamily = string.Empty;
        protected ActionProvider actionProvider = new ActionProvider();
        private XmlNode controlNodeXml;

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutControl();
        }

        protected ScreenLayoutControl()
            : base()
        {
        }

		public ScreenLayoutControl(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
		}

		public string ControlType
		{
			get { return controlType; }
			protected set { controlType = value; }
		}

        public ActionParameterDictionary ControlProperties
		{
			get { return controlProperties; }
			protected set { controlProperties = value; }
        }

        public string FontFamily
        {
            get { return fontFamily; }
            set { fontFamily = value; }
        }

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                // The outgoing provider is disposed before the new one is stored, so assigning
                // null, as Dispose does, releases the current provider.
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);
            XmlNode controlTypeNode = node.SelectSingleNode("@type");
            if (controlTypeNode != null)
            {
                        this.ControlType = controlTypeNode.Value;
                        // The node is remembered only when a type attribute exists, so a control
                        // without @type never has its properties read in Build.
                        this.controlNodeXml = node;
            }
             
            XmlNode fontNode = node.SelectSingleNode("font/@family");
            if (fontNode != null)
            {
                FontFamily = language.LocalizeFont(fontNode.Value);
            }
        }

        internal override void Build(MenuLanguage language)
        {
            if (controlNodeXml != null)
            {
                ControlProperties.AddValuesFromXml(controlNodeXml.CreateNavigator(), Provider, language);
                // Clearing the node means a second Build call adds no duplicate property values.
                controlNodeXml = null;
            }
            
            base.Build(language);
        }

        public override void Dispose()
        {
            ControlProperties.Dispose();
            Provider = null;
 	        base.Dispose();
        }
	}
}
