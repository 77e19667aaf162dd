/*
 * A layout control that comes from a "stackRegion" XML element and must carry a regionId
 * attribute, checked after the base class has loaded the rest of the node. Its window stack does
 * not depend on RegionId; it comes from the static SharedWindowStack.SharedStack.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Language;


namespace Weltezo.Screens.Layout.Stack
{
    public class ScreenLayoutStackRegion : ScreenLayoutControl
    {
        public const String XmlNodeName = "stackRegion";
        private String regionId;

        public override String VirtualXmlNodeName
        {
            get
            {
                return ScreenLayoutStackRegion.XmlNodeName;
            }
        }

        /// <summary>
        /// Hands back a blank instance through the protected parameterless constructor, so
        /// base-class code that calls New gets this subtype rather than a plain control.
        /// </summary>
        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutStackRegion();
        }
        
        protected ScreenLayoutStackRegion()
        :base()
        {
        }
        
		public ScreenLayoutStackRegion(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
		:base(menuSystem, node, language, page)
		{
            MenuSystem = menuSystem;
		}

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            // The base load runs first, so if regionId is missing the exception is thrown after
            // the shared attributes have already been applied to this instance.
            base.LoadXml(node, language);
            XmlNode regionIdNode = node.SelectSingleNode("@regionId");
            if (regionIdNode != null)
            {
                RegionId = regionIdNode.Value;
                return;
            }
            throw new EllaLinException("You must specify a regionId attribute for a StackRegion");
        }

        public String RegionId
        {
            get { return regionId; }
            set { regionId = value; }
        }

        public WindowStack Stack
        {
            // RegionId plays no part here; every call goes to the static
            // SharedWindowStack.SharedStack.
            get { return SharedWindowStack.SharedStack; }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        
    }
}
