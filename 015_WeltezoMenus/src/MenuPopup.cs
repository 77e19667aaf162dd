/*
 * Reads popup layout settings from the attributes of an XML node: text ids and a target region,
 * sizes and offsets as numbers, an integer offset index, a corner placement, a flag and a margin
 * of up to four parts. Every attribute is optional, and a missing or unparsable value leaves its
 * property at the type's default. ToInformationObject later copies these values into a mutable
 * MenuPopupInfo and shifts the vertical offset by a multiple of OffsetIndex.
 */
using System;
using System.Xml;

namespace Weltezo.Menus
{
    public class MenuPopup
    {
        /// <summary>
        /// The node must carry an attribute collection, because node.Attributes is read here
        /// without a null check.
        /// </summary>
        public MenuPopup(XmlNode node)
        {
            XmlNode _node = node.Attributes.GetNamedItem("id");

            if (_node != null)
            {
                this.Id = _node.Value;
            }

            _node = node.Attributes.GetNamedItem("windowId");

            if (_node != null)
            {
                this.WindowId = _node.Value;
            }

            _node = node.Attributes.GetNamedItem("targetRegion");

            if (_node != null)
            {
                this.TargetRegionId = _node.Value;
            }

            _node = node.Attributes.GetNamedItem("width");

            if (_node != null)
            {
                double width;

                // double.TryParse uses the current culture here, so "1.5" can fail under a culture
                // with a comma decimal separator and leave Width at 0.
                if (double.TryParse(_node.Value, out width))
                {
                    this.Width = width;
                }
            }

            _node = node.Attributes.GetNamedItem("height");

            if (_node != null)
            {
                double height;

                if (double.TryParse(_node.Value, out height))
                {
                    this.Height = height;
                }
            }

            _node = node.Attributes.GetNamedItem("xOffset");

            if (_node != null)
            {
                double xOffset;

                if (double.TryParse(_node.Value, out xOffset))
                {
                    this.XOffset = xOffset;
                }
            }

            _node = node.Attributes.GetNamedItem("yOffset");

            if (_node != null)
            {
                double yOffset;

                if (double.TryParse(_node.Value, out yOffset))
                {
                    this.YOffset = yOffset;
                }
            }

            _node = node.Attributes.GetNamedItem("offsetIndex");

            if (_node != null)
            {
                int offsetIndex;

                // OffsetIndex stays 0 when absent or not an integer, and then ToInformationObject
                // applies no vertical shift.
                if (Int32.TryParse(_node.Value, out offsetIndex))
                {
                    this.OffsetIndex = offsetIndex;
                }
            }

            _node = node.Attributes.GetNamedItem("placement");

            if (node.Attributes.GetNamedItem("placement") != null)
            {
                // Matching is case-sensitive, so any other text, such as "topleft" or "Center",
                // falls to the default branch and becomes TopLeft. When the attribute is missing,
                // Placement keeps the enum's default value.
                switch(_node.Value)
                {
                    case "TopLeft":
                        {
                            this.Placement = MenuPopupPlacement.TopLeft;
                            break;
                        }
                    case "TopRight":
                        {
                            this.Placement = MenuPopupPlacement.TopRight;
                            break;
                        }
                    case "BottomRight":
                        {
                            this.Placement = MenuPopupPlacement.BottomRight;
                            break;
                        }
                    case "BottomLeft":
                        {
                            this.Placement = MenuPopupPlacement.BottomLeft;
                            break;
                        }
                    default:
                        {
                            this.Placement = MenuPopupPlacement.TopLeft;
                            break;
                        }
                }
            }

            _node = node.Attributes.GetNamedItem("globalPlacement");

            if (_node != null)
            {
                bool globalPlacement;

                // bool.TryParse accepts only "true" or "false" in any letter case; other text
                // leaves GlobalPlacement false.
                if (bool.TryParse(_node.Value, out globalPlacement))
                {
                    this.GlobalPlacement = globalPlacement;
                }
            }

            _node = node.Attributes.GetNamedItem("margin");

            // The margin is split on commas. A missing attribute yields an empty array, which
            // matches no case below.
            string[] _margin = _node != null ? _node.Value.Split(new char[] { ',' }) : new string[0];

            // All four parts start at 0, so a part count other than 1, 2 or 4, such as "5,5,5",
            // leaves the margin at (0, 0, 0, 0).
            var windowMargin = (0.0, 0.0, 0.0, 0.0);
            double number;

            switch (_margin.Length)
            {
                // One value fills all four parts, so "8" gives (8, 8, 8, 8).
                case 1:
                    {
                        if (double.TryParse(_margin[0].Trim(), out number))
                        {
                            windowMargin = (number, number, number, number);
                        }
                        break;
                    }
                // Two values are paired: the first goes to Item1 and Item3 and the second to Item2
                // and Item4, so "4, 10" gives (4, 10, 4, 10).
                case 2:
                    {
                        if (double.TryParse(_margin[0].Trim(), out number))
                        {
                            windowMargin.Item1 = number;
                            windowMargin.Item3 = number;
                        }

                        if (double.TryParse(_margin[1].Trim(), out number))
                        {
                            windowMargin.Item2 = number;
                            windowMargin.Item4 = number;
                        }
                        break;
                    }
                // Four values map one to one, and any part that fails to parse stays 0, so
                // "1,x,3,4" gives (1, 0, 3, 4).
                case 4:
                    {
                        if (double.TryParse(_margin[0].Trim(), out number))
                        {
                            windowMargin.Item1 = number;
                        }

                        if (double.TryParse(_margin[1].Trim(), out number))
                        {
                            windowMargin.Item2 = number;
                        }

                        if (double.TryParse(_margin[2].Trim(), out number))
                        {
                            windowMargin.Item3 = number;
                        }

                        if (double.TryParse(_margin[3].Trim(), out number))
                        {
                            windowMargin.Item4 = number;
                        }
                        break;
                    }
            }

            this.WindowMargin = windowMargin;
        }

        public string Id { get; private set; }

        public string WindowId { get; private set; }

        public string TargetRegionId { get; private set; }

        public MenuPopupPlacement Placement { get; private set; }

        public bool GlobalPlacement { get; private set; }

        public (double, double, double, double) WindowMargin { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double XOffset { get; private set; }

        public double YOffset { get; private set; }

        public int OffsetIndex { get; private set; }

        /// <summary>
        /// The result does not carry Id or WindowId, and TargetRegionId becomes RegionId. Only
        /// YOffset is shifted, by incrementalOffset times OffsetIndex. For example, YOffset 10,
        /// OffsetIndex 2 and incrementalOffset 15 give 10 + 15 × 2 = 40, while XOffset passes
        /// through unchanged.
        /// </summary>
        public MenuPopupInfo ToInformationObject(double incrementalOffset)
        {
            return new MenuPopupInfo() {
                RegionId = this.TargetRegionId,
                Placement = this.Placement,
                GlobalPlacement = this.GlobalPlacement,
                WindowMargin = this.WindowMargin,
                Width = this.Width,
                Height = this.Height,
                XOffset = this.XOffset,
                YOffset = this.YOffset + (incrementalOffset * this.OffsetIndex)
            };
        }
    }

    /// <summary>
    /// A settable copy of a popup's layout, filled by ToInformationObject with the YOffset already
    /// shifted.
    /// </summary>
    public class MenuPopupInfo
    {
        public string RegionId { get; set; }

        public MenuPopupPlacement Placement { get; set; }

        public bool GlobalPlacement { get; set; }

        public (double, double, double, double) WindowMargin { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }
    }
}
