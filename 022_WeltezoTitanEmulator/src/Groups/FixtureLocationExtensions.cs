/*
 * Fills an AcwFixtureLocation from the id, x, y and angle attributes of an XML node. An absent
 * attribute leaves that property as it was, and the double values are narrowed to float.
 */
using System.Xml.XPath;
using Weltezo.Acw;

namespace Weltezo.TitanEmulator.Groups
{
    public static class FixtureLocationExtensions
    {
        public static void Load(this AcwFixtureLocation location, XPathNavigator node)
        {
            var idNode = node.SelectSingleNode("@id");
            // ValueAsInt throws if the attribute is present but not an integer.
            if (idNode != null) { location.Id = idNode.ValueAsInt; }

            var xPosAttribute = node.SelectSingleNode("@x");
            if (xPosAttribute != null) { location.XPosition = (float)xPosAttribute.ValueAsDouble; }

            var yPosAttribute = node.SelectSingleNode("@y");
            if (yPosAttribute != null) { location.YPosition = (float)yPosAttribute.ValueAsDouble; }

            var angleAttribute = node.SelectSingleNode("@angle");
            if (angleAttribute != null) { location.Angle = (float)angleAttribute.ValueAsDouble; }
        }
            

    }
}
