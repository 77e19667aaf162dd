/*
 * Lets menu captions take text input by mapping each caption's text-input type name to a factory
 * that builds its input information when the caption loads. The constructor registers the
 * "Alphanumeric" and "PictureText" factories, and callers may add or replace others. Its remaining
 * plugin hooks do nothing, return null, or allow every menu push.
 */
using System.Collections.Generic;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.TextInput;
using Weltezo.Titan.Controllers.TextInput;
using System.Xml.Schema;
using Language = Weltezo.Menus.Language;

namespace Weltezo.Remote
{
    public class DeviceKeyboardInputPlugin : IMenuCaptionPlugin
    {
        /// <summary>
        /// A factory receives the caption and the XML node it was loaded from, and returns the
        /// input information to attach to that caption.
        /// </summary>
        public delegate BaseTextInputInformation TextInputInfoProvider(MenuCaption menuCaption, XmlNode xml);

        /// <summary>
        /// Keys use the default string comparer, so lookups are case-sensitive: "alphanumeric"
        /// would not find the "Alphanumeric" entry.
        /// </summary>
        private Dictionary<string, TextInputInfoProvider> textInputInfoProviders =
            new Dictionary<string, TextInputInfoProvider>();

        public DeviceKeyboardInputPlugin()
        {
            RegisterTextInputInfo("Alphanumeric", AlphaNumericTextInputInfoProvider);
            RegisterTextInputInfo("PictureText", PictureTextInputInfoProvider);
        }

        public void RegisterTextInputInfo(string type, TextInputInfoProvider textInputInfoProvider)
        {
            // The indexer assignment replaces any factory already registered under the same name
            // instead of throwing.
            textInputInfoProviders[type] = textInputInfoProvider;
        }

        public void OnMenuCaptionLoaded(MenuCaption menuCaption, XmlNode xml)
        {
            // Captions without text input are left untouched, so their input type is never looked
            // up.
            if (menuCaption.TextInputEnabled)
            {
                if (!textInputInfoProviders.ContainsKey(menuCaption.TextInputType))
                {
                    // Captions that enable input with an unregistered type stop the load with the
                    // type name in the message.
                    throw new KeyNotFoundException(string.Format("Cannot find provider for text input information type \"{0}\"", menuCaption.TextInputType));
                }

                menuCaption.TextInputInfo = textInputInfoProviders[menuCaption.TextInputType](menuCaption, xml);
            }
        }

        protected BaseTextInputInformation AlphaNumericTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
        {
            // The XML node is ignored here; only the picture factory reads it.
            return new ActionParameterTextInputInformation(menuCaption);
        }

        private BaseTextInputInformation PictureTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
        {
            return new PictureTextInputInformation(menuCaption, xml);
        }

        public void OnRegister(MenuManager menuManager)
        {
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, Language.MenuLanguage language)
        {
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, Language.MenuLanguage language)
        {
            return null;
        }

        public IMenuExtension LoadActionXml(ActionEventsBase action, XmlNode node, Language.MenuLanguage language)
        {
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Any menu id on any stack is allowed.
        /// </summary>
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            return true;
        }
    }
}
