/*
 * Animation attached to a single element. Binding registers it with that element. After each timer
 * bind or source property change it copies speed onto its clock, plus fill behaviour and run
 * cycles for generator sources. Once the clock reports killed, a tick asks the owning factory to
 * destroy the element.
 */
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Titan.PixelMapper.Engine
{
	internal abstract class EffectElementAnimation
		: EffectAnimation
	{
		protected EffectElement Element
		{
			get;
			set;
		}

		public virtual void BindElement(EffectElement element)
		{
			Element = element;
			if(Element != null)
			{
				Element.AddAnimation(this);
			}
		}

		public override void BindTimer(EffectTimer masterClock)
		{
			base.BindTimer(masterClock);
		}

		protected override void TransferClockProperties()
		{
			base.TransferClockProperties();

			if(Clock != null && Source != null)
			{
				TimedAnimationInfo timedInfo = Source as TimedAnimationInfo;
				// A zero SpeedRandom uses Speed as is. Otherwise Speed is scaled by a signed
				// random factor times SpeedRandom, keyed on the element's source id, or 0 when
				// there is no element.
				if(timedInfo.SpeedRandom == 0.0)
				{
					Clock.RateFactor = timedInfo.Speed;
				}
				else
				{
					Clock.RateFactor = timedInfo.Speed * EffectTimer.TimeMultipler(Clock.RandomPositiveNegativeFactor(RandomnessUse.AnimationSpeedRandomness, Element?.Source.Id ?? 0) * timedInfo.SpeedRandom);
				}

				GeneratorAnimationInfo genInfo = Source as GeneratorAnimationInfo;
				if(genInfo != null)
				{
					Clock.FillBehaviour = genInfo.FillBehaviour;
					Clock.RunCycles = genInfo.RunCycles;
				}
			}
		}

		protected override void OnSourcePropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnSourcePropertyChanged(e);
			TransferClockProperties();
		}

		protected override void OnClockTick()
		{
			base.OnClockTick();

			if(this.Clock.IsKilled)
			{
				ElementFactory.DestroyElement(this.Element);
			}
		}
	}
}
