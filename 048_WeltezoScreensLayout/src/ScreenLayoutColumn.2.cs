/*
 * Panel section for a column. It differs from a row only in its "column" node name and in reading
 * its size from the "width" attribute. New supplies a blank instance of the same type, and
 * GetStyle casts the best style object to a column.
 */
namespace Weltezo.Screens.Layout
{
    using System.Xml;
    using Weltezo.Menus;
    using Weltezo.Menus.Language;
    using Weltezo.Menus.Events;
    using Weltezo.Menus.Debugger;

    public class ScreenLayoutColumn : ScreenLayoutPanelSection
    {
        #region Constants

        public const string XmlNodeName = "column";

        #endregion

        #region Constructors

        protected ScreenLayoutColumn() { }

        public ScreenLayoutColumn(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }

        #endregion

        #region Identification

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutColumn();
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        #endregion Identification

        #region Properties

        /// <summary>
        /// A column is sized by width, whereas a row uses height.
        /// </summary>
        protected override string SizeAttributeName
        {
            get { return "width"; }
        }

        #endregion

        /// <summary>
        /// The cast throws if the style object found is not a column.
        /// </summary>
        public ScreenLayoutColumn GetStyle(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            return (ScreenLayoutColumn)GetBestSyleObject(currentMenuLayoutPlugin, screenGroup, screenIndex);
        }
    }
}
