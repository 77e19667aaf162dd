/*
 * Combines per-key input levels with the colour components inherited from ColourModel into one HSI
 * target, computed lazily. Setting an input through the indexer stores it and resets Target to
 * HSI.Empty, so the next read of Target runs CalculateOutput. Each component adds a point that is
 * summed, scaled by an intensity factor and converted back to HSI.
 */
namespace Weltezo.General.Utilities.Colour
{
  using System;
  using System.Drawing;
  using System.Linq;
  using System.Collections.Generic;

  public class ColourModelInverse<TKey> : ColourModel<TKey>
  {
    private Dictionary<TKey, double> modelInput = new Dictionary<TKey, double>();
    private HSI target = HSI.Empty;

    public ColourModelInverse()
    {
    }

    public override HSI Target
    {
      get
      {
        // HSI.Empty marks a stale target, so any read after an input change recalculates.
        if (this.target == HSI.Empty)
        {
          this.CalculateOutput();
        }

        return this.target;
      }

      set
      {
        this.target = value;
      }
    }

    protected override void Invalidate()
    {
      this.Target = HSI.Empty;
    }

    public override void CalculateOutput()
    {
      double hx = 0;
      double hy = 0;
      double colourIntensityAggregate = 0;
      double colourExcessIntensityAggregate = 0;
      double hueTotal = 0;
      // -1 means not yet read; a hue/saturation pair contributes only once both inputs are known.
      double hueInput = -1;
      double saturationInput = -1;

      foreach (var kvp in this.colourComponent)
      {
        double colourExcessIntensity = 0;
        double colourIntensity;
        PointF hsiPoint;

        if ((kvp.Value == HSI.HueComponent) || (kvp.Value == HSI.SaturationComponent))
        {
          if (kvp.Value == HSI.HueComponent)
          {
            hueInput = modelInput[kvp.Key];
          }

          if (kvp.Value == HSI.SaturationComponent)
          {
            saturationInput = modelInput[kvp.Key];
          }

          if ((hueInput < 0) || (saturationInput < 0))
          {
            continue;
          }

          colourIntensity = 1;
          // Hue input is a fraction of a full turn, so 0.25 becomes 90 degrees.
          hsiPoint = this.HSIToPoint(((hueInput * 360).DegreesToRadians()), saturationInput);
          colourExcessIntensity = 0;
        }
        else
        {
          // Every component key must already be set through the indexer, or this lookup throws
          // KeyNotFoundException.
          colourIntensity = modelInput[kvp.Key];
          hsiPoint = this.HSIToPoint(kvp.Value.Hue.DegreesToRadians(), colourIntensity * kvp.Value.Saturation);
          colourExcessIntensity = 1 - kvp.Value.Saturation;
        }

        hx += hsiPoint.X;
        hy += hsiPoint.Y;
        colourExcessIntensityAggregate += colourExcessIntensity;
        colourIntensityAggregate += (colourExcessIntensity * colourIntensity);
        hueTotal += colourIntensity;
      }

      if (hueTotal == 0)
      {
        colourIntensityAggregate = 0;
      }
      else
      {
        if (this.OverSaturate)
        {
          colourIntensityAggregate = 1 - (colourIntensityAggregate / hueTotal);
        }
        else
        {
          // Example: two components with saturation 0.5 and inputs 1 and 0.5 give sums 1, 0.75 and
          // 1.5, so this yields 0.75, while the OverSaturate branch yields 1 - 0.75/1.5 = 0.5.
          colourIntensityAggregate = 1 - (colourExcessIntensityAggregate - colourIntensityAggregate);
        }
      }

      colourIntensityAggregate = Math.Max(colourIntensityAggregate, 0);

      hx *= colourIntensityAggregate;
      hy *= colourIntensityAggregate;

      // Summed input is capped at 1 for the intensity.
      this.Target = this.PointToHSI(new PointF((float)hx, (float)hy), Math.Min(hueTotal, 1));
    }

    public double this[TKey key]
    {
      set
      {
        this.modelInput[key] = value;
        this.Invalidate();
      }
    }
  }
}
