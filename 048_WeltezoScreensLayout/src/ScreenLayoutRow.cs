/*
 * A row inside a row set, whose height comes from the "height" attribute parsed by the panel base
 * class. GetStyle returns the section whose size should apply to this row, following references
 * when the row has a user id.
 */
using System;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutRow : ScreenLayoutPanelSection
    {
        public const string XmlNodeName = "row";

        protected ScreenLayoutRow()
            : base()
        {
        }

        public ScreenLayoutRow(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutRow();
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        protected override String SizeAttributeName
        {
            get { return "height"; }
        }

        public ScreenLayoutRow GetStyle(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            // The cast assumes that the styled entry chosen from the reference chain is itself a
            // row.
            return (ScreenLayoutRow)base.GetBestSyleObject(currentMenuLayoutPlugin, screenGroup, screenIndex);
        }
    }
}
