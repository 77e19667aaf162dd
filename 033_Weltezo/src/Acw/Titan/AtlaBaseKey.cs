/*
 * Holds a pair of GUIDs, a type and a mode, and writes or reads them as one XML element. SaveXml
 * emits an element named by AtlaBaseKeyXmlNodeName with Type and Mode attributes, and LoadXml
 * reads those two attributes back from the navigator's current element.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.XPath;


namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AtlaBaseKey
    {
        static AtlaBaseKey empty = new AtlaBaseKey();        

        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public Guid ModeId { get; set; }

        public bool IsEmpty
        {
            get { return TypeId == Guid.Empty && ModeId == Guid.Empty; }
        }

        public static AtlaBaseKey Empty
        {
            get { return empty; }
        }  

        public static string AtlaBaseKeyXmlNodeName = "AtlaBaseKey";

        /// <summary>
        /// Guid.ToString() writes the default hyphenated form, which Guid.TryParse in LoadXml
        /// accepts.
        /// </summary>
        public void SaveXml(XmlWriter writer)
        {
            writer.WriteStartElement(AtlaBaseKeyXmlNodeName);
            writer.WriteAttributeString("Type", TypeId.ToString());
            writer.WriteAttributeString("Mode", ModeId.ToString());
            writer.WriteEndElement();
        }

        public bool LoadXml(XPathNavigator navigator)
        {
            Boolean saveOk = true;

            XPathNavigator xptype = navigator.SelectSingleNode("@Type");
            Boolean typeParsedOk = false;
            if (xptype != null)
            {
                Guid typeId;
                typeParsedOk = Guid.TryParse(xptype.Value, out typeId);
                if (typeParsedOk)
                    TypeId = typeId;
                else
                    saveOk = false;
            }
            else
                saveOk = false;

            XPathNavigator xpmode = navigator.SelectSingleNode("@Mode");
            Boolean modeParsedOk = false;
            if (xpmode != null)
            {
                Guid modeId;
                modeParsedOk = Guid.TryParse(xpmode.Value, out modeId);
                if (modeParsedOk)
                    ModeId = modeId;
                else
                    saveOk = false;
            }
            else
                saveOk = false;

            return saveOk;
        }        
    }
}
