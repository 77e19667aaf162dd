/*
 * Adds an "author" parameter converter to the script executor, so scripts can pass and receive
 * MenuPropertyAuthorCredentials as text. On registration the plugin passes itself, the holder of
 * the converter field marked "author", to RegisterConverters. Its other hooks do nothing, return
 * no extension or schema, and never block a menu push.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Language;

namespace Weltezo.Menus.Property
{
    /// <summary>
    /// Lets scripts pass an author: the cast <c>author:"User"</c> gives the credentials of that
    /// <see cref="MenuPropertyAuthorTypes"/>.
    /// </summary>
    public class MenuPropertyAuthorCredentialsPlugin : IMenuPlugin
    {
        [MenuPropertyParameterConverter("author")]
        private readonly AuthorConverter authorConverter = new AuthorConverter();

        public void OnRegister(MenuManager menuManager)
        {
            // A null root namespace is passed, since this class carries no provider namespace of
            // its own.
            menuManager.Executor.RegisterConverters(this, null);
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        { }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public IMenuExtension LoadActionXml(ActionEventsBase action, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            return true;
        }

        private class AuthorConverter : MenuPropertyConverter<MenuPropertyAuthorCredentials>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Converts credentials to the author type's enum name, so User becomes "User".
                // Null credentials give null instead of throwing.
                return ((MenuPropertyAuthorCredentials)value)?.AuthorType.ToString();
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Parsing ignores case, so "user" gives User, and the new instance equals the
                // static User. A name outside the enum throws ArgumentException.
                return new MenuPropertyAuthorCredentials((MenuPropertyAuthorTypes)Enum.Parse(typeof(MenuPropertyAuthorTypes), value.ToString(), true));
            }
        }
    }
}
