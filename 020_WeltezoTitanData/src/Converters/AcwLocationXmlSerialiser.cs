/*
 * Turns an AcwLocation into an XML string and back. Writing hands an XmlWriter over a
 * StringBuilder to the location's SaveXml. Parsing loads the string into an XPath document and
 * passes the node named by AcwLocationXmlNodeName to LoadXml. The string is the only state shared
 * between the two directions, so SaveXml output must contain a node LoadXml can find by that name.
 */
using System.IO;
using System.Text;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwLocationXmlSerialiser : DbXmlSerialiser<AcwLocation>
#pragma warning restore CS1591
    {
        protected override string ToString(AcwLocation value)
        {
            XmlWriterSettings settings = new XmlWriterSettings();

            StringBuilder sb = new StringBuilder();
            using (XmlWriter ww = XmlWriter.Create(sb, settings))
            {
                value.SaveXml(ww, false);
                // WriteEndDocument closes any elements SaveXml left open, and Close flushes the
                // writer before the StringBuilder is read.
                ww.WriteEndDocument();
                ww.Close();
            }

            return sb.ToString();
        }
#pragma warning disable RECS0167 // Parameter 'stringValue' is passed into a System.String parameter using an implicit upcast. Consider a cast of the input parameter to object first so that the target method cannot be overload-resolved to use the array implicit upcast
        protected override bool TryParseValue(string stringValue, out AcwLocation value)
#pragma warning restore RECS0167 // Parameter 'stringValue' is passed into a System.String parameter using an implicit upcast. Consider a cast of the input parameter to object first so that the target method cannot be overload-resolved to use the array implicit upcast
        {
            AcwLocation location = new AcwLocation();
            using (StringReader sr = new StringReader(stringValue))
            {
                System.Xml.XPath.XPathDocument xpath = new System.Xml.XPath.XPathDocument(sr);

                System.Xml.XPath.XPathNavigator navigator = xpath.CreateNavigator();

                // SelectSingleNode returns null when no node of that name is present, and LoadXml
                // receives that null as is. value is assigned even when LoadXml reports failure,
                // so callers must rely on the returned flag rather than the location.
                bool success = location.LoadXml(navigator.SelectSingleNode(AcwLocation.AcwLocationXmlNodeName), 0.0f, 0.0f, false);
                value = location;
                return success;
            }
        }
    }
}
