/*
 * Reads a "stackRegion" layout element into a region that hosts a window stack. LoadXml requires
 * regionId and optionally reads stackId, mode, groupOverlay, contextOverlay, name and x/y
 * positions. Stack looks up the window stack by StackId in SharedWindowStack.SharedStacks on every
 * read, so that stack must already be registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.XPath;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Drawing;

namespace Weltezo.Screens.Layout.Stack
{
    public class ScreenLayoutStackRegion : ScreenLayoutControl
    {
        #region vars
        public const string XmlNodeName = "stackRegion";

        string regionId;
        bool contextOverlay;
        #endregion vars

        public string StackId
        {
            get { return stackId; }
            set { stackId = value; }
        }

        /// <summary>
        /// Used when the element has no stackId attribute.
        /// </summary>
        string stackId= "mainWindowStack";

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        /// <summary>
        /// Returns a fresh, unloaded instance through the protected parameterless constructor.
        /// </summary>
        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutStackRegion();
        }

        #region Group Overlay Mode

        /// <summary>
        /// When the attribute is absent this defaults to true, while ContextOverlay defaults to
        /// false.
        /// </summary>
        bool groupOverlay = true;
        #endregion

        protected ScreenLayoutStackRegion()
        {
        }

        public ScreenLayoutStackRegion(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page): base(menuSystem, node, language, page)
        {
            this.MenuSystem = menuSystem;
        }


        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);

            XmlNode attrib = node.SelectSingleNode("@regionId");
            if (attrib != null)
            {
                this.RegionId = attrib.Value;
            }
            else
            {
                // A stack region without regionId cannot be loaded; loading stops here, before any
                // optional attribute is read.
                throw new EllaLinException("You must specify a regionId attribute for a StackRegion");
            }

            attrib = node.SelectSingleNode("@stackId");
            if (attrib != null)
            {
                StackId = attrib.Value;
            }

            attrib = node.SelectSingleNode("@mode");
            if (attrib != null)
            {
                // If parsing fails, mode holds the enum's default value and is still assigned, so
                // an unrecognised value resets Mode to that default.
                Enum.TryParse(attrib.Value, out Mode mode);
                Mode = mode;
            }

            attrib = node.SelectSingleNode("@groupOverlay");
            if (attrib != null)
            {
                // bool.Parse accepts only "true" or "false", case-insensitive, and throws
                // FormatException for anything else.
                this.GroupOverlay = bool.Parse(attrib.Value);
            }

            attrib = node.SelectSingleNode("@contextOverlay");
            if (attrib != null)
            {
                this.ContextOverlay = bool.Parse(attrib.Value);
            }

            // Without a name attribute, the region id is translated and used instead.
            Name = language.Translate(node.SelectSingleNode("@name")?.Value ?? RegionId);
            
            var xAttrib = node.SelectSingleNode("@xPosition");
            var yAttrib = node.SelectSingleNode("@yPosition");
            // Position stays null unless at least one coordinate is given. A missing coordinate
            // becomes 0, so xPosition="40" alone gives (40, 0), and a non-integer value makes
            // int.Parse throw.
            if (xAttrib != null || yAttrib != null)
            {
                var xPosition = xAttrib == null ? 0 : int.Parse(xAttrib.Value);
                var yPosition = yAttrib == null ? 0 : int.Parse(yAttrib.Value);
                Position = new Point(xPosition, yPosition);
            }
        }

        #region properties

        public string RegionId
        {
            get { return this.regionId; }
            set
            {
                this.regionId = value;
            }
        }

        public Point? Position { get; set; }

        public string Name { get; private set;  }

        /// <summary>
        /// Get's the associated WindowStack for this region
        /// </summary>
        public WindowStack Stack
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException when no stack is registered
                // under StackId.
                return SharedWindowStack.SharedStacks[StackId];
            }
        }

        #region overlay mode
        public Mode Mode { get; private set; }

        #endregion

        public bool GroupOverlay { get { return this.groupOverlay; } set { this.groupOverlay = value; } }
        public bool ContextOverlay { get { return this.contextOverlay; } set { this.contextOverlay = value; } }

        #endregion

        #region disposal

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
