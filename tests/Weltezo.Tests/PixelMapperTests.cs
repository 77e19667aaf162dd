/*
 * Runs the pixel mapper's effect engine frame by frame and checks the element states it produces.
 * Engine wraps one element in a layer and an effect, then renders the first frame at now. Run
 * moves now forward in 0.1-second steps, renders each frame and returns the one layer's elements.
 * Within a test, now carries over between calls, so each Run continues the same timeline.
 */
using System;
using System.Linq;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;
using Xunit;

namespace Weltezo.Tests
{
    // WPF does not run under Mono: these run the effect engine (the element states the renderers
    // draw), not the bitmap or visual-tree renderers.
    public class PixelMapperTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test's clock starts at 10 s.
        /// </summary>
        double now = 10;

        // The first frame is the effect's start.
        EffectEngine Engine(ElementInfo element, double runCycles = 0, EffectFillBehaviour fill = EffectFillBehaviour.Disabled)
        {
            var effect = new EffectInfo { Id = 1, RunCycles = runCycles, FillBehaviour = fill };
            var layer = new LayerInfo { Id = 2 };
            layer.AddElement(element);
            effect.Layers.Add(layer);
            var engine = new EffectEngine { Effect = effect };
            engine.RenderFrame(TimeSpan.FromSeconds(now));
            return engine;
        }

        // Runs frames a tenth of a second apart; gives the layer's elements.
        EffectElement[] Run(EffectEngine engine, double seconds)
        {
            // Math.Round is needed because 0.2 * 10 is slightly above 2 as a double, which would
            // give a third frame. With seconds 0, no frame is rendered.
            for (int frame = 0; frame < Math.Round(seconds * 10); frame++)
            {
                now += 0.1;
                engine.RenderFrame(TimeSpan.FromSeconds(now));
            }
            // Single() requires the effect to have exactly one layer.
            return engine.Children.Single().Children.ToArray();
        }

        [Fact]
        public void GeneratorSpawnsMovingElementsThatDieOffTheMap()
        {
            var block = new GeometryElementInfo { Id = 3 };
            block.AddAnimation(new GeneratorAnimationInfo { Id = 4, SpawnRate = 2 });
            block.AddAnimation(new LinearMovementAnimationInfo { Id = 5, Angle = 90 });
            var engine = Engine(block);

            var elements = Run(engine, 1.0);
            // At 2 spawns a second from the start frame, there are 3 elements after 1 s. The
            // oldest is at X 1.0 and the newest at 0.5, which fits starting at 0.5 and moving 0.5
            // per second.
            Assert.Equal(3, elements.Length);
            Assert.Equal(1.0, elements[0].X, 6);
            Assert.Equal(0.5, elements[2].X, 6);
            Assert.Equal(0.5, elements[0].Y, 6);

            // 2 a second, each living until it is 2.125 to the right (3.25 s)
            elements = Run(engine, 9.0);
            // (2.125 - 0.5) / 0.5 per second gives 3.25 s of life; at 2 spawns a second that is
            // about 6 or 7 elements alive, and the range allows for frame timing.
            Assert.InRange(elements.Length, 6, 8);
            Assert.All(elements, e => Assert.InRange(e.X, 0.5, 2.2));
        }

        [Fact]
        public void PropertyAnimationFadesInAndOutOverItsCycle()
        {
            var block = new GeometryElementInfo { Id = 3 };
            block.AddAnimation(new OpacityAnimationInfo { Id = 4, InFade = 1, OutFade = 1 });
            var engine = Engine(block);

            // Alpha rises 2 per second to 1 at 0.5 s and then falls: 0.4 at 0.2 s, 0.8 at 0.4 s,
            // 0.4 again at 0.8 s.
            Assert.Equal(0.4, Run(engine, 0.2).Single().Alpha, 6);
            Assert.Equal(0.8, Run(engine, 0.2).Single().Alpha, 6);
            Assert.Equal(0.4, Run(engine, 0.4).Single().Alpha, 6);

            // with no in-fade a cycle starts at the end value
            var flash = new GeometryElementInfo { Id = 3 };
            flash.AddAnimation(new OpacityAnimationInfo { Id = 4, InFade = 0, OutFade = 1 });
            // Running 0 seconds renders no further frame, so this is the alpha at the start frame.
            Assert.Equal(1.0, Run(Engine(flash), 0).Single().Alpha, 6);
        }

        [Fact]
        public void AfterItsRunCyclesAnEffectFreezesOrKillsItsElements()
        {
            var moving = new GeometryElementInfo { Id = 3 };
            moving.AddAnimation(new LinearMovementAnimationInfo { Id = 4 });
            // X is 1.5 after 2.5 s, and a further second leaves it unchanged, so the movement
            // stopped when the two run cycles ended.
            var frozen = Engine(moving, 2, EffectFillBehaviour.Freeze);
            double x = Run(frozen, 2.5).Single().X;
            Assert.Equal(1.5, x, 6);
            Assert.Equal(x, Run(frozen, 1).Single().X, 6);

            // The same element info is reused; Engine builds a new effect and layer around it.
            // With Kill, the element is still there at 1.5 s but gone a second later.
            var killed = Engine(moving, 2, EffectFillBehaviour.Kill);
            Assert.Single(Run(killed, 1.5));
            Assert.Empty(Run(killed, 1));
        }
    }
}
