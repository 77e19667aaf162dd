/*
 * Drives the spawning of new effect elements from a generator's source info.
 * TransferClockProperties copies the spawn settings into the clock and runs again on every source
 * property change. Each cycle start, and each Start not caused by a generated element, asks
 * ElementFactory for a new element and starts that element's clock at the elapsed time.
 * GeneratorStateChanged is raised when SpawnRate moves to or from zero, which is when Generating
 * can change.
 */
using System;
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Engine
{
    internal class EffectGeneratorAnimation : EffectAnimation
    {
        public new GeneratorAnimationInfo GeneratorInfo
        {
            get
            {
                return Source as GeneratorAnimationInfo;
            }
        }

        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);

            if (Source != null)
            {
                TransferClockProperties();

                if (e != null)
                {
                    if (e.PropertyId == "SpawnRate")
                    {
                        // Both values are cast to double, so the SpawnRate change must carry boxed
                        // doubles. Example: 0 to 5 or 5 to 0 raises the event, but 5 to 3 does
                        // not.
                        if ((double)e.NewValue == 0d ||
                            (double)e.OldValue == 0d)
                        {
                            OnGeneratorStateChanged();
                        }
                    }
                }
            }
        }

        protected override void TransferClockProperties()
        {
            if (Clock != null)
            {
                // The spawn rate is scaled by speed. Example: SpawnRate 2 and Speed 1.5 give a
                // RateFactor of 3. When Clock is set, GeneratorInfo must be non-null here.
                Clock.RateFactor = GeneratorInfo.SpawnRate * GeneratorInfo.Speed;
                Clock.RateRandomFactor = GeneratorInfo.SpawnRandom;
                // StopGenerator is set as the fill behaviour, and Generating and OnCycleStart both
                // check IsGeneratorStopped.
                Clock.FillBehaviour = EffectFillBehaviour.StopGenerator;
                Clock.RunCycles = GeneratorInfo.SpawnCycles;
            }
        }

        protected override void OnCycleStart(TimeSpan timeSinceCycleStart)
        {
            base.OnCycleStart(timeSinceCycleStart);
            if (Clock != null && !Clock.IsGeneratorStopped)
            {
                GenerateElement(timeSinceCycleStart);
            }
        }

        public override bool Start(bool elementGenerated)
        {
            // Returns true only when this call produced an element. A Start triggered by a
            // generated element never spawns another one.
            bool result = false;
            base.Start(elementGenerated);
            if (!elementGenerated)
            {
                if (Generating)
                {
                    // Generating reads Clock.IsGeneratorStopped, so Clock must be set whenever
                    // GeneratorInfo is present.
                    result = GenerateElement(Clock.LifeTime);
                }
            }
            return result;
        }

        protected virtual bool GenerateElement(TimeSpan timeSinceCycleStart)
        {
            bool result = false;

            EffectElement t = ElementFactory.GenerateElement(this);

            if (t != null)
            {
                // The new element's timer starts at the elapsed time, so an element spawned late
                // in a cycle begins partway through its own run.
                t.Clock.RunTimer(timeSinceCycleStart);
                result = true;
            }

            return result;
        }

        public bool Generating
        {
            get
            {
                if (GeneratorInfo != null)
                {
                    return GeneratorInfo.SpawnRate > 0d && !Clock.IsGeneratorStopped;
                }
                else
                {
                    return false;
                }
            }
        }

        public event EventHandler GeneratorStateChanged;

        private void OnGeneratorStateChanged()
        {
            if (GeneratorStateChanged != null)
            {
                // Handlers receive this as sender and null event args, so they must not read the
                // args.
                GeneratorStateChanged(this, null);
            }
        }
    }
}
