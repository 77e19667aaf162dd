/*
 * Reads and writes one macro step as a step element whose text is the script and whose optional
 * pause attribute holds a float in seconds. The copy constructor runs the base copy first, then
 * carries Pause across.
 */
using System.Globalization;
using System.Xml;

namespace Weltezo.Menus
{
    /// <summary>
    /// One step of a <see cref="Macros.Macro"/>: a script and the pause in seconds after it
    /// (<c>&lt;step pause="0.5"&gt;script&lt;/step&gt;</c>).
    /// </summary>
    public class MacroStep : MenuAction
    {
        public MacroStep()
        { }

        public MacroStep(XmlNode node)
        {
            // The base loader gets a null language. The pause attribute is read afterwards;
            // without it Pause stays 0.
            LoadXml(node, null);
            var pauseNode = node.SelectSingleNode("@pause");
            if (pauseNode != null)
            {
                // The invariant culture makes "0.5" parse the same under any machine culture. A
                // malformed value throws FormatException.
                Pause = float.Parse(pauseNode.Value, CultureInfo.InvariantCulture);
            }
        }

        public MacroStep(MacroStep source)
            : base(source)
        {
            Pause = source.Pause;
        }

        public float Pause { get; set; }

        public override void SaveXml(XmlWriter writer)
        {
            writer.WriteStartElement("step");
            // A zero pause is left out of the XML, and the reader gives 0 when the attribute is
            // missing, so a zero pause survives a save and reload.
            if (Pause != 0)
            {
                writer.WriteAttributeString("pause", Pause.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteValue(Script);
            writer.WriteEndElement();
        }
    }
}
