/*
 * Drives one element property through a fade-in and fade-out envelope on each tick. Cycle progress
 * becomes a completion in [0,1], Multiplier is interpolated from Start to End by it, and the
 * subclass then invalidates its property.
 */
using Weltezo.Titan.PixelMapper.Info;
using System;
namespace Weltezo.Titan.PixelMapper.Engine
{
	internal abstract class EffectElementPropertyAnimation
		: EffectElementAnimation
	{
		/// <summary>
		/// Force the Element to invalidate its properties
		/// </summary>
		protected abstract void InvalidateProperty();
		/// <summary>
		/// Multiplier of transform
		/// </summary>
		public double Multiplier { get; set; }

		public ElementPropertyAnimationInfo PropertyAnimationInfo
		{
			get
			{
				return (ElementPropertyAnimationInfo)this.Source;
			}
		}

		protected override void OnClockTick()
		{
			base.OnClockTick();

			if(Clock == null || Clock.IsKilled)
			{
				return;
			}

			double cycleTime = Math.Max(1, PropertyAnimationInfo.InFade + PropertyAnimationInfo.OutFade);
			double inFade = PropertyAnimationInfo.InFade / cycleTime;
			double outFade = PropertyAnimationInfo.OutFade / cycleTime;
			// For example, InFade 1 and OutFade 3 give a cycleTime of 4, so the fade fractions are
			// 0.25 and 0.75. A progress of 0.1 yields 0.1/0.25 = 0.4, and a progress of 0.5 yields
			// 0.5/0.75 ≈ 0.67.
			double completion = Math.Max(Math.Min(inFade > 0 && Clock.CycleProgress <= inFade ? Clock.CycleProgress / inFade : (1.0 - Clock.CycleProgress) / outFade, 1), 0);

			Multiplier = PropertyAnimationInfo.Start + ((PropertyAnimationInfo.End - PropertyAnimationInfo.Start)
				* completion);
			InvalidateProperty();
		}
	}

}
