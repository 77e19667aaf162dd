/*
 * Base class for rows and columns whose size comes from a single XML attribute. The subclass names
 * the attribute, and its value is parsed into a size mode and a size. HasStyle marks sections
 * whose XML gave a recognised size. GetBestSyleObject follows a section's chain of references and
 * picks a sized entry from that chain in place of this section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Text.RegularExpressions;
using System.Globalization;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Layout
{
	public abstract class ScreenLayoutPanelSection : ScreenLayoutArea
	{
		private SizeType sizeMode;
        /// <summary>
        /// The size stays at 100, with the default SizeType value, until a recognised size
        /// attribute is read.
        /// </summary>
        private float size = 100f;
        private bool hasStyle = false;

		protected ScreenLayoutPanelSection()
            : base()
		{
        }

		public ScreenLayoutPanelSection(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
		}

        protected abstract String SizeAttributeName { get; }

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			base.LoadXml(node, language);

            XmlNode sizeAttribute = node.SelectSingleNode("@" + this.SizeAttributeName);
			if (sizeAttribute != null)
			{
				// 1) width="auto"    Do auto size
				if (string.Compare(sizeAttribute.Value, "auto", true) == 0)
				{
					SizeMode = SizeType.AutoSize;
                    HasStyle = true;
				}
				else
				{
					// 2) width="7.2%"    Percentage
					Match matchPercent = Regex.Match(sizeAttribute.Value, @"([\d\.]+)%");
					float floatVal;
					if (matchPercent.Success && float.TryParse(matchPercent.Groups[1].Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out floatVal))
					{
						SizeMode = SizeType.Percent;
						Size = floatVal;
                        HasStyle = true;
					}
					else
					{
						// 3) width="23"    Fixed width in pixels
						matchPercent = Regex.Match(sizeAttribute.Value, @"^([\d\.]+)(px)?");
						if (matchPercent.Success && float.TryParse(matchPercent.Groups[1].Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out floatVal))
						{
							SizeMode = SizeType.Absolute;
							Size = floatVal;
                            HasStyle = true;
						}
					}
				}
			}
		}

		public SizeType SizeMode
		{
			get { return sizeMode; }
			set { sizeMode = value; }
		}

		public float Size
		{
			get { return size; }
			set { size = value; }
        }

        public bool HasStyle
        {
            get { return hasStyle; }
            set { hasStyle = value; }
        }

        protected ScreenLayoutPanelSection GetBestSyleObject(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            // A section without a user id has no reference chain, so it is its own style source.
            ScreenLayoutPanelSection setDefinition = this;
                // We need the best style on this row/column. The referenced/defining chain needs to be followed to find the best match.
                if (HasUserId)
                {
                    Stack<ScreenLayoutSection> layoutJourney = new Stack<ScreenLayoutSection>();
                    currentMenuLayoutPlugin.FindScreenSectionReferencesAndDefintion(this, screenGroup, screenIndex, layoutJourney);

                    // Look at the journey for a style to use
                    // note: not using pop here so that all styles are checked
                    foreach (ScreenLayoutSection reference in layoutJourney)
                    {
                        // A Stack enumerates from the most recently pushed entry down to the first
                        // pushed, and each styled entry overwrites the previous pick, so the
                        // styled entry pushed earliest wins.
                        if (reference is ScreenLayoutPanelSection && ((ScreenLayoutPanelSection)reference).HasStyle)
                        {
                            setDefinition = (ScreenLayoutPanelSection)reference;
                        }
                    }
                }

            return setDefinition;
        }
    }
}
