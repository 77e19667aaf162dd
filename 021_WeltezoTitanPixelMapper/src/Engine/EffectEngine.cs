using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using System;
namespace Weltezo.Titan.PixelMapper.Engine
{
	/// <summary>
	/// Class used when Pixel Mapper is in effect mode.
	/// Contains the PixelMapper EffectInfo and manages generating layer
	/// objects.
	/// </summary>
	public class EffectEngine : EffectLayer
	{
		EffectSpeedSource speedSource;
		double speedScale = 1.0;
		float masterBPM = 60;

		/// <summary>
		/// Alpha of the PixelMapper background
		/// </summary>
		[MenuProperty("BackgroundAlpha")]
		protected readonly AnimateableMenuProperty<double> backgroundAlpha = new AnimateableMenuProperty<double>(1.0);

		TimeSpan creationTime = TimeSpan.Zero;

		public EffectEngine()
		{
			Clock = new EffectMasterTimer();
			SeedRandom(1);
		}

		public EffectInfo Effect
		{
			get
			{
				return Source as EffectInfo;
			}
			set
			{
				Source = value;
			}
		}

		protected override void OnSourceReplaced()
		{
			if(Clock != null)
			{
				((EffectMasterTimer)Clock).Reset();
			}
			base.OnSourceReplaced();
			creationTime = TimeSpan.Zero;
		}

		protected override void OnSourceChanged()
		{
			base.OnSourceChanged();
			EffectChanged();
			TransferProperties();
		}

		protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
		{
			base.OnSourcePropertyChanged(e);
			TransferProperties();
		}

		void TransferProperties()
		{
			if(Effect != null)
			{
				EffectMasterTimer clock = (EffectMasterTimer)Clock;

				// UseMasterSpeed takes the external BPM, otherwise the effect's own speed is used.
				// Both are scaled by SpeedScale.
				if(SpeedSource == EffectSpeedSource.MasterBPM)
				{
					clock.BPM = MasterBPM * SpeedScale;
				}
				else
				{
					clock.BPM = Effect.MasterSpeed * SpeedScale;
				}
				if(Effect.RunCycles == 0)
				{
					// Run forever
					clock.FillBehaviour = EffectFillBehaviour.Disabled;
				}
				else
				{
					// Run a fixed number of cycles
					clock.RunCycles = (Effect.Spool * clock.BPM / 60) + Effect.RunCycles;
					clock.FillBehaviour = Effect.FillBehaviour;
				}

				// Translate master onto the engine instance.
				BackgroundAlpha = Effect.BackgroundAlpha;
				Red = Effect.Red;
				Green = Effect.Green;
				Blue = Effect.Blue;

			}
		}

		public EffectSpeedSource SpeedSource
		{
			get
			{
				return speedSource;
			}
			set
			{
				if(speedSource != value)
				{
					speedSource = value;
					TransferProperties();
				}
			}
		}

		/// <summary>
		/// Global multiplier on speed. Use 1 for full effect speed.
		/// </summary>
		public double SpeedScale
		{
			get
			{
				return speedScale;
			}
			set
			{
				if(speedScale != value)
				{
					speedScale = value;
					TransferProperties();
				}
			}
		}


		public float MasterBPM
		{
			get
			{
				return masterBPM;
			}
			set
			{
				if(masterBPM != value)
				{
					masterBPM = value;
					TransferProperties();
				}
			}
		}

		public AnimateableMenuProperty<double> BackgroundAlphaProperty
		{
			get { return backgroundAlpha; }
		}

		public double BackgroundAlpha
		{
			get
			{
				return backgroundAlpha.Value;
			}
			set
			{
				backgroundAlpha.Value = value;
			}
		}

		/// <summary>
		/// Ensure that the Generator Stash is consistent with the PixelMapper Effect object.
		/// Layers are persistent (never regenerated), but their Source can change.
		/// </summary>
		void EffectChanged()
		{
			int i = 0;
			for(; Effect != null && i < Effect.Layers.Count; i++)
			{
				EffectLayer shape;
				Boolean added = false;
				// Layers are reused by index, and a new layer is created only when there are more
				// layer infos than children.
				if(i >= Children.Count)
				{
					shape = new EffectLayer();
					shape.BindTimer(Clock);
					added = true;
				}
				else
				{
					shape = (EffectLayer)Children[i];
				}
				shape.Source = Effect.Layers[i];
				if(this.MasterSource != null && ((EffectInfo)this.MasterSource).Layers.Count > i)
				{
					shape.MasterSource = ((EffectInfo)this.MasterSource).Layers[i];
				}
				if(added)
				{
					Children.Add(shape);
				}
			}
			// Surplus layers are removed from the end and disposed.
			while(Children.Count > i)
			{
				int c = Children.Count - 1;
				EffectLayer shape = (EffectLayer)Children[c];
				Children.RemoveAt(c);
				shape.Dispose();
			}
		}

		/// <summary>
		/// Sets the creation time of the spool cycle in the event that one is given.
		/// </summary>
		internal void SetCreationTime(TimeSpan time)
		{
			// Moves the start back by Spool seconds, so the clock begins already advanced by the
			// spool.
			creationTime = time - TimeSpan.FromSeconds(Effect.Spool);
		}

		public void RenderFrame(TimeSpan frameTime)
		{
			if(Effect != null)
			{
				// Zero means the start is not yet set: the first rendered frame becomes the start,
				// minus the spool.
				if(creationTime == TimeSpan.Zero)
				{
					creationTime = frameTime - TimeSpan.FromSeconds(Effect.Spool);
				}
				((EffectMasterTimer)Clock).MarkFrame(frameTime - creationTime);

				base.RenderFrame();
			}
		}

		public override void RenderFrame()
		{
			((EffectMasterTimer)Clock).MarkFrame();
			base.RenderFrame();
		}

		internal void SeedRandom(int seed)
		{
			this.Clock.SeedRandom(seed);
		}
	}
}
