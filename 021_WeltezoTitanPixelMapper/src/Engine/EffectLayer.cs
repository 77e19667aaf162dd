/*
 * Keeps one EffectElementFactory for each element of the bound LayerInfo, creating and disposing
 * factories as the layer's element list changes. Factory lifecycle events are copied into
 * Children, so generated elements get rendered. Each frame runs every factory before the base
 * renders the children. Red, green and blue mix levels are copied from the layer, or from its
 * master when the layer asks for that, and can be read as bytes.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.Engine
{
    public class EffectLayer : EffectElement
    {
        /// <summary>
        /// Setting this goes through Source, so assigning a layer resubscribes to its events and
        /// resyncs the factories through OnSourceChanged.
        /// </summary>
        public LayerInfo Layer
        {
            get { return Source as LayerInfo; }
            set { Source = value; }
        }

        protected override void OnSourceChanged()
        {
            base.OnSourceChanged();

            // Every current factory starts out marked stale, and elements still in the layer are
            // struck off below; with a null Layer, all factories get destroyed.
            HashSet<ElementInfo> toRemove = new HashSet<ElementInfo>(Factories.Keys);

            if (Layer != null)
            {
                // Loops over a snapshot copy of Elements, so the list can change during factory
                // creation without breaking the loop.
                foreach (ElementInfo element in Layer.Elements.ToList())
                {
                    if (!Factories.ContainsKey(element))
                    {
                        Factories.Add(element, CreateFactory(element));
                    }
                    toRemove.Remove(element);
                }
            }

            foreach (ElementInfo element in toRemove)
            {
                EffectElementFactory factory = Factories[element];
                Factories.Remove(element);
                DestroyFactory(factory);
            }
        }

        /// <summary>
        /// Handlers are attached before Source is set, so any element generated while the factory
        /// takes its source already reaches Children.
        /// </summary>
        private EffectElementFactory CreateFactory(ElementInfo element)
        {
            EffectElementFactory factory = new EffectElementFactory();
            factory.ElementGenerated += factory_ElementGenerated;
            factory.ElementKilled += factory_ElementKilled;
            factory.BindTimer(Clock);
            factory.Source = element;
            return factory;
        }

        /// <summary>
        /// Disposes before unhooking, so any kill events raised during disposal still remove
        /// elements from Children.
        /// </summary>
        private void DestroyFactory(EffectElementFactory factory)
        {
            factory.Dispose();
            factory.ElementGenerated -= factory_ElementGenerated;
            factory.ElementKilled -= factory_ElementKilled;
        }

        private void factory_ElementGenerated(object sender, EffectElementLifeEventArgs e)
        {
            Children.Add(e.Element);
        }

        private void factory_ElementKilled(object sender, EffectElementLifeEventArgs e)
        {
            Children.Remove(e.Element);
        }

        private Dictionary<ElementInfo,EffectElementFactory> Factories = new Dictionary<ElementInfo,EffectElementFactory>();

        public override void RenderFrame()
        {
            foreach (var factory in Factories.Values)
            {
                factory.RenderFrame();
            }
            base.RenderFrame();
        }

        #region Colour Mixer Function

        [MenuProperty("Red",false)]
        protected readonly AnimateableMenuProperty<double> red = new AnimateableMenuProperty<double>(1);
        public AnimateableMenuProperty<double> RedProperty { get { return red; } }
        public double Red
        {
            get { return red.Value; }
            set { red.Value = value; }
        }

        [MenuProperty("Green", false)]
        protected readonly AnimateableMenuProperty<double> green = new AnimateableMenuProperty<double>(1);
        public AnimateableMenuProperty<double> GreenProperty { get { return green; } }
        public double Green
        {
            get { return green.Value; }
            set { green.Value = value; }
        }

        [MenuProperty("Blue", false)]
        protected readonly AnimateableMenuProperty<double> blue = new AnimateableMenuProperty<double>(1);
        public AnimateableMenuProperty<double> BlueProperty { get { return blue; } }
        public double Blue
        {
            get { return blue.Value; }
            set { blue.Value = value; }
        }

        /// <summary>
        /// UseMasterSource is refreshed before the base call, so the choice of colour source below
        /// sees the layer's current setting.
        /// </summary>
        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            if (this.Layer != null)
            {
                this.UseMasterSource = this.Layer.UseMaster;
            }

            base.OnSourcePropertyChanged(e);

            if (this.Layer != null)
            {
                // Falls back to this layer when no master is set, even if UseMaster is on.
                LayerInfo rgbSource = UseMasterSource && MasterSource != null ? (LayerInfo)MasterSource : Layer;
                this.Red = rgbSource.Red;
                this.Green = rgbSource.Green;
                this.Blue = rgbSource.Blue;
            }
        }

        /// <summary>
        /// Truncates toward zero, so 0.5 gives 127 and 1.0 gives 255.
        /// </summary>
        public void GetRGBBytes(out byte redValue, out byte greenValue, out byte blueValue)
        {
            redValue = (byte)((double)255 * this.Red);
            greenValue = (byte)((double)255 * this.Green);
            blueValue = (byte)((double)255 * this.Blue);
        }
        #endregion
    }
}
