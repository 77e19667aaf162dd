using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Weltezo.Menus.Language
{
    /// <summary>
    /// This class represents a single language translation for a given menu.
    /// </summary>
    public class MenuLanguage
    {
        /// <summary>
        /// Constructs an empty MenuLanguage object 
        /// This is used within code to allow for compiler type checking even when there is no actual language.
        /// </summary>
        public MenuLanguage()
        {
            // Create a blank menu language.
        }

        /// <summary>
        /// Constructs a MenuLanguage object given the specified link id.
        /// </summary>
        /// <param name="link">The link ID</param>
        public MenuLanguage(String link, CultureInfo culture)
        {
            this.link = link;
            this.language = culture;
        }
        
        /// <summary>
        /// Constructs a MenuLanguages object from an XML node whose format matches 
        /// This ctor uses the form selected in CultureInfo.CurrentCulture.
        /// </summary>
        /// <param name="languageXml"></param>
        public MenuLanguage(XmlNode languageXml)
            :this(languageXml, CultureInfo.CurrentCulture)
        {
        }

        /// <summary>
        /// Constructs a MenuLanguages object from an XML node whose format matches 
        /// </summary>
        /// <param name="languageXml"></param>
        public MenuLanguage(XmlNode languageXml, CultureInfo culture)
        {
            this.language = culture;
            string language = culture.ToString();
            XmlNode linkNode = languageXml.SelectSingleNode("@link");
            this.link = linkNode.Value;

            foreach (XmlNode textNode in languageXml.SelectNodes("text"))
            {
                XmlNode invariantNode = textNode.SelectSingleNode("invariant/text()");
                XmlNode languageNode = textNode.SelectSingleNode(String.Format("value[@language='{0}']/text()", language));
                if (languageNode != null)
                {
                    // A text element with no invariant child throws here.
                    stringTable[invariantNode.Value] = languageNode.Value;
                }
            }
            foreach (XmlNode fontNode in languageXml.SelectNodes("font"))
            {
                XmlNode invariantNode = fontNode.SelectSingleNode("invariant/text()");
                XmlNode languageNode = fontNode.SelectSingleNode(String.Format("value[@language='{0}']/text()", language));
                if (languageNode != null)
                {
                    fontTable[invariantNode.Value] = languageNode.Value;
                }
            }
        }

        private static MenuLanguage empty = new MenuLanguage();
        private Dictionary<string, string> stringTable = new Dictionary<string, string>();
        private Dictionary<string, string> fontTable = new Dictionary<string, string>();
        private string link = String.Empty;
        public static Regex TranslationMatch = new Regex(@"\\n\s*", RegexOptions.Compiled);
        private CultureInfo language;
        
        public static bool VerifyTranslation { get; set; }


        public CultureInfo Language
        {
            get { return this.language; }
        }

        public String Link
        {
            get { return link; }
        }

        /// <summary>
        /// A null context returns the text unchanged.
        /// </summary>
        public static String Translate(String native, MenuLanguage context)
        {
            if (context != null)
            {
                return context.Translate(native);
            }
            return native;
        }

        /// <summary>
        /// Translates a given string using the counterpart from the current language pack if there is not target make one.
        /// </summary>
        /// <param name="native"></param>
        /// <returns></returns>
        public String Translate(String native)
        {
            // Verification mode replaces each character with an asterisk so untranslated text
            // stands out; a null string throws here.
            if (VerifyTranslation)
            {
                return String.Join(string.Empty, System.Linq.Enumerable.Repeat("*", native.Length));
            }
            else
            {
                if (String.IsNullOrEmpty(native))
                {
                    return (native);
                }

                String target;
                if (!stringTable.TryGetValue(native, out target))
                {
                    // Unknown strings are stored as their own translation so they appear in
                    // exported packs.
                    stringTable[native] = native;
                    return native;
                }
                else
                {
                    return target;
                }
            }
        }

        public String LocalizeFont(String native)
        {
            String target;
            // Unlike Translate, a null font name throws on the dictionary lookup.
            if (!fontTable.TryGetValue(native, out target))
            {
                fontTable[native] = native;
                return native;
            }
            else
            {
                return target;
            }
        }

        /// <summary>
        /// Writes the element layout the XmlNode constructor reads back, tagging each value with
        /// this table's culture.
        /// </summary>
        public void SaveXml(XmlWriter xml)
        {
            xml.WriteStartElement("translation");
            xml.WriteAttributeString("link", link);

            foreach (KeyValuePair<string, string> pair in this.stringTable)
            {
                xml.WriteStartElement("text");
                xml.WriteElementString("invariant", pair.Key);
                xml.WriteStartElement("value");
                xml.WriteAttributeString("language", this.Language.ToString());
                xml.WriteValue(pair.Value);
                xml.WriteEndElement();
                xml.WriteEndElement(); // text
            }

            foreach (KeyValuePair<string, string> pair in this.fontTable)
            {
                xml.WriteStartElement("font");
                xml.WriteElementString("invariant", pair.Key);
                xml.WriteStartElement("value");
                xml.WriteAttributeString("language", this.Language.ToString());
                xml.WriteValue(pair.Value);
                xml.WriteEndElement();
                xml.WriteEndElement(); // font
            }

            xml.WriteEndElement(); // translation
        }

        /// <summary>
        /// The empty language used at runtime.
        /// </summary>
        public static MenuLanguage Empty
        {
            get { return empty; }
        }
    }
}
