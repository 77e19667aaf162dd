/*
 * Saves and loads one camera position per AvailableCameras value as XML. SaveXml writes a
 * container element named after TypeId, with one "camera" child per dictionary entry; each child
 * carries the enum name in an "index" attribute plus the position's own XML. LoadXml reads the
 * same layout into a new dictionary and then replaces Positions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;

using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Language;
using Weltezo.Menus.Triggers;

using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public class CaptureCameraPositionsContainer : IPersistMenu
    {
        public string TypeId { get { return "CaptureCameraPositionsContainer"; } }

        public Dictionary<AvailableCameras, CaptureCameraPosition> Positions { get; set; }

        public void SaveXml(XmlWriter writer)
        {
            // The try/finally blocks write each end element even if a position's Save throws, so
            // the element nesting stays balanced.
            writer.WriteStartElement(TypeId);
            try
            {
                // A null Positions throws NullReferenceException here, after the container start
                // element has already been written.
                foreach (var kvp in Positions)
                {
                    writer.WriteStartElement("camera");
                    try
                    {
                        writer.WriteAttributeString("index", kvp.Key.ToString());
                        kvp.Value.Save(writer);
                    }
                    finally
                    {
                        writer.WriteEndElement();
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            Dictionary<AvailableCameras, CaptureCameraPosition> dict = new Dictionary<AvailableCameras, CaptureCameraPosition>();
            XmlNode containerNode = node.SelectSingleNode(TypeId);

            if (containerNode != null)
            {
                XmlNodeList pointNodes = containerNode.SelectNodes("camera");
                foreach (XmlNode p in pointNodes)
                {
                    AvailableCameras index;
                    // The TryParse result is ignored, so an unknown name gives
                    // default(AvailableCameras). A missing index attribute makes GetNamedItem
                    // return null and throws NullReferenceException.
                    Enum.TryParse(p.Attributes.GetNamedItem("index").Value, out index);

                    CaptureCameraPosition cameraPosition = new CaptureCameraPosition();
                    cameraPosition.Load(p.SelectSingleNode("CaptureCameraPosition").CreateNavigator(), language, null);
                    // Dictionary.Add throws ArgumentException on a repeated key, including two
                    // unparsable names that both fall back to the default.
                    dict.Add(index, cameraPosition);
                }
            }

            // With no container node, Positions becomes an empty dictionary rather than null.
            Positions = dict;
        }
    }
}
