/*
 * A menu page whose display data is a MenuCaption and which also drives that caption's bound icon.
 * Loading from XML builds the caption first, then applies the popup id and display style, and only
 * then runs the base page loading; nested pages are created as further MenuCaptionPages that share
 * the library, parent id and plugin manager. As the caption's icon action driver, it adds an
 * action that follows the icon's bound property and copies that property's value into the
 * caption's IconId.
 */
using System;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    public class MenuCaptionPage : ActionMenuItemPage, ICaptionIconActionDriver
    {
        private MenuCaption caption;
        private string parentId;
        
        protected PluginManager pluginManager;

        public MenuCaptionPage(MenuCaption caption, string parentId)
        {
            this.parentId = parentId;
            PageCaption = caption;
        }

        /// <summary>
        /// pluginManager is stored before LoadXml because LoadXml passes it to the new MenuCaption.
        /// </summary>
        public MenuCaptionPage(XmlNode node, MenuLanguage language, MenuLibrary menuLibrary, string parentId, PluginManager pluginManager) : base(menuLibrary)
        {
            this.parentId = parentId;
            this.pluginManager = pluginManager;
            LoadXml(node, language);
        }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            // The caption must exist before the style attribute below, which writes into it.
            PageCaption = new MenuCaption(node, language, this, pluginManager);

            if (node.Attributes.GetNamedItem("popupId") != null)
            {
                PopupId = node.Attributes.GetNamedItem("popupId").Value;
            }

            XmlNode styleAttribute = node.SelectSingleNode("@style");

            if (styleAttribute != null)
            {
                if (Enum.IsDefined(typeof(DisplayStyles), styleAttribute.Value))
                {
                    PageCaption.DisplayStyle = (DisplayStyles)Enum.Parse(typeof(DisplayStyles), styleAttribute.Value);
                }
                else
                {
                    // A style name that is not a DisplayStyles member stops the load with a menu
                    // exception.
                    throw new ObvolinMenuException("Error loading menu, unkown display style " + styleAttribute.Value);
                }
            }

            // Base loading runs last, after the caption and its settings are in place.
            base.LoadXml(node, language);
        }

        public string PopupId { get; set; }

        public MenuCaption PageCaption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Adds an event that follows the icon's bound property for the parent menu, then sets the
        /// icon at once so it is right before the first change arrives.
        /// </summary>
        public void AddIconPropertyChangeHandler(IconItemHelper icon)
        {
            AddEvent(icon.GetPropertyFollowingMenuAction(this.parentId));

            SetIconFromBoundProperty();
        }

        public void SetIconFromBoundProperty()
        {
            if (PageCaption != null)
            {
                // A missing or null property value clears the icon id to an empty string.
                PageCaption.IconId = (GetPropertyValue(PageCaption.IconBoundPropertyName) ?? string.Empty).ToString();
            }
        }

        protected override void LoadPage(string pageName, XmlNode node, MenuLanguage language)
        {
            // Child pages inherit the library, parent id and plugin manager of this page.
            SetPage(pageName, new MenuCaptionPage(node, language, Library, parentId, pluginManager));
        }

        public override string ToString()
        {
            return base.ToString() + " - " + PageCaption.CaptionText;
        }
    }
}
