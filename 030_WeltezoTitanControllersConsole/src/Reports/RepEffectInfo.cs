/*
 * Wraps one pixel-map effect's information so XmlSerializer can write it into a report in three
 * shapes. EffectReport is a compact tree with properties as attributes, Effect is a full tree with
 * one Property child per property, and EffectTable is a flattened grid of rows and columns. Each
 * getter rebuilds its XML from Info on every read, walking the effect, then its layers, then each
 * layer's elements, then each element's animations. The id and pixel-size attributes read and
 * write straight through Info, so Info must be set, normally through the second constructor,
 * before serialization. Only the Effect setter feeds XML back into the effect; the other two
 * setters store the value in a private field.
 */
using System.Xml;
using System.Linq;
using System.Xml.Serialization;
using Weltezo.Acw.Titan.PixelMapper;
using System.Xml.Xsl;
using Weltezo.Acw.Titan;
using System.Collections.Generic;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Console.Reports
{
    /// <summary>
    /// Serialized with XmlSerializer. The numeric values are exposed as string attributes and
    /// converted with ToString on the way out and int.Parse on the way in.
    /// </summary>
    [System.Serializable]
    public class RepEffectInfo
    {
        /// <summary>
        /// Reads and writes Info.Id. int.Parse throws FormatException for non-numeric text and
        /// OverflowException outside the int range; for example "12" sets Id to 12.
        /// </summary>
        [XmlAttribute(AttributeName = "EffectId")]
        public string EffectId
        {
            get
            {
                return Info.Id.ToString();
            }
            set
            {
                Info.Id = int.Parse(value);
            }
        }

        /// <summary>
        /// Same string-to-int pattern as EffectId, backed by Info.PixelHeight.
        /// </summary>
        [XmlAttribute(AttributeName = "PixelHeight")]
        public string PixelHeight
        {
            get
            {
                return Info.PixelHeight.ToString();
            }
            set
            {
                Info.PixelHeight = int.Parse(value);
            }
        }

        /// <summary>
        /// Same string-to-int pattern as EffectId, backed by Info.PixelWidth.
        /// </summary>
        [XmlAttribute(AttributeName = "PixelWidth")]
        public string PixelWidth
        {
            get
            {
                return Info.PixelWidth.ToString();
            }
            set
            {
                Info.PixelWidth = int.Parse(value);
            }
        }

        /// <summary>
        /// Left out of the XML itself; its content reaches the output only through the string
        /// attributes and the three XmlElement properties. It is null after the parameterless
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public AcwPixelMapEffectInformation Info;

        /// <summary>
        /// Compact form in which every property of the effect, layer, element or animation becomes
        /// an attribute on that node rather than a child element.
        /// </summary>
        [XmlElement("EffectReport")]
        public XmlElement EffectReport
        {
            get
            {
                // The new document serves only as the factory that owns the created nodes. The
                // declaration is appended to it, but the returned element is never attached, so
                // the serializer receives a detached element.
                XmlDocument mydoc = new XmlDocument();

                XmlNode node = mydoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                mydoc.AppendChild(node);

                XmlElement elementEffect = mydoc.CreateElement("", "EffectReport", "");
                // Type is written first and properties follow as attributes named by their Id.
                // SetAttribute replaces an attribute of the same name, so a property whose Id is
                // "Type", or an Id that repeats, overwrites the earlier value.
                elementEffect.SetAttribute("Type", this.Info.Effect.TypeId);
                foreach(var prop in this.Info.Effect.GetProperties())
                {
                    elementEffect.SetAttribute(prop.Id, prop.Value.ToString());
                }
                if (this.Info.Effect.Layers.Count > 0)
                {
                    foreach(LayerInfo layer in this.Info.Effect.Layers)
                    {
                        // Layers with no elements are left out of this form entirely, whereas the
                        // Effect form lists every layer.
                        if (layer.Elements.Count > 0)
                        {
                            XmlElement layerElements = mydoc.CreateElement("", "Layer", "");
                            layerElements.SetAttribute("Type", layer.TypeId);
                            foreach(var prop in layer.GetProperties())
                            {
                                layerElements.SetAttribute(prop.Id, prop.Value.ToString());
                            }
                            foreach(var ele in layer.Elements)
                            {
                                XmlElement elementElement = mydoc.CreateElement("", "Element", "");
                                elementElement.SetAttribute("Type", ele.TypeId);
                                foreach (var prop in ele.GetProperties())
                                {
                                    elementElement.SetAttribute(prop.Id, prop.Value.ToString());
                                }
                                if (ele.Animations.Count > 0)
                                {
                                    foreach(var anim in ele.Animations)
                                    {
                                        // Each animation is nested under its Element, and that
                                        // Element is appended to the Layer only after all its
                                        // animations are added.
                                        XmlElement animationElement = mydoc.CreateElement("", "Animation", "");
                                        animationElement.SetAttribute("Type", anim.TypeId);
                                        foreach (var prop in anim.GetProperties())
                                        {
                                            animationElement.SetAttribute(prop.Id, prop.Value.ToString());
                                        }
                                        elementElement.AppendChild(animationElement);
                                    }
                                }
                                layerElements.AppendChild(elementElement);
                            }
                            elementEffect.AppendChild(layerElements);
                        }


                    }
                }

                // The result is a new element on every read, so changes to Info show up the next
                // time it is serialized.
                return elementEffect;
            }
            set
            {
                this.effectReport = value;
            }
        }

        /// <summary>
        /// Full form: each property becomes its own Property child carrying Name, Value,
        /// DisplayName and Format. This is also the form that the setter hands back to the effect's
        /// LoadXml.
        /// </summary>
        [XmlElement("Effect")]
        public XmlElement Effect
        {
            get
            {
                XmlDocument mydoc = new XmlDocument();

                XmlNode node = mydoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                mydoc.AppendChild(node);

                XmlElement elementEffect = mydoc.CreateElement("", "Effect", "");
                elementEffect.SetAttribute("Type", this.Info.Effect.TypeId);
                foreach (var prop in this.Info.Effect.GetProperties())
                {
                    // DisplayName and Format come from casting the property to MenuProperty, so
                    // every property returned by GetProperties must be a MenuProperty for these
                    // SetAttribute calls to get a non-null reference.
                    XmlElement elementProp = mydoc.CreateElement("", "Property", "");
                    elementProp.SetAttribute("Name", prop.Id);
                    elementProp.SetAttribute("Value", prop.Value.ToString());
                    MenuProperty tempProp = prop as MenuProperty;
                    elementProp.SetAttribute("DisplayName", tempProp.DisplayName);
                    elementProp.SetAttribute("Format", tempProp.FormatString);
                    elementEffect.AppendChild(elementProp);
                }
                if (this.Info.Effect.Layers.Count > 0)
                {
                    foreach (LayerInfo layer in this.Info.Effect.Layers)
                    {
                        // Unlike EffectReport, every layer is written here even when it has no
                        // elements, and the layer's own properties come before its Element
                        // children.
                        XmlElement layerElement = mydoc.CreateElement("", "Layer", "");
                        layerElement.SetAttribute("Type", layer.TypeId);
                        foreach (var prop in layer.GetProperties())
                        {
                            XmlElement layerPropElement = mydoc.CreateElement("", "Property", "");
                            layerPropElement.SetAttribute("Name", prop.Id);
                            layerPropElement.SetAttribute("Value", prop.Value.ToString());
                            MenuProperty tempProp = prop as MenuProperty;
                            layerPropElement.SetAttribute("DisplayName", tempProp.DisplayName);
                            layerPropElement.SetAttribute("Format", tempProp.FormatString);
                            layerElement.AppendChild(layerPropElement);
                        }
                        if (layer.Elements.Count > 0)
                        {
                            foreach (var ele in layer.Elements)
                            {
                                XmlElement elementElement = mydoc.CreateElement("", "Element", "");
                                elementElement.SetAttribute("Type", ele.TypeId);
                                foreach (var prop in ele.GetProperties())
                                {
                                    XmlElement elementPropElement = mydoc.CreateElement("", "Property", "");
                                    elementPropElement.SetAttribute("Name", prop.Id);
                                    elementPropElement.SetAttribute("Value", prop.Value.ToString());
                                    MenuProperty tempProp = prop as MenuProperty;
                                    elementPropElement.SetAttribute("DisplayName", tempProp.DisplayName);
                                    elementPropElement.SetAttribute("Format", tempProp.FormatString);
                                    elementElement.AppendChild(elementPropElement);
                                }
                                if (ele.Animations.Count > 0)
                                {
                                    foreach (var anim in ele.Animations)
                                    {
                                        XmlElement animationElement = mydoc.CreateElement("", "Animation", "");
                                        animationElement.SetAttribute("Type", anim.TypeId);
                                        foreach (var prop in anim.GetProperties())
                                        {
                                            XmlElement animationPropElement = mydoc.CreateElement("", "Property", "");
                                            animationPropElement.SetAttribute("Name", prop.Id);
                                            animationPropElement.SetAttribute("Value", prop.Value.ToString());
                                            MenuProperty tempProp = prop as MenuProperty;
                                            animationPropElement.SetAttribute("DisplayName", tempProp.DisplayName);
                                            animationPropElement.SetAttribute("Format", tempProp.FormatString);
                                            animationElement.AppendChild(animationPropElement);
                                        }
                                        elementElement.AppendChild(animationElement);
                                    }
                                }
                                layerElement.AppendChild(elementElement);
                            }
                        }

                        elementEffect.AppendChild(layerElement);
                    }
                }

                return elementEffect;
            }
            set
            {
                XmlNode node = null;
                node = value;
                // Passes the incoming element to the effect's LoadXml together with a fresh
                // MenuLanguage. This is the only place where the XML is read back into Info.
                this.Info.Effect.LoadXml(node, new Menus.Language.MenuLanguage());
            }
        }

        /// <summary>
        /// Flattened table built in two passes. The first pass collects a column for every distinct
        /// property Id across the whole tree; the second emits one Row per object, with one Value
        /// per column.
        /// </summary>
        [XmlElement("EffectTable")]
        public XmlElement EffectTable
        {
            get
            {
                #region Prepare Header Info

                // columnDict maps each property Id to its display name for the header, and
                // columnPositions maps the same Id to a 1-based column number. The Contains check
                // means the first DisplayName seen for an Id wins.
                Dictionary<string, string> columnDict = new Dictionary<string, string>();

                Dictionary<string, int> columnPositions = new Dictionary<string, int>();

                if (this.Info.Effect.GetProperties().Count() > 0)
                {
                    // Whenever a column is added, counter equals columnPositions.Count + 1,
                    // because every Add is paired with counter++ and the layer and element loops
                    // reset it to Count + 1. Columns are therefore numbered 1..N in order of first
                    // appearance. Example: effect has A,B; layer has B,C; element has D; animation
                    // has A,E; this gives A=1, B=2, C=3, D=4, E=5.
                    int counter = 1;
                    foreach (var prop in this.Info.Effect.GetProperties())
                    {
                        MenuProperty tempProp = prop as MenuProperty;
                        if (!columnDict.Keys.Contains(tempProp.Id))
                        {
                            columnDict.Add(tempProp.Id, tempProp.DisplayName);
                            columnPositions.Add(tempProp.Id, counter);
                            counter++;
                        }
                    }
                }

                // This scan covers every layer, including layers without elements, so their
                // properties get columns even though no rows are emitted for such layers further
                // down.
                if (this.Info.Effect.Layers.Count > 0)
                {
                    foreach (var layer in this.Info.Effect.Layers)
                    {
                        int counter = columnPositions.Count() + 1;
                        foreach (var prop in layer.GetProperties())
                        {
                            MenuProperty tempProp = prop as MenuProperty;
                            if (!columnDict.Keys.Contains(tempProp.Id))
                            {
                                columnDict.Add(tempProp.Id, tempProp.DisplayName);
                                columnPositions.Add(tempProp.Id, counter);
                                counter++;
                            }
                        }

                        if (layer.Elements.Count > 0)
                        {
                            foreach(var element in layer.Elements)
                            {
                                counter = columnPositions.Count() + 1;
                                foreach (var prop in element.GetProperties())
                                {
                                    MenuProperty tempProp = prop as MenuProperty;
                                    if (!columnDict.Keys.Contains(tempProp.Id))
                                    {
                                        columnDict.Add(tempProp.Id, tempProp.DisplayName);
                                        columnPositions.Add(tempProp.Id, counter);
                                        counter++;
                                    }
                                }

                                if (element.Animations.Count > 0)
                                {
                                    foreach(var animation in element.Animations)
                                    {
                                        // The animation loop does not reset counter; it continues
                                        // from the element's value, which is still Count + 1.
                                        foreach(var prop in animation.GetProperties())
                                        {
                                            MenuProperty tempProp = prop as MenuProperty;
                                            if (!columnDict.Keys.Contains(tempProp.Id))
                                            {
                                                columnDict.Add(tempProp.Id, tempProp.DisplayName);
                                                columnPositions.Add(tempProp.Id, counter);
                                                counter++;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                #endregion

                XmlDocument mydoc = new XmlDocument();

                XmlNode node = mydoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                mydoc.AppendChild(node);

                XmlElement elementTable = mydoc.CreateElement("", "EffectTable", "");

                // The table's EffectId is taken from Info.Effect.Id, whereas the EffectId
                // attribute property reads Info.Id.
                elementTable.SetAttribute("EffectId", this.Info.Effect.Id.ToString());

                XmlElement elementHeader = mydoc.CreateElement("", "Header", "");
                // One header Value per column, in the dictionary's enumeration order. The Order
                // attribute carries the column number that row values refer to.
                foreach(var keyval in columnDict)
                {
                    XmlElement elementHeaderValue = mydoc.CreateElement("", "Value", "");
                    elementHeaderValue.SetAttribute("Order", columnPositions[keyval.Key].ToString());
                    elementHeaderValue.SetAttribute("Content", keyval.Value);
                    elementHeader.AppendChild(elementHeaderValue);
                }
                
                elementTable.AppendChild(elementHeader);

                // Numbers rows from 1 in the order they are emitted: effect, each layer, each of
                // its elements, and that element's animations. The postfix ++ writes the current
                // value and then advances it.
                int tableCounter = 1;

                // The effect row is emitted only when the effect itself has properties, so in that
                // case the first row is a layer row with Order 1.
                if (this.Info.Effect.GetProperties().Count() > 0)
                {
                    XmlElement elementRow = mydoc.CreateElement("", "Row", "");
                    elementRow.SetAttribute("Order", tableCounter++.ToString());
                    elementRow.SetAttribute("Type", this.Info.Effect.TypeId);
                    // Starts from every column number and removes each one this row fills, so the
                    // remainder can be padded with "-". Example: with 5 columns and the effect
                    // filling 1 and 2, columns 3, 4 and 5 get "-".
                    List<int> columnsUsed = new List<int>();
                    columnsUsed.AddRange(columnPositions.Values.ToArray());
                    foreach (var prop in this.Info.Effect.GetProperties())
                    {
                        MenuProperty tempProp = prop as MenuProperty;
                        // The header pass registered every property Id of these same objects, so
                        // this lookup finds a column as long as GetProperties returns the same
                        // properties on both calls.
                        int position = columnPositions[prop.Id];
                        columnsUsed.Remove(position);
                        XmlElement valElement = mydoc.CreateElement("", "Value", "");
                        valElement.SetAttribute("Order", position.ToString());
                        // With no format string the value's ToString is used. Otherwise the value
                        // is unboxed as double and formatted, so a property with a format must
                        // hold a boxed double or the cast throws InvalidCastException. Example:
                        // 0.5 with "0.00" gives "0.50", using the current culture's decimal
                        // separator.
                        if(tempProp.FormatString == "" || tempProp.FormatString == null)
                        {
                            valElement.SetAttribute("Content", prop.Value.ToString());
                        }
                        else
                        {
                            var value = (double)prop.Value;
                            string ValueString = value.ToString(tempProp.FormatString);
                            valElement.SetAttribute("Content", ValueString);
                        }
                        elementRow.AppendChild(valElement);
                    }
                    // Placeholders are appended after the real values, so Value children are not
                    // in column order; only their Order attribute identifies the column.
                    foreach(int position in columnsUsed)
                    {
                        XmlElement valElement = mydoc.CreateElement("", "Value", "");
                        valElement.SetAttribute("Order", position.ToString());
                        valElement.SetAttribute("Content", "-");
                        elementRow.AppendChild(valElement);
                    }
                    elementTable.AppendChild(elementRow);
                }
                if (this.Info.Effect.Layers.Count > 0)
                {
                    foreach (var layer in this.Info.Effect.Layers)
                    {
                        // A layer row, and the element and animation rows beneath it, are emitted
                        // only when the layer has elements.
                        if (layer.Elements.Count > 0)
                        {
                            XmlElement elementLayerRow = mydoc.CreateElement("", "Row", "");
                            elementLayerRow.SetAttribute("Order", tableCounter++.ToString());
                            elementLayerRow.SetAttribute("Type", layer.TypeId);
                            List<int> colsUsed = new List<int>();
                            colsUsed.AddRange(columnPositions.Values.ToArray());
                            foreach (var prop in layer.GetProperties())
                            {
                                MenuProperty tempProp = prop as MenuProperty;
                                int position = columnPositions[prop.Id];
                                colsUsed.Remove(position);
                                XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                valElement.SetAttribute("Order", position.ToString());
                                if (tempProp.FormatString == "" || tempProp.FormatString == null)
                                {
                                    valElement.SetAttribute("Content", prop.Value.ToString());
                                }
                                else
                                {
                                    var value = (double)prop.Value;
                                    string ValueString = value.ToString(tempProp.FormatString);
                                    valElement.SetAttribute("Content", ValueString);
                                }
                                elementLayerRow.AppendChild(valElement);
                            }
                            foreach(int position in colsUsed)
                            {
                                XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                valElement.SetAttribute("Order", position.ToString());
                                valElement.SetAttribute("Content", "-");
                                elementLayerRow.AppendChild(valElement);

                            }
                            elementTable.AppendChild(elementLayerRow);
                            // Each element row follows the layer row, and each element's animation
                            // rows come straight after that element. The variable elementLayerRow
                            // is reused for every kind of row.
                            foreach(var ele in layer.Elements)
                            {
                                elementLayerRow = mydoc.CreateElement("", "Row", "");
                                elementLayerRow.SetAttribute("Order", tableCounter++.ToString());
                                elementLayerRow.SetAttribute("Type", ele.TypeId);
                                // A fresh full list of column numbers is needed for each row,
                                // because the previous row's list has already had its filled
                                // columns removed.
                                colsUsed = new List<int>();
                                colsUsed.AddRange(columnPositions.Values.ToArray());
                                foreach (var prop in ele.GetProperties())
                                {
                                    MenuProperty tempProp = prop as MenuProperty;
                                    int position = columnPositions[prop.Id];
                                    colsUsed.Remove(position);
                                    XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                    valElement.SetAttribute("Order", position.ToString());
                                    if (tempProp.FormatString == "" || tempProp.FormatString == null)
                                    {
                                        valElement.SetAttribute("Content", prop.Value.ToString());
                                    }
                                    else
                                    {
                                        var value = (double)prop.Value;
                                        string ValueString = value.ToString(tempProp.FormatString);
                                        valElement.SetAttribute("Content", ValueString);
                                    }
                                    elementLayerRow.AppendChild(valElement);
                                }
                                foreach (int position in colsUsed)
                                {
                                    XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                    valElement.SetAttribute("Order", position.ToString());
                                    valElement.SetAttribute("Content", "-");
                                    elementLayerRow.AppendChild(valElement);

                                }
                                elementTable.AppendChild(elementLayerRow);
                                if(ele.Animations.Count > 0)
                                {
                                    foreach(var anim in ele.Animations)
                                    {
                                        elementLayerRow = mydoc.CreateElement("", "Row", "");
                                        elementLayerRow.SetAttribute("Order", tableCounter++.ToString());
                                        elementLayerRow.SetAttribute("Type", anim.TypeId);
                                        colsUsed = new List<int>();
                                        colsUsed.AddRange(columnPositions.Values.ToArray());
                                        foreach (var prop in anim.GetProperties())
                                        {
                                            MenuProperty tempProp = prop as MenuProperty;
                                            int position = columnPositions[prop.Id];
                                            colsUsed.Remove(position);
                                            XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                            valElement.SetAttribute("Order", position.ToString());
                                            if (tempProp.FormatString == "" || tempProp.FormatString == null)
                                            {
                                                valElement.SetAttribute("Content", prop.Value.ToString());
                                            }
                                            else
                                            {
                                                var value = (double)prop.Value;
                                                string ValueString = value.ToString(tempProp.FormatString);
                                                valElement.SetAttribute("Content", ValueString);
                                            }
                                            elementLayerRow.AppendChild(valElement);
                                        }
                                        foreach (int position in colsUsed)
                                        {
                                            XmlElement valElement = mydoc.CreateElement("", "Value", "");
                                            valElement.SetAttribute("Order", position.ToString());
                                            valElement.SetAttribute("Content", "-");
                                            elementLayerRow.AppendChild(valElement);

                                        }
                                        elementTable.AppendChild(elementLayerRow);
                                    }
                                }
                            }

                        }


                    }
                }

                // The row count is one per emitted object, and every row carries a Value for every
                // column number.
                return elementTable;
            }
            set
            {
                this.effectTable = value;
            }
        }

        /// <summary>
        /// Receives whatever is assigned through the EffectTable setter.
        /// </summary>
        private XmlElement effectTable;

        /// <summary>
        /// Receives whatever is assigned through the EffectReport setter.
        /// </summary>
        private XmlElement effectReport;

        /// <summary>
        /// Parameterless constructor for XmlSerializer. It leaves Info null, so Info must be
        /// assigned before any property is read or set.
        /// </summary>
        public RepEffectInfo()
        {
            this.Info = null;
        }

        /// <summary>
        /// Usual way to build an instance for export; every property then reads from the given
        /// information.
        /// </summary>
        public RepEffectInfo(AcwPixelMapEffectInformation animInf)
        {
            this.Info = animInf;
        }
    }
}
