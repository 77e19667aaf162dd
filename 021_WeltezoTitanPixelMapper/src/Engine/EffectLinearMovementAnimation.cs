using System;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.Engine
{
	/// <summary>
	/// Moves its element along a straight line at the configured angle, adding OffsetX and OffsetY
	/// to the element's X and Y through property transforms.
	/// </summary>
	internal class EffectLinearMovementAnimation : EffectElementAnimation
	{
		AnimateableMenuProperty<double>.GetValueHandler xTransform;
		AnimateableMenuProperty<double>.GetValueHandler yTransform;

		public EffectLinearMovementAnimation()
			: base()
		{
			xTransform = delegate(AnimateableMenuProperty<double> source, double mutated)
			{
				return mutated + OffsetX;
			};
			yTransform = delegate(AnimateableMenuProperty<double> source, double mutated)
			{
				return mutated + OffsetY;
			};
		}

		protected double RandomFactor
		{
			get;
			set;
		}

		public override void BindTimer(EffectTimer masterClock)
		{
			base.BindTimer(masterClock);
			if(Clock != null)
			{
				// The angle jitter is in degrees: a factor of 0.5 with AngleRandom 0.2 gives 0.5 *
				// 0.2 * 180 = 18 degrees. It is keyed by the element's source id, so elements of
				// the same source get the same jitter.
				RandomFactor = Clock.RandomPositiveNegativeFactor(RandomnessUse.AngleSameRandomness, Element?.Source.Id ?? 0) * MovementInfo.AngleRandom * 180.0;
			}
		}

		public override void BindElement(EffectElement element)
		{
			base.BindElement(element);
			// The transforms add the offsets on top of the element's own X and Y, so OffsetX and
			// OffsetY are always relative to where the element was placed.
			Element.XProperty.Transforms.Add(xTransform);
			Element.YProperty.Transforms.Add(yTransform);
		}

		public double OffsetX { get; set; }

		public double OffsetY { get; set; }

		public LinearMovementAnimationInfo MovementInfo
		{
			get
			{
				return (LinearMovementAnimationInfo)this.Source;
			}
		}

		bool HasElementCoordinateExpired()
		{
			// Retrieve the top left point of the Element.
			// The treating of the Element is done presently as a Rect.
			EffectBoundedElement boundedElement = Element as EffectBoundedElement;
			if (boundedElement == null)
			{
				throw new InvalidOperationException("Attempted to perform linear animation on an object that does not derive from EffectBoundedElement. HasElementCoordinateExpired() requires a width and height property to determine when an element should be destroyed.");
			}

			// The X and Y properties of the bound element refer to the center position of the element.
			// Inorder to accurately keep track of the position of the element for bounds checking we
			// need to most accurately ascertain the position of the top left of the element. Therefore
			// we need to take the Element width and height and divide by two then subtract this from
			// the x and y position of the element.
			double x1 = boundedElement.X - (boundedElement.Width / 2);
			// Titan's Y axis makes adding half the height give the top edge, unlike X where half
			// the width is subtracted.
			double y1 = boundedElement.Y + (boundedElement.Height / 2); // this is correct because Titan's Y axis notation


			// The element has expired only if it lies past an edge and is still moving away from
			// it. The bounds are -2 to 2 on each axis.
			if ((x1 > 2) && (OffsetX > 0))
			{
				return true;
			}

			if ((y1 < -2) && (OffsetY < 0))
			{
				return true;
			}
			if (((boundedElement.X + (boundedElement.Width / 2) + Math.Abs(boundedElement.Width)) < -2)
				&& (OffsetX < 0))
			{
				return true;
			}
			if (((boundedElement.Y - (boundedElement.Height / 2) - Math.Abs(boundedElement.Height)) > 2)
				&& (OffsetY > 1))
			{
				return true;
			}
			return false;
		}

		protected override void OnClockTick()
		{
			base.OnClockTick();
			if (this.Clock != null)
			{
				if (!(this.Clock.IsKilled))
				{
					// Distance grows with clock lifetime at half a unit per second, so after 4
					// seconds the offset is 2 units, enough to cross the bounds from the centre.
					double velocity = (this.Clock.LifeTime.TotalSeconds * 0.5);
					// Subtracting 90 turns the stored angle so that 90 becomes zero radians, which
					// lies on the positive X axis.
					double angle = (((MovementInfo.Angle - 90) + RandomFactor).DegreesToRadians());

					OffsetX = (velocity * Math.Cos(angle));
					OffsetY = (velocity * Math.Sin(angle));

					try
					{
						if (HasElementCoordinateExpired())
						{
							ElementFactory.DestroyElement(Element);
						}
						else
						{
							Element.XProperty.Invalidate();
							Element.YProperty.Invalidate();
						}
					}
					catch (InvalidOperationException ex)
					{
						// Elements without width and height fall back to a radius check: they are
						// destroyed once their centre is more than 2 units from the origin.
						ExceptionManager.LogException(ex, TraceEventType.Error);
						double length = Math.Sqrt(Math.Pow(Element.X, 2) + Math.Pow(Element.Y, 2));
						if (length > 2f)
						{
							ElementFactory.DestroyElement(Element);
						}
						else
						{
							Element.XProperty.Invalidate();
							Element.YProperty.Invalidate();
						}
					}
				}
			}
		}
	}
}
