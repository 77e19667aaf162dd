/*
 * Base for animations driven by an EffectTimer. Binding a timer moves the cycle-end and tick
 * subscriptions from the previous clock to the new one, then lets subclasses copy their settings
 * onto it. Ticks and cycle ends are passed to virtual hooks that do nothing here, and Start
 * returns false unless overridden.
 */
using Weltezo.Titan.PixelMapper.Info;
using System;
namespace Weltezo.Titan.PixelMapper.Engine
{
	abstract class EffectAnimation
		: EffectObjectBase<EffectAnimation, AnimationInfo>
	{
		/// <summary>
		/// A reference back to the owner of this Animation.
		/// </summary>
		public EffectElementFactory ElementFactory
		{
			get;
			set;
		}

		public override void BindTimer(EffectTimer masterClock)
		{
			// Unhooking the old clock first stops a rebound animation from getting events from
			// both clocks.
			if(Clock != null)
			{
				Clock.CycleEnded -= clock_CycleStart;
				Clock.ClockTick -= clock_ClockTick;
			}
			base.BindTimer(masterClock);
			if(Clock != null)
			{
				Clock.CycleEnded += clock_CycleStart;
				Clock.ClockTick += clock_ClockTick;
				TransferClockProperties();
			}
		}

		protected virtual void TransferClockProperties()
		{

		}

		void clock_ClockTick(object sender, EffectTimeDeltaEventArgs e)
		{
			OnClockTick();
		}

		protected virtual void OnClockTick()
		{

		}

		void clock_CycleStart(object sender, EffectTimeDeltaEventArgs e)
		{
			OnCycleStart(e.TimeDelta);
		}

		protected virtual void OnCycleStart(TimeSpan timeSinceCycleStart)
		{

		}

		public virtual bool Start(bool generate)
		{
			return false;
		}
	}
}
