namespace Weltezo.Titan.Controllers.Shapes
{
  using Weltezo.Acw.Titan;
  using Weltezo.Titan.Controllers.Info;
  using Weltezo.Titan.PixelMapper.Info.Shapes;
  using Wintellect.PowerCollections;

  /// <summary>
  /// Various extension methods around ShapeInfoStates.
  /// </summary>
  public static class ShapeInfoExtensions
  {
    /// <summary>
    /// Default shape legend.
    /// </summary>
    private const string DefaultShapeLegend = "Shape";

    /// <summary>
    /// Default KeyFrame shape legend.
    /// </summary>
    private const string DefaultKeyFrameShapeLegend = "Key Frame Shape";

    /// <summary>
    /// Gets a legend. Falls back to a default (Flat, Curve or KeyFrame) if no legend has been set.
    /// </summary>
    /// <param name="shapeInfo">The shape information.</param>
    /// <param name="shapeType">Type of the shape being retrieved.</param>
    /// <returns>A legend where possible. Empty string where not (always a non-null string).</returns>
    public static string GetLegendOrDefault(this ShapeStateInfo shapeInfo, AcwShapeType shapeType = AcwShapeType.Flat)
    {
      // ReSharper disable once PossibleNullReferenceException
      return shapeInfo?.EffectEditorShapeInformation.GetLegendOrDefault(shapeType == AcwShapeType.KeyFrameShape
                                                                         ? DefaultKeyFrameShapeLegend
                                                                         : DefaultShapeLegend) ?? string.Empty;
    }

    /// <summary>
    /// Gets a legend. Falls back to a default (Flat, Curve or KeyFrame) if no legend has been set.
    /// </summary>
    /// <param name="shapeInfo">The shape information.</param>
    /// <param name="defaultValue">The default value, returned when there is no shape information.</param>
    /// <returns>A legend where possible. DefaultValue where not (this defaults to an empty string, so will always return a non-null string).</returns>
    public static string GetLegendOrDefault(this ShapeInfoBase shapeInfo, string defaultValue = "")
    {
      // First use whatever the legend is
      var result = defaultValue;
      // A null shape gives defaultValue unchanged; the default is used only in that case and never
      // as a fallback for an empty legend.
      if (shapeInfo != null)
      {
        result = shapeInfo.Legend;
        // Null and empty legends are treated alike, so an empty legend falls back the same way an
        // unset one does.
        if (string.IsNullOrEmpty(result))
        {
          // If no legend - use the KeyFrame default or the shape's display name
          if (shapeInfo is KeyFrameShapeInfo)
          {
            // Key frame shapes always get this fixed text, whatever defaultValue is passed in.
            result = DefaultKeyFrameShapeLegend;
          }
          else
          {
            // Other shapes fall back to their DisplayName, for example a flat shape with legend ""
            // gives its DisplayName rather than "Shape".
            result = shapeInfo.DisplayName;
          }
        }
      }

      return result;
    }
  }
}
