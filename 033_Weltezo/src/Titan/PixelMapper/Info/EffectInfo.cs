using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// A pixel-map effect: its master settings (speed in BPM, cycles to run, spool, fill,
    /// background and colour mix, motion blur), its layers of elements and the animations that
    /// run over the whole effect (the animations of the element it is). Saved as XML with the
    /// layers and animations as children.
    /// </summary>
    public class EffectInfo : ElementInfo
    {
        public const string ItemTypeId = "Effect";

        [MenuProperty("MasterSpeed")]
        private readonly MenuProperty<double> masterSpeed = new MenuProperty<double>(60) { Persist = true };

        /// <summary>
        /// The cycles the effect runs; 0 runs it for ever.
        /// </summary>
        [MenuProperty("RunCycles")]
        private readonly MenuProperty<double> runCycles = new MenuProperty<double>(0) { Persist = true };

        /// <summary>
        /// Seconds the effect is run on ahead when it starts.
        /// </summary>
        [MenuProperty("Spool")]
        private readonly MenuProperty<double> spool = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("FillBehaviour")]
        private readonly MenuProperty<EffectFillBehaviour> fillBehaviour = new MenuProperty<EffectFillBehaviour>(default(EffectFillBehaviour)) { Persist = true };

        [MenuProperty("BackgroundAlpha")]
        private readonly MenuProperty<double> backgroundAlpha = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Red")]
        private readonly MenuProperty<double> red = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Green")]
        private readonly MenuProperty<double> green = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Blue")]
        private readonly MenuProperty<double> blue = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("MotionBlur")]
        private readonly MenuProperty<double> motionBlur = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("BlockEffect")]
        private readonly MenuProperty<bool> blockEffect = new MenuProperty<bool>(false) { Persist = true };

        public EffectInfo()
        {
            RegisterChildren("layers", Layers);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public IList<LayerInfo> Layers { get; } = new List<LayerInfo>();

        public double MasterSpeed
        {
            get => masterSpeed.Value;
            set => masterSpeed.Value = value;
        }

        public double RunCycles
        {
            get => runCycles.Value;
            set => runCycles.Value = value;
        }

        public double Spool
        {
            get => spool.Value;
            set => spool.Value = value;
        }

        public EffectFillBehaviour FillBehaviour
        {
            get => fillBehaviour.Value;
            set => fillBehaviour.Value = value;
        }

        public double BackgroundAlpha
        {
            get => backgroundAlpha.Value;
            set => backgroundAlpha.Value = value;
        }

        public double Red
        {
            get => red.Value;
            set => red.Value = value;
        }

        public double Green
        {
            get => green.Value;
            set => green.Value = value;
        }

        public double Blue
        {
            get => blue.Value;
            set => blue.Value = value;
        }

        public double MotionBlur
        {
            get => motionBlur.Value;
            set => motionBlur.Value = value;
        }

        public bool BlockEffect
        {
            get => blockEffect.Value;
            set => blockEffect.Value = value;
        }

        /// <summary>
        /// The video overlay laid over the whole effect, if it has one; null otherwise.
        /// </summary>
        public EffectVisualInfo GetVideoEffect()
        {
            return Animations.OfType<VideoOverlayVisualEffect>().FirstOrDefault();
        }

        /// <summary>
        /// Loads the effect from its saved element.
        /// </summary>
        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            Load(node.CreateNavigator(), language, EffectInfoFactory.CreateInfoObject);
        }
    }
}
