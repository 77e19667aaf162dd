/*
 * Holds a menu caption's text and builds its display string by joining an optional parent caption,
 * then filling `{n}` placeholders from bound properties through a custom formatter. Building the
 * text also subscribes once to each bound property's ValueChanged, so later value changes, like
 * icon changes, raise CaptionChanged; Dispose removes those subscriptions. The XML constructor
 * also reads the text input settings, highlight, alignment and icons, and a text input type, once
 * set, forces the TextInput display style. The nested ImprovedStringFormatProvider adds string
 * truncation and two-way choice formats on top of normal formatting.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Menus.Language;
using System.Diagnostics;
using Weltezo.General.Utilities;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    public class MenuCaption : ActionProvider
    {
        private string parentCaption;
        private string caption;

        /// <summary>
        /// Property links in XML order; the n-th link fills placeholder {n} in the caption.
        /// </summary>
        private List<MenuPropertyLink> captionValues = new List<MenuPropertyLink>();

        /// <summary>
        /// Records each property this caption listens to together with its handler, so Dispose can
        /// detach exactly those handlers.
        /// </summary>
        private Dictionary<ActionParameter, EventHandler> parameterWatchers = new Dictionary<ActionParameter, EventHandler>();

        protected IFormatProvider improvedFormatter = new ImprovedStringFormatProvider();

        private MenuPropertyLink textInputBoundProperty;
        private BaseTextInputInformation textInputInfo;
        private string textInputType;
        private string textInputMask;
        private bool textInputReplaceExisting;
        private bool textInputRevertToReplace;

        CaptionContentAlignment textAlignment = CaptionContentAlignment.MiddleCenter;

        private DisplayStyles? displayStyle;

        /// <summary>
        /// Null means the XML gave no `highlight` attribute, as opposed to an explicit false.
        /// </summary>
        private bool? highlighted = null;

        private IconItemHelper iconInfo;

        public MenuCaption()
        {
            this.iconInfo = new IconItemHelper();
            this.iconInfo.IconChanged += new EventHandler(iconInfo_IconChanged);
        }

        public MenuCaption(string caption)
        {
            Caption = caption;
            this.iconInfo = new IconItemHelper();
            this.iconInfo.IconChanged += new EventHandler(iconInfo_IconChanged);
        }

        public MenuCaption(string caption, string iconId, MenuIconHorizontalAlignment align)
        {
            Caption = caption;
            this.iconInfo = new IconItemHelper();
            this.iconInfo.IconChanged += new EventHandler(iconInfo_IconChanged);

            if (!string.IsNullOrEmpty(iconId))
            {
                MenuCaptionIcon newIcon = new MenuCaptionIcon();
                newIcon.Key = iconId;
                newIcon.IconBinding = null; // iconbinding should follow the icon Id
                newIcon.Alignment = align;
                iconInfo.AddIcon(iconId, newIcon);

                iconInfo.IconId = iconId;
            }
        }

        /// <summary>
        /// Everything except the icon change subscription and the plugin notification is read only
        /// when the node has caption text; without it the caption stays null with default settings.
        /// </summary>
        public MenuCaption(XmlNode xml, MenuLanguage language, ICaptionIconActionDriver actionProvider, PluginManager pluginManager)
        {
            this.iconInfo = new IconItemHelper(actionProvider);

            // The caption comes from either a `caption` attribute or the text of a `caption` child
            // element.
            XmlNode xmlCaption = xml.SelectSingleNode("@caption | caption/text()");
            if (xmlCaption != null)
            {
                // After translation, any match of MenuLanguage.TranslationMatch in the result is
                // replaced by a line break.
                Caption = language.Translate(xmlCaption.Value).Trim();

                Caption = MenuLanguage.TranslationMatch.Replace(Caption, "\n");

                if (xml.Attributes.GetNamedItem("highlight") != null)
                {
                    // bool.Parse throws on anything other than true or false, so an invalid
                    // highlight value fails the load.
                    Highlight = bool.Parse(xml.Attributes.GetNamedItem("highlight").Value);
                }

                foreach (XmlNode xVal in xml.SelectNodes("captionValues/value"))
                {
                    captionValues.Add(new MenuPropertyLink(xVal.InnerXml.Trim()));
                }

                // The presence of a `textInput` element alone enables text input, because
                // TextInputType then falls back to "Alphanumeric".
                XmlNode textInputNode = xml.SelectSingleNode("textInput");
                if (textInputNode != null)
                {
                    XmlNode xmlAttribute = textInputNode.SelectSingleNode("@targetProperty");
                    if (xmlAttribute != null)
                    {
                        this.TextInputBoundProperty = new MenuPropertyLink(xmlAttribute.Value);
                    }

                    xmlAttribute = textInputNode.SelectSingleNode("@mask");
                    if (xmlAttribute != null)
                    {
                        this.textInputMask = xmlAttribute.Value;
                    }

                    xmlAttribute = textInputNode.SelectSingleNode("@replaceExisting");
                    if (xmlAttribute != null)
                    {
                        bool.TryParse(xmlAttribute.Value, out this.textInputReplaceExisting);
                    }

                    xmlAttribute = textInputNode.SelectSingleNode("@revertToReplace");
                    if (xmlAttribute != null)
                    {
                        bool.TryParse(xmlAttribute.Value, out this.textInputRevertToReplace);
                    }

                    xmlAttribute = textInputNode.SelectSingleNode("@type");
                    if (xmlAttribute != null)
                    {
                        this.TextInputType = xmlAttribute.Value;
                    }
                    else
                    {
                        this.TextInputType = "Alphanumeric";
                    }
                }

                XmlNode textAlignmentNode = xml.SelectSingleNode("@textAlignment");
                if (textAlignmentNode != null)
                {
                    // Enum.Parse throws for an unknown alignment name.
                    TextAlignment = (CaptionContentAlignment)Enum.Parse(typeof(CaptionContentAlignment), textAlignmentNode.Value);
                }

                iconInfo.LoadXml(xml, null);
            }

            // Subscribed after iconInfo.LoadXml, so loading the icons from XML does not raise
            // CaptionChanged during construction.
            iconInfo.IconChanged += new EventHandler(iconInfo_IconChanged);

            if (pluginManager != null)
            {
                // Lets plugins read extra data from the same XML once the caption is fully set up.
                pluginManager.NotifyMenuCaptionLoaded(this, xml);
            }
        }

        public string ParentCaption 
        { 
            get { return parentCaption; }
            set 
            { 
                parentCaption = value;
            } 
        }

        public string Caption 
        { 
            get { return caption; }
            set 
            { 
                caption = value;
            }
        }

        /// <summary>
        /// Parent and own caption are joined with a line break. For example, parent "Settings" and
        /// caption "Volume {0}" give "Settings\nVolume {0}" before values are filled in; an empty
        /// result returns an empty string without formatting.
        /// </summary>
        public string CaptionText
        {
            get
            {
                var join = ParentCaption;

                if (string.IsNullOrEmpty(join))
                {
                    join = caption;
                }
                else if (!string.IsNullOrEmpty(caption))
                { 
                    join += "\n" + caption;
                }

                if (string.IsNullOrEmpty(join))
                {
                    return string.Empty;
                } 

                return AddCaptionValuesToCaption(join);
            }
        }

        public string CaptionParentText
        {
            get
            { 
                var join = ParentCaption;

                if (string.IsNullOrEmpty(join))
                {
                    return string.Empty;
                }

                return AddCaptionValuesToCaption(join);
            }
        }

        /// <summary>
        /// Uses only the caption's own text, leaving out the parent, with the same value
        /// substitution.
        /// </summary>
        public string CaptionNoParentText
        {
            get
            {
                var join = Caption;

                if (string.IsNullOrEmpty(join))
                {
                    return string.Empty;
                }

                return AddCaptionValuesToCaption(join);
            }
        }
    
        /// <summary>
        /// Builds one value per caption link, then formats the text twice with the same values; the
        /// second pass expands any placeholders the first pass produced. Each call also registers a
        /// value change watcher for any property not already watched.
        /// </summary>
        private string AddCaptionValuesToCaption(string tempCaption)
        {
            object[] propertyValues = new object[captionValues.Count];

            int n = 0;
                    
            foreach (MenuPropertyLink pLink in captionValues)
            {
                // GetProperty comes from the ActionProvider base class and resolves the link to
                // its parameter.
                ActionParameter parameter = GetProperty(pLink);

                // The lock guards the watcher dictionary against concurrent caption building and
                // Dispose.
                lock (parameterWatchers)
                {
                    // add to watchers collection to remove at dispose time.
                    if (!parameterWatchers.ContainsKey(parameter))
                    {
                        EventHandler eh = new EventHandler(value_ValueChanged);
                        parameter.ValueChanged += eh;
                        parameterWatchers.Add(parameter, eh);
                    }
                }

                if (parameter is MenuProperty property)
                {
                    // don't do castle tricks for MenuProperty<bool> - just use raw value so format provider works.
                    if (property is MenuProperty<bool>)
                    {
                        propertyValues[n] = property.Value;
                    }
                    else
                    {
                        // Braces are doubled so the property's text passes the second format pass
                        // unchanged; without this, text like "{1}" would be read as a placeholder.
                        propertyValues[n] = property.ToString().Replace("{", "{{").Replace("}", "}}");
                    }
                }
                else
                {
                    // safe ToString(), check for enum and attempt to get descripton.
                    var value = parameter.Value;
                    if (value is MenuProperty property1)
                    {
                        propertyValues[n] = property1.ToString();
                    }
                    else if (value is Enum enumType)
                    {
                        // Enum values are shown through their description text rather than their
                        // member name.
                        propertyValues[n] = enumType.GetDescription();
                    }
                    else
                    {
                        propertyValues[n] = value;
                    }
                }
                n++;
            }

            try
            {
                // global caption
                tempCaption = string.Format(improvedFormatter, string.Format(improvedFormatter, tempCaption, propertyValues).Trim(), propertyValues);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentOutOfRangeException)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Error);
                // A malformed format or a placeholder index with no matching value gives "(Error)"
                // instead of throwing out of the caption getters.
                tempCaption = "(Error)";
            }

            return tempCaption;
        }

        /// <summary>
        /// Any watched property change means the formatted caption text may have changed.
        /// </summary>
        void value_ValueChanged(object sender, EventArgs e)
        {
            OnCaptionChanged();
        }
        
        public event EventHandler CaptionChanged;

        void OnCaptionChanged()
        {
            if (CaptionChanged != null)
            {
                CaptionChanged(this, new EventArgs());
            }
        }

        void iconInfo_IconChanged(object sender, EventArgs e)
        {
            OnCaptionChanged();
        }

        /// <summary>
        /// Marks the text input so the next entry replaces the existing text; it has no effect when
        /// text input is off or no input info has been attached.
        /// </summary>
        public void SelectAllText()
        {
            if (TextInputEnabled && this.TextInputInfo != null)
            {
                this.TextInputInfo.PendingReplace = true;
            }
        }

        /// <summary>
        /// Enabled whenever a type string exists, whether from XML, the "Alphanumeric" default or
        /// an internal setter.
        /// </summary>
        public bool TextInputEnabled
        {
            get { return !string.IsNullOrEmpty(this.TextInputType); }
        }

        public MenuPropertyLink TextInputBoundProperty
        {
            get { return this.textInputBoundProperty; }
            internal set { this.textInputBoundProperty = value; }
        }

        public BaseTextInputInformation TextInputInfo
        {
            get { return this.textInputInfo; }
            set { this.textInputInfo = value; }
        }

        public string TextInputType
        {
            get
            {
                return this.textInputType;
            }

            internal set
            {
                this.textInputType = value;
            }
        }

        public string TextInputMask
        {
            get
            {
                return this.textInputMask;
            }
        }

        public bool TextInputReplaceExisting
        {
            get
            {
                return this.textInputReplaceExisting;
            }

            set
            {
                this.textInputReplaceExisting = value;
            }
        }

        public bool TextInputRevertToReplace
        {
            get
            {
                return this.textInputRevertToReplace;
            }

            set
            {
                this.textInputRevertToReplace = value;
            }
        }

        public CaptionContentAlignment TextAlignment
        {
            get { return this.textAlignment; }
            set { this.textAlignment = value; }
        }

        public DisplayStyles? DisplayStyle
        {
            get
            {
                // Text input overrides any stored style, including one set from a `style`
                // attribute.
                if (this.TextInputEnabled)
                {
                    return DisplayStyles.TextInput;
                }

                return this.displayStyle;
            }

            set
            {
                this.displayStyle = value;
            }
        }

        public bool? Highlight
        {
            get { return highlighted; }
            set { highlighted = value; }
        }

        public MenuCaptionIcon Icon 
        { 
            get { return this.iconInfo.Icon; }
        }

        // For Menu Page
        public bool IconsDefined 
        { 
            get { return iconInfo.IconsDefined; }   
        }

        // both for page and action
        public string IconId
        {
            get { return iconInfo.IconId; }
            set { iconInfo.IconId = value; }
        }

        public string IconBoundPropertyName
        {
            get { return iconInfo.BoundPropertyName; }
        }

        /// <summary>
        /// Formatter used for caption values. It truncates strings with "width.length" formats and
        /// picks one of two texts with "a;b" formats for bools, strings and null values.
        /// </summary>
        public class ImprovedStringFormatProvider : IFormatProvider, ICustomFormatter
        {
            #region IFormatProvider Members

            /// <summary>
            /// Returns itself only when a custom formatter is asked for, so string.Format sends
            /// every placeholder through Format below.
            /// </summary>
            object IFormatProvider.GetFormat(Type formatType)
            {
                if (formatType == typeof(ICustomFormatter))
                {
                    return this;
                }

                return null;
            }

            #endregion

            #region ICustomFormatter Members

            string ICustomFormatter.Format(string format, object arg, IFormatProvider formatProvider)
            {
                // A placeholder with no format part, such as {0}, gets the default formatting.
                if (format == null)
                {
                    return string.Format("{0}", arg);
                }

                string input = arg as string;

                // Handle string truncation.
                if (input != null && format.Contains("."))
                {
                    // With "{0:.5}" and the value "Headphones", tokens are "" and "5", so the
                    // value becomes "Headp" and the remaining format is empty. If the part after
                    // the dot is not a number, the format is left as it is.
                    string[] tokens = format.Split('.');
                    int stringLength;

                    if (int.TryParse(tokens[1], out stringLength))
                    {
                        arg = input.Substring(0, Math.Min(input.Length, stringLength));
                        format = tokens[0];
                    }
                }

                if ((arg is bool || arg is string) && format.Contains(";"))
                {
                    string[] tokens = format.Split(';');
     
                    // The first text is chosen for true or for an empty string, the second for
                    // false or a non-empty string. For example, "{0:On;Off}" gives "On" for true
                    // and "{0:none;set}" gives "set" for "abc".
                    return ((arg == null) || (arg is string ? string.IsNullOrEmpty((string)arg) : (bool)arg) || tokens.Length < 2)
                        ? tokens[0]
                        : tokens[1];

                }

                // The custom provider is passed on, so numbers and dates are formatted with it.
                if (arg is IFormattable)
                {
                    return ((IFormattable)arg).ToString(format, formatProvider);
                }

                // Non-formattable values ignore the format and use plain ToString.
                if (arg != null)
                {
                    return arg.ToString();
                }

                // A null value shows the second choice of an "a;b" format, or the format text
                // itself when it has no semicolon.
                string[] formatTokens = format.Split(';');

                return formatTokens.Length < 2 ? formatTokens[0] : formatTokens[1];
            }

            #endregion
        }

        /// <summary>
        /// Detaches every value watcher added while building caption text, under the same lock,
        /// before the base class clean-up.
        /// </summary>
        public void Dispose()
        {
            lock (parameterWatchers)
            {
                foreach (ActionParameter prop in parameterWatchers.Keys)
                {
                    prop.ValueChanged -= parameterWatchers[prop];
                }
            }
            base.Dispose();
        }
    }
}
