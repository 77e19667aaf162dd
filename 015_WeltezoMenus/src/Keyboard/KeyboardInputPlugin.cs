using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Weltezo.Menus.Language;
using Weltezo.Menus.TextInput;

namespace Weltezo.Menus.Keyboard
{
    /// <summary>
    /// The console's keyboard plugin: gives each caption with text input the text input information
    /// of its input type (providers registered by type, "Alphanumeric" built in), and tells the
    /// <see cref="TextEditor"/> whether the application has the keyboard focus.
    /// </summary>
    public class KeyboardInputPlugin : IMenuCaptionPlugin
    {
        public delegate BaseTextInputInformation TextInputInfoProvider(MenuCaption menuCaption, XmlNode xml);

        private readonly Dictionary<string, TextInputInfoProvider> textInputInfoProviders = new Dictionary<string, TextInputInfoProvider>();

        public KeyboardInputPlugin()
        {
            RegisterTextInputInfo("Alphanumeric", (caption, xml) => new ActionParameterTextInputInformation(caption));
        }

        public bool ApplicationFocused
        {
            get { return TextEditor.Instance.ApplicationFocused; }
            set { TextEditor.Instance.ApplicationFocused = value; }
        }

        /// <summary>
        /// A later registration of a type replaces its provider.
        /// </summary>
        public void RegisterTextInputInfo(string type, TextInputInfoProvider textInputInfoProvider)
        {
            textInputInfoProviders[type] = textInputInfoProvider;
        }

        public void OnMenuCaptionLoaded(MenuCaption menuCaption, XmlNode xml)
        {
            if (menuCaption.TextInputEnabled)
            {
                if (!textInputInfoProviders.TryGetValue(menuCaption.TextInputType, out var provider))
                {
                    throw new KeyNotFoundException(string.Format("Cannot find provider for text input information type \"{0}\"", menuCaption.TextInputType));
                }
                menuCaption.TextInputInfo = provider(menuCaption, xml);
            }
        }

        public void OnRegister(MenuManager menuManager)
        { }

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
    }
}
