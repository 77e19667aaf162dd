/*
 * Panel section for a row. It differs from a column only in its "row" node name and in reading its
 * size from the "height" attribute. New supplies a blank instance of the same type, and GetStyle
 * casts the best style object to a row.
 */
namespace Weltezo.Screens.Layout
{
    using System.Xml;
    using Weltezo.Menus;
    using Weltezo.Menus.Language;
    using Weltezo.Menus.Events;
    using Weltezo.Menus.Debugger;

    public class ScreenLayoutRow : ScreenLayoutPanelSection
    {
        #region Constants

        public const string XmlNodeName = "row";

        #endregion

        #region Constructors

        protected ScreenLayoutRow() { }

        public ScreenLayoutRow(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }

        #endregion

        #region Identification

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutRow();
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        #endregion Identification
        #region Properties

        /// <summary>
        /// A row is sized by height, whereas a column uses width.
        /// </summary>
        protected override string SizeAttributeName
        {
            get { return "height"; }
        }

        #endregion

        /// <summary>
        /// The cast throws if the style object found is not a row.
        /// </summary>
        public ScreenLayoutRow GetStyle(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            return (ScreenLayoutRow)GetBestSyleObject(currentMenuLayoutPlugin, screenGroup, screenIndex);
        }
    }
}
