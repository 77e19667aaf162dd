/*
 * Holds a mutable double-valued point and reads or writes it as a location element with x and y
 * attributes in invariant culture, so saved values round-trip on any locale.
 */
using Weltezo.Titan.PixelMapper.Mapper;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Titan.PixelMapper.Mapper
{
  public struct PixelMapPoint
  {
    private double x;
    private double y;

    public const String NodeName = "location";

    public PixelMapPoint(double x, double y)
    {
      this.x = x;
      this.y = y;
    }

    /// <summary>
    /// Fields are zeroed first because a struct must assign them before calling LoadXml; a missing
    /// or unparsable attribute stays 0.
    /// </summary>
    public PixelMapPoint(XPathNavigator node)
    {
      this.x = 0;
      this.y = 0;

      LoadXml(node);
    }

    public double X
    {
      get { return x; }
      set { x = value; }
    }

    public double Y
    {
      get { return y; }
      set { y = value; }
    }

    internal PixelMapPoint Clone()
    {
      return new PixelMapPoint(this.X, this.Y);
    }

    #region XML Serialization
    public String XmlNodeName
    {
      get { return NodeName; }
    }

    /// <summary>
    /// Each attribute is parsed on its own, so a node with only x="2.5" sets X and leaves Y
    /// unchanged.
    /// </summary>
    public void LoadXml(XPathNavigator node)
    {
      // try and get the attributes
      XPathNavigator attrib = node.SelectSingleNode("@x");
      double tempNum;
      if (attrib != null && double.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out tempNum))
        X = tempNum;

      attrib = node.SelectSingleNode("@y");
      if (attrib != null && double.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out tempNum))
        Y = tempNum;
    }

    /// <summary>
    /// X=1.5 is written as x="1.5" even where the current culture uses a comma as the decimal
    /// separator.
    /// </summary>
    public void SaveXml(XmlWriter writer)
    {
      writer.WriteStartElement(XmlNodeName);
      writer.WriteAttributeString("x", X.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("y", Y.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    }

    #endregion
  }
}
