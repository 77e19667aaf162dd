/*
 * Holds the settings of a group of timeline triggers as an effect info node: repetition count and
 * delay, and preload options, each stored in a MenuProperty whose Value the public properties
 * forward.
 */
using System;

using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus;

namespace Weltezo.Acw.Titan.Timeline
{
	public class TimelineTriggerGroupInfo : EffectInfoBase
	{
		public const string ItemTypeId = "TimelineTriggerGroup";

		public override string TypeId
		{
			get
			{
				return ItemTypeId;
			}
		}

        [MenuProperty("Repetitions")]
        private readonly MenuProperty<int> repetitions = new MenuProperty<int>(default(int));

        [MenuProperty("RepetitionDelay")]
        private readonly MenuProperty<TimeSpan> repetitionDelay = new MenuProperty<TimeSpan>(TimeSpan.Zero);

        /// <summary>
        /// Unlike the timeline's bool Preload, this one is an AcwOverride defaulting to
        /// AcwOverride.Default, and the fade and delay below are AcwTimeSpan values defaulting to
        /// AcwTimeSpan.Global rather than plain TimeSpan.
        /// </summary>
        [MenuProperty("Preload")]
        private readonly MenuProperty<AcwOverride> preloadProperty = new MenuProperty<AcwOverride>(AcwOverride.Default) { DisplayName = "Preload" };

        [MenuProperty("PreloadFade")]
        protected readonly MenuProperty<AcwTimeSpan> preloadFadeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Global) { DisplayName = "PreloadFade" };

        [MenuProperty("PreloadDelayOut")]
        protected readonly MenuProperty<AcwTimeSpan> preloadDelayOutProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Global) { DisplayName = "PreloadDelayOut" };

        public int Repetitions
		{
			get => repetitions.Value;
			set => repetitions.Value = value;
		}

		public TimeSpan RepetitionDelay
		{
			get => repetitionDelay.Value;
			set => repetitionDelay.Value = value;
		}

		public AcwOverride Preload
		{
			get => preloadProperty.Value;
			set => preloadProperty.Value = value;
		}

		/// <summary>
		/// Exposes the MenuProperty object itself, not just its value, for both the fade and the
		/// delay-out settings.
		/// </summary>
		public MenuProperty<AcwTimeSpan> PreloadFadeProperty => preloadFadeProperty;
		public AcwTimeSpan PreloadFade
		{
			get => preloadFadeProperty.Value;
			set => preloadFadeProperty.Value = value;
		}

		public MenuProperty<AcwTimeSpan> PreloadDelayOutProperty => preloadDelayOutProperty;
		public AcwTimeSpan PreloadDelayOut
		{
			get => preloadDelayOutProperty.Value;
			set => preloadDelayOutProperty.Value = value;
		}
	}
}
