/*
 * Maps page indices to float scroll positions and stores them as XML: SaveXml writes a
 * PageScrollPositions element with one PageScrollPosition child per entry, and LoadXml clears the
 * map and rebuilds it from those children.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Xml;
using System.Globalization;

namespace Weltezo.Screens.Touch.Controls
{
	public class PageScrollPositions : Dictionary<int, float>, IPersistMenu
	{
        private string name = "PageScrollPositions";

        public void LoadXml(XmlNode node, MenuLanguage language)
		{
			Clear();
			if (node.HasChildNodes)
			{
				foreach (XmlNode child in node.ChildNodes)
                {
                    // Children without exactly two attributes are skipped; attributes are read by
                    // position, so pageIndex must come first, as SaveXml writes it.
                    if (child.Attributes.Count == 2)
                    {
                        XmlAttribute pageIndex = child.Attributes[0];
                        XmlAttribute scrollPosition = child.Attributes[1];

                        // Invariant culture matches SaveXml's format; a repeated page index makes
                        // Add throw.
                        this.Add(int.Parse(pageIndex.Value), float.Parse(scrollPosition.Value, CultureInfo.InvariantCulture));
                    }
                }
			}
		}
		
		public void SaveXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement(name);
			try
			{
				foreach (var newPosition in this)
				{
					writer.WriteStartElement("PageScrollPosition");
					writer.WriteAttributeString("pageIndex", newPosition.Key.ToString());
					writer.WriteAttributeString("scrollPosition", newPosition.Value.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
			}
			finally
			{
				// Closes the outer element even if writing an entry throws.
				writer.WriteEndElement();
			}
		}
	}
}
